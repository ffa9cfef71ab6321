/*
 * A 2D point with Fix64 coordinates that offers value equality, distance, interpolation and
 * explicit conversion to and from Unity's Vector2. The int, long and float constructors cast each
 * value to Fix64.
 */
using UnityEngine;

namespace Mineria.Data
{
    public struct Fix64Point
    {
        public Fix64 X;
        public Fix64 Y;

        public Fix64Point(int a, int b)
        {
            X = (Fix64)a;
            Y = (Fix64)b;
        }

        public Fix64Point(long a, long b)
        {
            X = (Fix64)a;
            Y = (Fix64)b;
        }

        public Fix64Point(float a, float b)
        {
            X = (Fix64)a;
            Y = (Fix64)b;
        }

        public Fix64Point(Fix64 a, Fix64 b)
        {
            X = a;
            Y = b;
        }

        public override bool Equals(object obj)
        {
            return (obj is Fix64Point && 
                    X == ((Fix64Point)obj).X &&
                    Y == ((Fix64Point)obj).Y);
        }

        public override int GetHashCode()
        {
            // Combines both coordinate hashes with a 17/23 multiply-add, so swapping X and Y
            // usually gives a different hash.
            int hash = 17;

            hash = hash * 23 + X.GetHashCode();
            hash = hash * 23 + Y.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            // Formats X and Y through a format string taken from StringTable.
            return string.Format(StringTable.Get2(1990701735), X.ToString(), Y.ToString());
        }

        public static Fix64 Distance(Fix64Point a, Fix64Point b)
        {
            Fix64 x = a.X - b.X;
            Fix64 y = a.Y - b.Y;

            // Euclidean distance: for (0,0) and (3,4) the sum of squares is 25 and the root is 5.
            return Fix64.Sqrt( (x * x) + (y * y) );
        }

        public static Fix64Point Lerp(Fix64Point a, Fix64Point b, Fix64 t)
        {
            // Interpolates each coordinate separately with the same t.
            return new Fix64Point
            {
                X = Fix64.Lerp(a.X, b.X, t),
                Y = Fix64.Lerp(a.Y, b.Y, t)
            };
        }

        public static bool operator ==(Fix64Point a, Fix64Point b)
        {
            return (a.X == b.X && a.Y == b.Y);
        }

        public static bool operator !=(Fix64Point a, Fix64Point b)
        {
            return (a.X != b.X || a.Y != b.Y);
        }

        public static explicit operator Fix64Point(Vector2 a)
        {
            // Goes through the float constructor, and the reverse conversion casts each component
            // to float.
            return new Fix64Point(a.x, a.y);
        }

        public static explicit operator Vector2(Fix64Point a)
        {
            return new Vector2((float)a.X, (float)a.Y);
        }
    }
}
