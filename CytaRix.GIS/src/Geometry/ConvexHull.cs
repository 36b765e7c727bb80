/*
 * Computes the convex hull of a point set with the monotone chain method and can then thin it with
 * Douglas–Peucker simplification. GetConvexHull sorts the points, builds a lower and an upper
 * chain with CrossProduct as the turn test, and wraps the result in a Polygon, which closes the
 * ring. GetSimplifiedConvexHull reopens that ring and picks a tolerance. SimplifyPolygon then
 * keeps, through the recursive SimplifySegment, only points farther than the tolerance from the
 * current chord, as measured by PerpendicularDistance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaRix.GIS.Geometry
{
    public static class ConvexHull
    {
        /// <summary>
        /// Returns the z part of the cross product of O→A and O→B, with EW as x and NS as y. It is
        /// positive for a left (counterclockwise) turn and zero when the points are collinear: O
        /// (0,0), A (2,0), B (2,2) gives 2*2 - 0*2 = 4.
        /// </summary>
        public static double CrossProduct(Point O, Point A, Point B)
        {
            return (A.EW - O.EW) * (B.NS - O.NS) - (A.NS - O.NS) * (B.EW - O.EW);
        }

        public static Polygon GetConvexHull(List<Point> points)
        {
            if (points == null)
                return null;

            if (points.Count() <= 1)
                return new Polygon(points);

            int n = points.Count();
            int k = 0;
            // Scratch list of 2n slots, enough for both chains; k counts the slots in use.
            List<Point> hull = new List<Point>(new Point[2 * n]);

            // Sorts the caller's list in place, by EW and then by NS.
            points.Sort((a, b) =>
                 a.EW == b.EW ? a.NS.CompareTo(b.NS) : a.EW.CompareTo(b.EW));

            // Build lower hull 
            for (int i = 0; i < n; i++)
            {
                // Drops the last hull point while it does not make a strict left turn, so
                // collinear points are left out.
                while (k >= 2 && CrossProduct(hull[k - 2], hull[k - 1], points[i]) <= 0)
                    k--;
                hull[k++] = points[i];
            }

            // Build upper hull 
            for (int i = n - 2, t = k + 1; i >= 0; i--)
            {
                // t stops the popping at the lower chain's last point, so the upper chain never
                // removes lower-chain points.
                while (k >= t && CrossProduct(hull[k - 2], hull[k - 1], points[i]) <= 0)
                    k--;
                hull[k++] = points[i];
            }
            // The last point added is always points[0] again; it is dropped because the Polygon
            // constructor closes the ring itself. For (0,0),(2,0),(1,1),(2,2),(0,2), k reaches 5
            // and the hull is (0,0),(2,0),(2,2),(0,2).
            List<Point> selectList = hull.Take(k - 1).ToList();
            return new Polygon(selectList);
        }
        
        public static Polygon GetSimplifiedConvexHull(List<Point> points, double? tolerance = null)
        {
            var convexHull = GetConvexHull(points);
            var convHullPoints = convexHull.Points.ToList();
            // Removes the closing point so the simplification works on an open ring.
            if (convHullPoints.Count > 1 && convHullPoints[0].EW == convHullPoints[convHullPoints.Count - 1].EW && convHullPoints[0].NS == convHullPoints[convHullPoints.Count - 1].NS)
            {
                convHullPoints.RemoveAt(convHullPoints.Count - 1);
            }
            if (!tolerance.HasValue)
            {
                var topToBottom = convexHull.NSMax - convexHull.NSMin;
                var leftToRight = convexHull.EWMax - convexHull.EWMin;
                // The default tolerance is a tenth of the larger bounding-box side: extents of 4
                // NS and 10 EW give 1.
                tolerance = Math.Max(topToBottom, leftToRight) / 10;
            }
            List<Point> simplifiedList = SimplifyPolygon(convHullPoints, tolerance.Value);
            return new Polygon(simplifiedList);
        }
        
        
        public static List<Point> SimplifyPolygon(List<Point> points, double tolerance)
        {
            if (points.Count < 3)
                return points;

            var simplifiedPoints = new List<Point> { points[0] };
            SimplifySegment(points, 0, points.Count - 1, tolerance, simplifiedPoints);
            // Falls back to the unsimplified points if fewer than three remain, so the Polygon
            // constructor still gets enough points.
            if (simplifiedPoints.Count < 3)
            {
                return points;
            }
            return simplifiedPoints;
        }

        public static void SimplifySegment(List<Point> points, int start, int end, double tolerance, List<Point> result)
        {
            // Every call appends its end point (and any kept interior points before it); the
            // start point is left to the caller. Adjacent indices have no interior points.
            if (start + 1 < end)
            {
                var maxDistance = 0.0;
                var index = 0;
                for (var i = start + 1; i < end; i++)
                {
                    var distance = PerpendicularDistance(points[i], points[start], points[end]);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        index = i;
                    }
                }

                // A point beyond the tolerance is kept by splitting the chord there; the first
                // half appends it as its end point.
                if (maxDistance > tolerance)
                {
                    SimplifySegment(points, start, index, tolerance, result);
                    SimplifySegment(points, index, end, tolerance, result);
                }
                else
                {
                    result.Add(points[end]);
                }
            }
            else
            {
                result.Add(points[end]);
            }
        }
        /// <summary>
        /// Calculates the perpendicular distance between a point and a line defined by two points.
        /// </summary>
        /// <param name="point">he point for which to calculate the distance.</param>
        /// <param name="start">The starting point of the line segment.</param>
        /// <param name="end">The ending point of the line segment.</param>
        /// <returns>The perpendicular distance between the point and the line segment.</returns>
        public static double PerpendicularDistance(Point point, Point start, Point end)
        {
            // Twice the shoelace triangle area divided by the base length gives the height: point
            // (1,3) against (0,0)-(4,0) gives area 6, base 4, height 3.
            var area = Math.Abs(0.5 * (start.EW * end.NS + end.EW * point.NS + point.EW * start.NS - end.EW * start.NS - point.EW * end.NS - start.EW * point.NS));
            var bottom = Math.Sqrt(Math.Pow(end.EW - start.EW, 2) + Math.Pow(end.NS - start.NS, 2));
            var height = area / bottom * 2;
            return height;
        }
    }
}
