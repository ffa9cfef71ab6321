using UnityEngine;

namespace Mineria.Data
{
    /// <summary>
    /// A tile rectangle from (X, Y) to (X + Width, Y + Height). Top is the smaller Y. Contains
    /// takes the right and bottom edges as outside, so width 5 at X 0 holds x 0 to 4.
    /// </summary>
    public partial class Rectangle
    {
        public long X;
        public long Y;
        public long Width;
        public long Height;

        public long Left { get { return X; } }
        public long Right { get { return X + Width; } }
        public long Top { get { return Y; } }
        public long Bottom { get { return Y + Height; } }

        public long xMin { get { return X; } }
        public long xMax { get { return X + Width; } }
        public long yMin { get { return Y; } }
        public long yMax { get { return Y + Height; } }

        public bool Contains(long x, long y)
        {
            return X <= x && x < X + Width && Y <= y && y < Y + Height;
        }

        public bool Contains(Point point)
        {
            return Contains(point.X, point.Y);
        }

        public bool Contains(Vector2 point)
        {
            return X <= point.x && point.x < X + Width && Y <= point.y && point.y < Y + Height;
        }

        /// <summary>
        /// True when rect lies wholly inside, edges included.
        /// </summary>
        public bool Contains(Rectangle rect)
        {
            return X <= rect.X && rect.Right <= Right && Y <= rect.Y && rect.Bottom <= Bottom;
        }

        /// <summary>
        /// Rectangles that only share an edge do not overlap.
        /// </summary>
        public bool IsOverlapped(Rectangle rect)
        {
            return X < rect.Right && rect.X < Right && Y < rect.Bottom && rect.Y < Bottom;
        }

        public override bool Equals(object obj)
        {
            Rectangle rect = obj as Rectangle;
            return rect != null && X == rect.X && Y == rect.Y && Width == rect.Width && Height == rect.Height;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(X, Y, Width, Height);
        }
    }
}
