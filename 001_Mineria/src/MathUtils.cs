using Mineria.Data;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class MathUtils {
    /// <summary>
    /// The C# remainder keeps the sign of the dividend, so odd negatives move away from zero: 3
    /// gives 4, -3 gives -4.
    /// </summary>
    public static int NextEven(int value) {
        return value+value%2;
    }

    /// <summary>
    /// Rounds toward positive infinity: 7.2 with 5 gives 10, -7.2 with 5 gives -5. A multiple of 0
    /// gives NaN.
    /// </summary>
    public static float RoundUpToMultiple(this float value,int multiple) {
        return (float)(Math.Ceiling(value/multiple)*multiple);
    }

    /// <summary>
    /// curve holds [x, y] pairs with positive, ascending x keys. Between keys, y is interpolated
    /// linearly. Below the first key, the first y is returned unchanged. An x of zero or less gives
    /// 0. With {{10,100},{20,300}}, x=15 gives 200 and x=5 gives 100.
    /// </summary>
    public static double EvaluateCurve(long[][] curve,long x) {
        double result=0;
        long covered=0;
        for(int i=0;i<curve.Length&&covered<x;i++) {
            if(x<curve[i][0]) {
                if(i>0)
                    result=curve[i-1][1]+(double)(curve[i][1]-curve[i-1][1])*(double)(x-curve[i-1][0])/(curve[i][0]-curve[i-1][0]);
                else
                    result=curve[i][1];
                covered=x;
            } else {
                result=curve[i][1];
                covered=curve[i][0];
            }

        }
        // Past the last key, the curve starts over and stacks on the last value. With the curve
        // above, x=25 gives 300 plus the value at 5 (100), for 400. An empty curve, or a last key
        // of zero or less, never shrinks x and recurses without end.
        if(covered<x)
            result+=EvaluateCurve(curve,x-covered);
        return result;
    }

    public static bool IsInBounds(int x,int y,int width,int height) {
        return 0<=x&&x<width&&0<=y&&y<height;
    }

    public static bool IsBetween(float value,float bound1,float bound2) {
        return Math.Min(bound1,bound2)<=value&&value<=Math.Max(bound1,bound2);
    }

    public static float Lerp(float from,float to,float t) {
        return from+(to-from)*Math.Max(0,Math.Min(1,t));
    }

    public static PointF LerpPoint(PointF from,PointF to,float t) {
        return new PointF { X=Lerp(from.X,to.X,t),Y=Lerp(from.Y,to.Y,t) };
    }

    public static double Distance(PointF first,PointF second) {
        return Math.Sqrt(Math.Pow((first.X-second.X),2)+Math.Pow((first.Y-second.Y),2));
    }

    /// <summary>
    /// Order matters, and overflow wraps in the default unchecked context. A null value throws.
    /// </summary>
    public static int CombineHash(int hash,object value) {
        return hash*23+value.GetHashCode();
    }

    /// <summary>
    /// Seeded with 17, so an empty array gives 17; reordering the values changes the result.
    /// </summary>
    public static int ComputeHash(object[] values) {
        int hash=17;
        foreach(object value in values) {
            hash=MathUtils.CombineHash(hash,value);
        }
        return hash;
    }

    public static String JoinToString(object[] values) {
        StringBuilder builder=new StringBuilder();
        foreach(object value in values) {
            builder.AppendFormat(StringTable.Get2(1990704326),value.ToString());
        }
        return builder.ToString();
    }

    /// <summary>
    /// Cosine of the angle between the two moves, from -1 to 1. It is forced to -1 when one side
    /// stayed put and the other moved more than 10 units. It is also forced when the shorter move
    /// is under 10 and the longer is over ten times as long: 50 against 4 gives -1. A zero move
    /// normalizes to the zero vector, so a move of 10 or less against one at rest gives 0.
    /// </summary>
    public static float DirectionSimilarity(Vector3 fromA,Vector3 fromB,Vector3 toA,Vector3 toB) {
        Vector3 moveA=toA-fromA;
        Vector3 moveB=toB-fromB;
        float similarity=Vector3.Dot(moveA.normalized,moveB.normalized);
        if(moveA.magnitude==0) {
            if(moveB.magnitude>10f)
                similarity=-1;
        } else if(moveB.magnitude==0) {
            if(moveA.magnitude>10f)
                similarity=-1;
        } else if(moveA.magnitude>moveB.magnitude&&moveB.magnitude<10f) {
            if(moveA.magnitude/moveB.magnitude>10f)
                similarity=-1;
        } else if(moveA.magnitude<10f&&moveB.magnitude/moveA.magnitude>10f)
            similarity=-1;

        return similarity;
    }

    public static bool IsPointInPolygon(Vector2[] polygon,Vector2 point) {
        int j=polygon.Length-1;
        bool inside=false;
        for(int i=0;i<polygon.Length;j=i++) {
            // Even-odd ray cast toward +x. The half-open y test counts a vertex shared by two
            // edges once and skips horizontal edges, which keeps the divisor below nonzero. An
            // empty polygon gives false.
            if(polygon[i].y<=point.y&&point.y<polygon[j].y||polygon[j].y<=point.y&&point.y<polygon[i].y) {
                if(point.x<(polygon[j].x-polygon[i].x)*(point.y-polygon[i].y)/(polygon[j].y-polygon[i].y)+polygon[i].x) {
                    inside=!inside;
                }
            }
        }
        return inside;
    }

    /// <summary>
    /// The angle is measured from (-1,-1), not from Vector2.up, and ranges from -180 to 180.
    /// Directions with a positive cross-product z come out negative: (1,-1) gives -90, (-1,1) gives
    /// 90.
    /// </summary>
    public static float SignedAngle(Vector2 direction) {
        Vector2 up=new Vector2(-1,-1);
        float cAngle=Vector2.Angle(up,direction);

        if(Vector3.Cross(up,direction).z>0) {
            cAngle*=-1;
        }

        return cAngle;
    }

    public static Vector3 ParseVector3(string str) {
        Vector3 v=Vector3.zero;
        // The first and last characters are dropped. Anything other than exactly three
        // comma-separated parts gives Vector3.zero. A malformed number throws, and float.Parse
        // follows the current culture.
        if(!string.IsNullOrEmpty(str)&&str.StartsWith(StringTable.Get2(1990701489))&&str.EndsWith(StringTable.Get2(1990692943))) {
            string[] array=str.Substring(1,str.Length-2).Split(new char[] { ',' });
            if(array!=null&&array.Length==3) {
                v.x=float.Parse(array[0]);
                v.y=float.Parse(array[1]);
                v.z=float.Parse(array[2]);
            }
        }
        return v;
    }

    public static float ChebyshevDistance(Vector2 first,Vector2 second) {
        return Math.Max(Math.Abs(first.x-second.x),Math.Abs(first.y-second.y));
    }
}
