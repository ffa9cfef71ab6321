/*
 * Tests whether a circle overlaps an axis-aligned Fix64Rect in fixed-point arithmetic by finding
 * which region around the rectangle holds the centre.
 */
using System;

namespace Mineria.Data
{
    public struct Fix64Circle
    {
        public Fix64Point Center;
        public Fix64 Radius;

        public bool IntersectWith(Fix64Rect rect)
        {
            bool bIntersect = false;

            if (rect.Contains(Center))
            {
                bIntersect = true;
            }
            else if (rect.Left <= Center.X && Center.X <= rect.Right)
            {
                // The centre lies directly above or below the rectangle, so only the vertical gap
                // to the nearer edge is compared, and touching counts as overlap.
                if (Center.Y > rect.Top)
                {
                    bIntersect = (Center.Y - rect.Top) <= Radius;
                }
                else if (Center.Y < rect.Bottom)
                {
                    bIntersect = (rect.Bottom - Center.Y) <= Radius;
                }
            }
            else if (rect.Bottom <= Center.Y && Center.Y <= rect.Top)
            {
                if (Center.X > rect.Right)
                {
                    // The centre lies directly left or right of the rectangle, so only the
                    // horizontal gap to the nearer edge is compared.
                    bIntersect = (Center.X - rect.Right) <= Radius;
                }
                else if (Center.X < rect.Left)
                {
                    bIntersect = (rect.Left - Center.X) <= Radius;
                }
            }
            else
            {
                // The centre is diagonal to the rectangle, so the circle overlaps only if some
                // corner lies within the radius. Example: a rect with centre (0,0), width 4 and
                // height 2, and a circle at (3,2) with radius 1.5. Corner (2,1) is about 1.41
                // away, so the result is true.
                bIntersect = Fix64Point.Distance(Center, new Fix64Point(rect.Left, rect.Top)) <= Radius ||
                    Fix64Point.Distance(Center, new Fix64Point(rect.Left, rect.Bottom)) <= Radius ||
                    Fix64Point.Distance(Center, new Fix64Point(rect.Right, rect.Top)) <= Radius ||
                    Fix64Point.Distance(Center, new Fix64Point(rect.Right, rect.Bottom)) <= Radius;
            }

            return bIntersect;
        }
    }
}
