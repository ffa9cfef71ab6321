/*
 * Builds timed paths on the world map as lists of positions with times. A path runs straight from
 * source to destination; where it crosses a section temple rectangle, points are added at the
 * crossing's two ends. Each leg's duration is its length divided by that leg's speed.
 * CalculateWayPoints collects the rectangles, orders the crossings by distance from the source,
 * timestamps each point from the previous one, and finally drops consecutive repeats through
 * RemoveDuplicated. Departure, arrival and duration are read from the first and last points.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using fastJSON;

namespace SH.Model
{
    public class WayPoint
    {
        [SerializedName("A")]
        public PointF Position;

        [SerializedName("B")]
        public DateTime Time;

        public WayPoint()
        {
            
        }

        public WayPoint(PointF p, DateTime t)
        {
            this.Position = p;
            this.Time = t;
        }
        
        public bool IsDuplicated(WayPoint rhs)
        {
            return this.Time == rhs.Time && this.Position.Distance(rhs.Position) < 0.001f; // Equality supports distance shorter than 0.001
        }

        /// <summary>
        /// Times the new point from the previous one as distance divided by speed: from (0,0) to
        /// (30,40) at speed 5, the point is 10 s later. An empty list gets nothing added, so
        /// callers seed the list with the starting point first.
        /// </summary>
        public static void AddWayPoint(List<WayPoint> list, PointF p, float speed)
        {
            if (list.Count > 0)
            {
                WayPoint last = list[list.Count - 1];
                list.Add(new WayPoint(p, last.Time.AddSeconds(last.Position.Distance(p) / speed)));
            }
        }
        
        public static bool IsPathAcrossTemple(MapPoint srcLocation, MapPoint dstLocation)
        {
            bool outIntersectWithTemple;
            // Only the out flag is used; the computed list is discarded.
            CalculateWayPoints(srcLocation, dstLocation, DateTime.Now, 1.0f, 1.0f, 0.0f, out outIntersectWithTemple);
            return outIntersectWithTemple;
        }

        public static List<WayPoint> CalculateWayPoints(MapPoint srcLocation, MapPoint dstLocation, DateTime now, float leaveSpeed, float enterSpeed, float arriveStopTime)
        {
            bool outIntersectWithTemple;
            return CalculateWayPoints(srcLocation, dstLocation, now, leaveSpeed, enterSpeed, arriveStopTime, out outIntersectWithTemple);
        }

        public static List<WayPoint> CalculateWayPoints(MapPoint srcLocation, MapPoint dstLocation, DateTime now, float leaveSpeed, float enterSpeed, float arriveStopTime, out bool outIntersectWithTemple)
        {
            PointF srcLocf = srcLocation.MapLocation;
            PointF dstLocf = dstLocation.MapLocation;
            List<Rectangle> list = new List<Rectangle>();
            
            // Only calculate crossed area when src and dst are on same continent
            if (srcLocation.locator.ContinentID == dstLocation.locator.ContinentID)
            {
                // Points on different continents get an empty rectangle list, so the path is a
                // single straight leg.
                GetCrossedTempleRects(srcLocation, dstLocation, srcLocation.locator.MapOffset, list);
            }

            return CalculateWayPoints(srcLocf, dstLocf, list, now, leaveSpeed, enterSpeed, arriveStopTime, out outIntersectWithTemple);
        }
        
        public static void GetCrossedTempleRects(PointF srcLocation, PointF dstLocation, Point contOffset, List<Rectangle> outRects)
        {
            // The section range covers the box spanned by the two endpoints, truncated to indices.
            // Every section in that box is checked, not only the sections the line passes through.
            int minSectionX = (int)Math.Min(srcLocation.X / WorldMap.Current.SECTION_TILE_WIDTH, dstLocation.X / WorldMap.Current.SECTION_TILE_WIDTH);
            int maxSectionX = (int)Math.Max(srcLocation.X / WorldMap.Current.SECTION_TILE_WIDTH, dstLocation.X / WorldMap.Current.SECTION_TILE_WIDTH);
            int minSectionY = (int)Math.Min(srcLocation.Y / WorldMap.Current.SECTION_TILE_HEIGHT, dstLocation.Y / WorldMap.Current.SECTION_TILE_HEIGHT);
            int maxSectionY = (int)Math.Max(srcLocation.Y / WorldMap.Current.SECTION_TILE_HEIGHT, dstLocation.Y / WorldMap.Current.SECTION_TILE_HEIGHT);

            for (int gridX = minSectionX; gridX <= maxSectionX; gridX++)
            {
                for (int gridY = minSectionY; gridY <= maxSectionY; gridY++)
                {
                    Rectangle rect = WorldMap.Current.GetMapCellSectionTempleLocation(gridX, gridY);
                    
                    // A rectangle equal to one already in outRects is skipped, so each is listed
                    // once.
                    bool exists = false;
                    for (int i = 0; i < outRects.Count; i++)
                    {
                        if (outRects[i].Equals(rect))
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                        outRects.Add(rect);
                } // for gridY
            }

            // Consider continent's offset
            if (contOffset != null)
            {
                // The offset is added to every rectangle in outRects, including any that were
                // already there before the call.
                foreach (Rectangle rect in outRects)
                {
                    rect.X += contOffset.X;
                    rect.Y += contOffset.Y;
                }
            }
        }
        
        public static List<WayPoint> CalculateWayPoints(PointF srcLocf, PointF dstLocf, List<Rectangle> rectList, DateTime now, float leaveSpeed, float enterSpeed, float arriveStopTime, out bool outIntersectWithTemple)
        {
            PointF gSrcLocf = srcLocf; // To be used by compare function
            outIntersectWithTemple = false;
            
            SegmentF segm = new SegmentF(gSrcLocf, dstLocf);
            List<SegmentF> intersectedEdges = new List<SegmentF>();
            for (int i = 0; i < rectList.Count; i++)
            {
                // A null result means the path does not cross this rectangle.
                SegmentF intersectSeg = rectList[i].GetIntersectSegment(segm);
                if (intersectSeg != null)
                {
                    // Swaps the ends so that P1 is the end nearer the source, where the path
                    // reaches the rectangle, and P2 is the far end.
                    if (intersectSeg.P2.Distance(gSrcLocf) < intersectSeg.P1.Distance(gSrcLocf))
                    {
                        intersectSeg = new SegmentF(intersectSeg.P2, intersectSeg.P1);
                    }
                    
                    intersectedEdges.Add(intersectSeg);
                    
                    outIntersectWithTemple = true;
                }
            }

            // Sorting by P1's distance from the source puts the crossings in travel order.
            intersectedEdges.Sort(delegate(SegmentF s1, SegmentF s2)
            {
                return s1.P1.Distance(gSrcLocf).CompareTo(s2.P1.Distance(gSrcLocf));
            });

            List<WayPoint> ret = new List<WayPoint>();
            ret.Add(new WayPoint(gSrcLocf, now));

            // The leg up to each P1 uses leaveSpeed, the leg across from P1 to P2 uses enterSpeed,
            // and the last leg to the destination uses leaveSpeed. For example, from (0,0) to
            // (100,0) across x 40 to 60, with leaveSpeed 2 and enterSpeed 1, the times are 0, 20,
            // 40 and 60 s.
            for (int i = 0; i < intersectedEdges.Count; i++)
            {
                AddWayPoint(ret, intersectedEdges[i].P1, leaveSpeed);
                AddWayPoint(ret, intersectedEdges[i].P2, enterSpeed);
            }

            AddWayPoint(ret, dstLocf, leaveSpeed);

            // Force to stop arriveStopTime seconds
            WayPoint last = ret[ret.Count - 1];
            // A journey shorter than arriveStopTime has its arrival pushed out to now plus
            // arriveStopTime. For example, a 4 s path with a stop time of 10 arrives at now plus
            // 10. Longer journeys are left unchanged.
            if ((last.Time - now).TotalSeconds < arriveStopTime)
                last.Time = now.AddSeconds(arriveStopTime);
                
            // Drops zero-length legs, such as a crossing that starts exactly at the source and so
            // repeats the first point's position and time.
            return RemoveDuplicated(ret);
        }

        public static DateTime GetDepartureTime(List<WayPoint> journey)
        {
            // An empty journey gives MinValue here and in GetArrivalTime, so GetDuration returns
            // zero.
            DateTime t=DateTime.MinValue;
            if (journey.Count > 0)
            {
                t = journey[0].Time;
            }
            return t;
        }

        public static TimeSpan GetDuration(List<WayPoint> journey)
        {
            return GetArrivalTime(journey) - GetDepartureTime(journey);
        }

        public static DateTime GetArrivalTime(List<WayPoint> journey)
        {
            DateTime t = DateTime.MinValue;
            if (journey.Count > 0)
            {
                t = journey[journey.Count - 1].Time;
            }
            return t;
        }

        public static List<WayPoint> RemoveDuplicated(List<WayPoint> list)
        {
            // Compares only neighbouring points. The list is changed in place and the same list is
            // returned.
            int i = 1;
            while (i < list.Count)
            {
                if (list[i - 1].IsDuplicated(list[i]))
                {
                    list.RemoveAt(i);
                }
                else
                    i++;
            }
            return list;
        }
        
        public static List<WayPoint> CalculateRoundTrip(MapPoint user, MapPoint loc, DateTime now, float leaveSpeed, float enterSpeed, float arriveStopTime)
        {
            // The outbound leg has no stop. The return leg starts from loc at arrival plus
            // arriveStopTime. With a stop time of 0, the return's first point repeats the
            // outbound's last and RemoveDuplicated drops it; otherwise both points stay, marking
            // the stay at loc.
            List<WayPoint> param_journey = CalculateWayPoints(user, loc, now, leaveSpeed, enterSpeed, 0);
            param_journey.AddRange(CalculateWayPoints(loc, user, GetArrivalTime(param_journey).AddSeconds(arriveStopTime), leaveSpeed, enterSpeed, 0));
            return RemoveDuplicated(param_journey);
        }
    }
}
