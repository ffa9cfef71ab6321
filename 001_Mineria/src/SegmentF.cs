using System;
using Mineria.Data;

/// <summary>
/// A line segment from P1 to P2.
/// </summary>
public class SegmentF
{
    public PointF P1;
    public PointF P2;

    public SegmentF(PointF p1, PointF p2)
    {
        this.P1 = p1;
        this.P2 = p2;
    }
}

public static class SegmentExtensions
{
    /// <summary>
    /// The part of the segment inside the rectangle, edges included, in the segment's direction;
    /// null when it misses the rectangle.
    /// </summary>
    public static SegmentF GetIntersectSegment(this Rectangle rect, SegmentF seg)
    {
        float dx = seg.P2.X - seg.P1.X;
        float dy = seg.P2.Y - seg.P1.Y;
        float t0 = 0f;
        float t1 = 1f;
        if (!Clip(-dx, seg.P1.X - rect.Left, ref t0, ref t1) || !Clip(dx, rect.Right - seg.P1.X, ref t0, ref t1) || !Clip(-dy, seg.P1.Y - rect.Top, ref t0, ref t1) || !Clip(dy, rect.Bottom - seg.P1.Y, ref t0, ref t1))
        {
            return null;
        }
        return new SegmentF(new PointF(seg.P1.X + t0 * dx, seg.P1.Y + t0 * dy), new PointF(seg.P1.X + t1 * dx, seg.P1.Y + t1 * dy));
    }

    private static bool Clip(float p, float q, ref float t0, ref float t1)
    {
        if (p == 0f)
        {
            return q >= 0f;
        }
        float t = q / p;
        if (p < 0f)
        {
            if (t > t1)
            {
                return false;
            }
            t0 = Math.Max(t0, t);
        }
        else
        {
            if (t < t0)
            {
                return false;
            }
            t1 = Math.Min(t1, t);
        }
        return true;
    }
}
