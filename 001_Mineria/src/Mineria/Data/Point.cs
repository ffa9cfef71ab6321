using UnityEngine;

namespace Mineria.Data
{
    /// <summary>
    /// A tile position. It is a class, so a copy taken from a property can be changed and passed on.
    /// </summary>
    public class Point
    {
        public long X;
        public long Y;

        public Point()
        {
        }

        public Point(long x, long y)
        {
            X = x;
            Y = y;
        }

        public static explicit operator Vector2(Point a)
        {
            return new Vector2((float)a.X, (float)a.Y);
        }
    }
}
