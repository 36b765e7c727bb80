/*
 * Planar and approximate lat/long geometry for points, segments and polygons. Point2D holds one
 * pair of doubles reachable as X/Y or as EW/NS. Its point-to-segment distances pass squared side
 * lengths to the shared DistToLine2, so the planar and lat/long variants differ only in how deltas
 * are scaled. Line builds on Point2D for segment crossings and direction angles. Area keeps
 * polygon vertices with a running bounding box, which Inside uses as a quick reject before
 * even-odd ray casting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CytaRix.GIS
{
    [Serializable]
    public struct Point2D
    {
        /// <summary>
        /// X and EW share m_dfX, and Y and NS share m_dfY, so the two naming pairs are views of the
        /// same values.
        /// </summary>
        private double m_dfX;
        private double m_dfY;

        /// <summary>
        /// Used as meters per degree of latitude, and scaled by the cosine of latitude for
        /// longitude.
        /// </summary>
        private const double MetersPerDegree = 111317;

        public Point2D(double dfXorEW, double dfYorNS)
        {
            m_dfX = dfXorEW;
            m_dfY = dfYorNS;
        }

        public double X
        {
            get { return m_dfX; }
            set { m_dfX = value; }
        }

        public double Y
        {
            get { return m_dfY; }
            set { m_dfY = value; }
        }

        public double EW
        {
            get { return m_dfX; }
            set { m_dfX = value; }
        }

        public double NS
        {
            get { return m_dfY; }
            set { m_dfY = value; }
        }

        public void SetPoint(double dfX, double dfY)
        {
            X = dfX;
            Y = dfY;
        }

        /// <summary>
        /// Takes NS before EW, the reverse of the constructor's argument order.
        /// </summary>
        public void SetCoord(double dfNS, double dfEW)
        {
            EW = dfEW;
            NS = dfNS;
        }

        public static Point2D operator +(Point2D pnt1, Point2D pnt2)
        {
            return new Point2D(pnt1.EW + pnt2.EW, pnt1.NS + pnt2.NS);
        }

        public static Point2D operator -(Point2D pnt1, Point2D pnt2)
        {
            return new Point2D(pnt1.EW - pnt2.EW, pnt1.NS - pnt2.NS);
        }

        public static Point2D operator *(double dfVal, Point2D pnt)
        {
            return new Point2D(pnt.EW * dfVal, pnt.NS * dfVal);
        }

        public static Point2D operator *(Point2D pnt, double dfVal)
        {
            return new Point2D(pnt.EW * dfVal, pnt.NS * dfVal);
        }

        /// <summary>
        /// Passes squared X and Y deltas for the three sides (pnt0-pnt1, pnt0-this, this-pnt1) to
        /// DistToLine2, in plane units.
        /// </summary>
        public double DistanceSquaredToLine(Point2D pnt0, Point2D pnt1, out double dfWhereOnLine, bool bExtrapolateLineForwards = false, bool bExtrapolateLineBackwards = false)
        {
            double xDiff = X - pnt0.X;
            double yDiff = Y - pnt0.Y;
            double x01_2 = (pnt1.X - pnt0.X) * (pnt1.X - pnt0.X);
            double y01_2 = (pnt1.Y - pnt0.Y) * (pnt1.Y - pnt0.Y);
            double x0P_2 = xDiff * xDiff;
            double y0P_2 = yDiff * yDiff;
            double xP1_2 = (pnt1.X - X) * (pnt1.X - X);
            double yP1_2 = (pnt1.Y - Y) * (pnt1.Y - Y);
            return DistToLine2(x01_2, y01_2, x0P_2, y0P_2, xP1_2, yP1_2, bExtrapolateLineForwards, bExtrapolateLineBackwards, out dfWhereOnLine);
        }

        public double DistanceSquaredToLineLatLong(Point2D pnt0, Point2D pnt1, out double dfWhereOnLine, bool bExtrapolateLineForwards = false, bool bExtrapolateLineBackwards = false)
        {
            // Longitude degrees are shrunk by the cosine of the mean latitude of all three points,
            // so the result is in square meters and is approximate over long spans.
            double avgLatAsRad = ((NS + pnt0.NS + pnt1.NS) / 3.0) * Math.PI / 180.0;
            double dfYMetersPerDeg = MetersPerDegree;
            double dfXMetersPerDeg = MetersPerDegree * Math.Cos(avgLatAsRad);

            dfYMetersPerDeg *= dfYMetersPerDeg;
            dfXMetersPerDeg *= dfXMetersPerDeg;
            return DistToLine2((pnt1.EW - pnt0.EW) * (pnt1.EW - pnt0.EW) * dfXMetersPerDeg, 
                (pnt1.NS - pnt0.NS) * (pnt1.NS - pnt0.NS) * dfYMetersPerDeg,
                (EW - pnt0.EW) * (EW - pnt0.EW) * dfXMetersPerDeg,
                (NS - pnt0.NS) * (NS - pnt0.NS) * dfYMetersPerDeg,
                (pnt1.EW - EW) * (pnt1.EW - EW) * dfXMetersPerDeg,
                (pnt1.NS - NS) * (pnt1.NS - NS) * dfYMetersPerDeg, bExtrapolateLineForwards, bExtrapolateLineBackwards, out dfWhereOnLine);
        }

        public static double GetApproxMetersPerLatitude()
        {
            return MetersPerDegree;
        }

        public static double GetApproxMetersPerLongitude(double dfLat)
        {
            // Example: at 60 degrees latitude the cosine is 0.5, so one degree of longitude counts
            // as half the latitude figure.
            return MetersPerDegree * Math.Cos(dfLat * Math.PI / 180.0);
        }

        /// <summary>
        /// Works only from squared side lengths of the triangle pnt0, pnt1, P. The law of cosines
        /// gives lenPProj1, the distance from pnt1 to P's foot on the line measured toward pnt0,
        /// and Pythagoras then gives the squared distance. Example: pnt0 (0,0), pnt1 (4,0), P (1,2)
        /// give len01_2 16, len0P_2 5 and lenP1_2 13. Then lenPProj1 = (16+13-5)/8 = 3,
        /// dfWhereOnLine = 1-3/4 = 0.25, and the result is 13-9 = 4.
        /// </summary>
        private double DistToLine2(double dfX01_2, double dfY01_2, double dfX0P_2, double dfY0P_2, double dfXP1_2, double dfYP1_2, bool bExtrapolateLineForwards, bool bExtrapolateLineBackwards, out double dfWhereOnLine)
        {
            double len01_2 = dfX01_2 + dfY01_2;
            double len0P_2 = dfX0P_2 + dfY0P_2;
            double lenP1_2 = dfXP1_2 + dfYP1_2;

            // Check for P0 equal P1
            if (len01_2 == 0)
            {
                // A zero-length segment reduces to the point distance to pnt0, at position 0.
                dfWhereOnLine = 0;
                return len0P_2;
            }

            double len01 = Math.Sqrt(len01_2);
            // lenPProj1 is 0 at pnt1 and len01 at pnt0. At or below 0 the result is clamped to
            // pnt1 (position 1), unless bExtrapolateLineForwards is set; then the final formula
            // runs and gives dfWhereOnLine of 1 or more.
            double lenPProj1 = (len01_2 + lenP1_2 - len0P_2) / (2 * len01);
            // Check for projection on line
            if (lenPProj1 <= 0 && !bExtrapolateLineForwards)
            {
                dfWhereOnLine = 1.0;
                return lenP1_2;
            }

            double lenPProj1_2 = lenPProj1 * lenPProj1;
            // The foot is at or past pnt0 when its squared distance from pnt1 reaches len01_2. The
            // lenPProj1 > 0 test stops a large negative projection, possible when the first clamp
            // was skipped, from being clamped to pnt0. With bExtrapolateLineBackwards the final
            // formula runs instead and gives dfWhereOnLine of 0 or less.
            if (lenPProj1_2 >= len01_2 && lenPProj1 > 0 && !bExtrapolateLineBackwards)
            {
                dfWhereOnLine = 0.0;
                return len0P_2;
            }

            // dfWhereOnLine is the fraction along the segment, 0 at pnt0 and 1 at pnt1.
            dfWhereOnLine = 1 - lenPProj1 / len01;

            // Return distance squared to line
            return lenP1_2 - lenPProj1_2;
        }

        public double DistanceSquaredTo(Point2D p)
        {
            return (m_dfX - p.X) * (m_dfX - p.X) + (m_dfY - p.Y) * (m_dfY - p.Y);
        }

        public double DistanceTo(Point2D p)
        {
            return Math.Sqrt(DistanceSquaredTo(p));
        }

        /// <summary>
        /// Uses the same meter scaling as the line variant but with the mean latitude of just the
        /// two points; Y is read as latitude and X as longitude, and the result is in square
        /// meters.
        /// </summary>
        public double DistanceSquaredToLatLong(Point2D p)
        {
            double avgLatAsRad = ((m_dfY + p.Y) / 2.0) * Math.PI / 180.0;
            double dfYMetersPerDeg = MetersPerDegree;
            double dfXMetersPerDeg = MetersPerDegree * Math.Cos(avgLatAsRad);
            
            dfYMetersPerDeg *= dfYMetersPerDeg;
            dfXMetersPerDeg *= dfXMetersPerDeg;
            return (m_dfX - p.X) * (m_dfX - p.X) * dfXMetersPerDeg + (m_dfY - p.Y) * (m_dfY - p.Y) * dfYMetersPerDeg;
        }

        public double DistanceToLatLong(Point2D p)
        {
            return Math.Sqrt(DistanceSquaredToLatLong(p));
        }

        /// <summary>
        /// One ray-casting step that returns 1 when segment p1-p2 crosses the horizontal ray from
        /// this point toward larger X. AC is the fraction along the segment at this point's Y. The
        /// half-open range [0,1) counts a vertex shared by two edges only once, and EF &gt; 0
        /// requires the crossing to lie strictly to the right. Horizontal segments return 0, which
        /// also avoids dividing by zero.
        /// </summary>
        public int Intersect(Point2D p1, Point2D p2)
        {
            if (p1.Y == p2.Y)
                return 0;

            var AC = (Y - p1.Y) / (p2.Y - p1.Y);
            var EF = p1.X + (p2.X - p1.X) * AC - X;

            if (EF > 0 && AC >= 0 && AC < 1)
                return 1;
            else
                return 0;
        }
    }

    public struct Line
    {
        Point2D pnt1;
        Point2D pnt2;

        public Line(Point2D pnt1, Point2D pnt2)
        {
            this.pnt1 = pnt1;
            this.pnt2 = pnt2;
        }

        public Point2D Point1
        {
            get { return pnt1; }
            set { pnt1 = value; }
        }

        public Point2D Point2
        {
            get { return pnt2; }
            set { pnt2 = value; }
        }

        public Point2D MiddleCoordinate
        {
            get { return new Point2D((pnt1.EW + pnt2.EW) / 2, (pnt1.NS + pnt2.NS) / 2); }
        }

        public bool Intersects(Line line)
        {
            Point2D intersection;
            return Intersects(line, out intersection);
        }

        public bool Intersects(Line line, out Point2D intersection)
        {
            intersection = new Point2D(0,0);

            // den is the cross product of the two direction vectors. s is the parameter along this
            // line and t along the other, and both must be in [0,1], so touching at an endpoint
            // counts as a hit.
            double den = ((Point2.EW - Point1.EW) * (line.Point2.NS - line.Point1.NS))
                        - ((Point2.NS - Point1.NS) * (line.Point2.EW - line.Point1.EW));

            if (den == 0)
                return false; // Points/Lines are parallel/colinear

            double s = (((Point1.NS - line.Point1.NS) * (line.Point2.EW - line.Point1.EW))
                            - ((Point1.EW - line.Point1.EW) * (line.Point2.NS - line.Point1.NS))) / den;

            double t = (((Point1.NS - line.Point1.NS) * (Point2.EW - Point1.EW))
                             - ((Point1.EW - line.Point1.EW) * (Point2.NS - Point1.NS))) / den;

            if (s < 0 || s > 1 || t < 0 || t > 1)
                return false;

            // The point is found from s on this line; on an early false return, intersection stays
            // (0,0).
            intersection.X = Point1.X + s * (Point2.X - Point1.X);
            intersection.Y = Point1.Y + s * (Point2.Y - Point1.Y);

            return true;
        }

        /// <summary>
        /// Counter-clockwise angle from this line to the other in radians, in [0,2π). Each line's
        /// longitude difference is scaled at its mean latitude, which is only approximate for long lines.
        /// </summary>
        public double AngleTo(Line line)
        {
            // Change coordinates (WGS84 not Cartesian)
            double dx1 = (Point1.EW - Point2.EW) * Point2D.GetApproxMetersPerLongitude(MiddleCoordinate.NS);
            double dy1 = Point1.NS * Point2D.GetApproxMetersPerLatitude() - Point2.NS * Point2D.GetApproxMetersPerLatitude();
            double dx2 = (line.Point1.EW - line.Point2.EW) * Point2D.GetApproxMetersPerLongitude(line.MiddleCoordinate.NS);
            double dy2 = line.Point1.NS * Point2D.GetApproxMetersPerLatitude() - line.Point2.NS * Point2D.GetApproxMetersPerLatitude();

            // Both direction vectors point from Point2 to Point1.
            double angle = Math.Atan2(dy2, dx2) - Math.Atan2(dy1, dx1);

            // use range [0,2×PI> instead of [-PI,PI>
            if (angle < 0.0)
                angle += 2 * Math.PI;

            return angle;
        }
    }

    public class Area
    {
        /// <summary>
        /// Vertices in insertion order; the polygon closes implicitly from the last vertex back to
        /// the first.
        /// </summary>
        List<Point2D> lstPoints = new List<Point2D>();
        /// <summary>
        /// Only AddPoint updates this bounding box; with no points all four bounds stay 0.
        /// </summary>
        private double m_dfMaxX;
        private double m_dfMaxY;
        private double m_dfMinX;
        private double m_dfMinY;

        public ReadOnlyCollection<Point2D> Points { get { return new ReadOnlyCollection<Point2D>(lstPoints); } }
        public double MinX { get { return m_dfMinX; } }
        public double MaxX { get { return m_dfMaxX; } }
        public double MinY { get { return m_dfMinY; } }
        public double MaxY { get { return m_dfMaxY; } }

        public Area()
        {
        }

        public void AddPoint(double dfX, double dfY)
        {
            // The first point sets all four bounds, so the default zeros never act as a real
            // bound.
            bool bIsFirstPoint = lstPoints.Count == 0;
            if (bIsFirstPoint || dfX < m_dfMinX)
                m_dfMinX = dfX;
            if (bIsFirstPoint || dfX > m_dfMaxX)
                m_dfMaxX = dfX;
            if (bIsFirstPoint || dfY < m_dfMinY)
                m_dfMinY = dfY;
            if (bIsFirstPoint || dfY > m_dfMaxY)
                m_dfMaxY = dfY;

            lstPoints.Add(new Point2D(dfX, dfY));
        }

        /// <summary>
        /// Even-odd test that counts crossings of a ray toward larger X with every edge, including
        /// the closing edge; an odd count means inside. An empty polygon returns false.
        /// </summary>
        public bool Inside(Point2D pnt)
        {
            // Check bounds first
            if (pnt.X > m_dfMaxX || pnt.X < m_dfMinX || pnt.Y > m_dfMaxY || pnt.Y < m_dfMinY)
                return false;

            Point2D p0 = new Point2D(0, 0);
            Point2D p1 = new Point2D(0, 0);
            Point2D p = new Point2D(0, 0);

            var iIntersections = 0;

            bool bFirstPoint = true;
            for (int idxPoints = 0; idxPoints < lstPoints.Count; idxPoints++)
            {
                // p0 takes the already adjusted p1 from the previous step, so both edges meeting
                // at a nudged vertex see the same Y.
                if (!bFirstPoint)
                    p0 = p1;

                p1 = lstPoints[idxPoints];
                if (p1.Y == pnt.Y) // Straight horizontal lines must be processed as a special case(north-south or east-west lines)
                    p1.Y *= 1.00000011921f; ;

                if (bFirstPoint) // If this is the first point, the loop must continue in order to determine p1
                {
                    // p keeps the first vertex, after any nudge, for the closing edge checked
                    // after the loop.
                    p = p1;
                    bFirstPoint = false;
                }
                else
                    iIntersections += pnt.Intersect(p0, p1);
            }

            if (!bFirstPoint) // If algorithm has wrapped to the end of the data(first point to p), there is no more data to check, so also check the last segment
            {
                iIntersections += pnt.Intersect(p1, p);
                if (iIntersections % 2 == 1)
                    return true;
            }

            return false;
        }

        public bool Intersects(Line line)
        {
            // An endpoint inside the area counts as intersecting even when the segment crosses no
            // edge.
            if (Inside(line.Point1) || Inside(line.Point2))
                return true;

            for (int idxPoint = 0; idxPoint < lstPoints.Count; idxPoint++)
            {
                // The modulo wraps the last vertex to the first, so the closing edge is tested
                // too.
                int idxPointNext = (idxPoint + 1) % lstPoints.Count;

                if (line.Intersects(new Line(lstPoints[idxPoint], lstPoints[idxPointNext])))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With no points every output is 0. Returns true only for more than two points, but the
        /// outputs are filled in either way.
        /// </summary>
        public bool BoundingArea(out double dfNSMax, out double dfEWMax, out double dfNSMin, out double dfEWMin)
        {
            bool bResult = false;
            dfNSMax = 0;
            dfEWMax = 0;
            dfNSMin = 0;
            dfEWMin = 0;
            for (int idxNode = 0; idxNode < lstPoints.Count; idxNode++)
            {
                // EW and NS are the same fields as X and Y, so with points present these match
                // MinX, MaxX, MinY and MaxY.
                double dfEW = lstPoints[idxNode].EW;
                double dfNS = lstPoints[idxNode].NS;
                if (idxNode == 0 || dfEW < dfEWMin)
                    dfEWMin = dfEW;
                if (idxNode == 0 || dfEW > dfEWMax)
                    dfEWMax = dfEW;
                if (idxNode == 0 || dfNS < dfNSMin)
                    dfNSMin = dfNS;
                if (idxNode == 0 || dfNS > dfNSMax)
                    dfNSMax = dfNS;
            }

            if (lstPoints.Count > 2)
                bResult = true;

            return bResult;
        }
    }
}
