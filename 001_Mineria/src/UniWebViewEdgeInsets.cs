/*
 * Four int insets compared by value through Equals, == and GetHashCode.
 */
using System;
[Serializable]
public class UniWebViewEdgeInsets {
    public int top;
    public int left;
    public int bottom;
    public int right;
    public UniWebViewEdgeInsets(int t, int l, int b, int r) {
        this.top = t;
        this.left = l;
        this.bottom = b;
        this.right = r;
    }
    /// <summary>
    /// Sums the fields, so equal insets hash alike, while (1,2,3,4) and (4,3,2,1) share hash 10
    /// without being equal.
    /// </summary>
    public override int GetHashCode() {
        return (this.top + this.left + this.bottom + this.right).GetHashCode();
    }
    /// <summary>
    /// Requires the exact same runtime type, so a subclass instance never equals a base instance.
    /// </summary>
    public override bool Equals(object obj) {
        if (obj == null || this.GetType() != obj.GetType()) {
            return false;
        }
        UniWebViewEdgeInsets uniWebViewEdgeInsets = (UniWebViewEdgeInsets) obj;
        return this.top == uniWebViewEdgeInsets.top && this.left == uniWebViewEdgeInsets.left && this.bottom == uniWebViewEdgeInsets.bottom && this.right == uniWebViewEdgeInsets.right;
    }
    /// <summary>
    /// A null left side equals only null; otherwise Equals runs, and it rejects a null right side.
    /// </summary>
    public static bool operator ==(UniWebViewEdgeInsets a, UniWebViewEdgeInsets b) {
        if (object.ReferenceEquals(a, null)) {
            return object.ReferenceEquals(b, null);
        }
        return a.Equals(b);
    }
    public static bool operator !=(UniWebViewEdgeInsets a, UniWebViewEdgeInsets b) {
        return !(a == b);
    }
}
