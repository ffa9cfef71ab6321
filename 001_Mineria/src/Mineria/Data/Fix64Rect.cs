/*
 * An axis-aligned rectangle stored as a centre and a size, with its edges computed on each read.
 * Top is Center.Y plus half the height, so Y grows upward.
 */
namespace Mineria.Data
{
    public struct Fix64Rect
    {
        public Fix64Point Center;
        public Fix64 Width;
        public Fix64 Height;

        public Fix64 Left
        {
            get
            {
                return Center.X - Width / (Fix64)2;
            }
        }

        public Fix64 Right
        {
            get
            {
                return Center.X + Width / (Fix64)2;
            }
        }

        public Fix64 Top
        {
            get
            {
                return Center.Y + Height / (Fix64)2;
            }
        }

        public Fix64 Bottom
        {
            get
            {
                return Center.Y - Height / (Fix64)2;
            }
        }

        public bool Contains(Fix64Point point)
        {
            // Edges are inclusive. Example: centre (0,0), width 4 and height 2 give Left −2, Right
            // 2, Top 1 and Bottom −1.
            return (Left <= point.X && point.X <= Right &&
                    Bottom <= point.Y && point.Y <= Top);
        }
    }
}
