// Stand-in for the host's pyramid geometry helpers (Maps.Common.Pyramid): polygon containment, computed for real.
using System;
using System.Windows;

namespace Maps.Common.Pyramid
{
    public static class Utilities
    {
        private const double Tolerance = 1e-12;

        /// <summary>
        /// Tells whether polygon A lies entirely inside polygon B (touching B's border counts as inside): every vertex
        /// of A is inside or on B, and no edge of A crosses an edge of B.
        /// </summary>
        /// <param name="polygonA">The vertices of polygon A, in order.</param>
        /// <param name="polygonB">The vertices of polygon B, in order.</param>
        public static bool IsPolygonAFullyContainedInPolygonB(Point[] polygonA, Point[] polygonB)
        {
            if (polygonA == null || polygonB == null || polygonA.Length == 0 || polygonB.Length < 3)
            {
                return false;
            }

            double scale = 0.0;
            foreach (var p in polygonB)
            {
                scale = Math.Max(scale, Math.Max(Math.Abs(p.X), Math.Abs(p.Y)));
            }

            foreach (var p in polygonA)
            {
                scale = Math.Max(scale, Math.Max(Math.Abs(p.X), Math.Abs(p.Y)));
            }

            double epsilon = Math.Max(scale, 1e-300) * Tolerance;

            foreach (var vertex in polygonA)
            {
                if (!IsPointInOrOnPolygon(vertex, polygonB, epsilon))
                {
                    return false;
                }
            }

            for (int i = 0; i < polygonA.Length; i++)
            {
                var a1 = polygonA[i];
                var a2 = polygonA[(i + 1) % polygonA.Length];
                for (int j = 0; j < polygonB.Length; j++)
                {
                    var b1 = polygonB[j];
                    var b2 = polygonB[(j + 1) % polygonB.Length];
                    if (SegmentsCrossProperly(a1, a2, b1, b2, epsilon))
                    {
                        return false;
                    }
                }

                // An edge whose two ends lie on B can still leave a non-convex B: its middle must be inside B too.
                var middle = new Point((a1.X + a2.X) / 2, (a1.Y + a2.Y) / 2);
                if (!IsPointInOrOnPolygon(middle, polygonB, epsilon))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsPointInOrOnPolygon(Point point, Point[] polygon, double epsilon)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                var pi = polygon[i];
                var pj = polygon[j];

                if (IsPointOnSegment(point, pj, pi, epsilon))
                {
                    return true;
                }

                if ((pi.Y > point.Y) != (pj.Y > point.Y))
                {
                    double xCross = (pj.X - pi.X) * (point.Y - pi.Y) / (pj.Y - pi.Y) + pi.X;
                    if (point.X < xCross)
                    {
                        inside = !inside;
                    }
                }
            }

            return inside;
        }

        private static bool IsPointOnSegment(Point p, Point a, Point b, double epsilon)
        {
            double cross = Cross(a, b, p);
            double length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            if (Math.Abs(cross) > epsilon * Math.Max(length, 1e-300) && length > 0)
            {
                return false;
            }

            if (length == 0)
            {
                return Math.Abs(p.X - a.X) <= epsilon && Math.Abs(p.Y - a.Y) <= epsilon;
            }

            return p.X >= Math.Min(a.X, b.X) - epsilon && p.X <= Math.Max(a.X, b.X) + epsilon &&
                   p.Y >= Math.Min(a.Y, b.Y) - epsilon && p.Y <= Math.Max(a.Y, b.Y) + epsilon;
        }

        private static bool SegmentsCrossProperly(Point a1, Point a2, Point b1, Point b2, double epsilon)
        {
            double d1 = Cross(b1, b2, a1);
            double d2 = Cross(b1, b2, a2);
            double d3 = Cross(a1, a2, b1);
            double d4 = Cross(a1, a2, b2);
            double lenA = Math.Sqrt((a2.X - a1.X) * (a2.X - a1.X) + (a2.Y - a1.Y) * (a2.Y - a1.Y));
            double lenB = Math.Sqrt((b2.X - b1.X) * (b2.X - b1.X) + (b2.Y - b1.Y) * (b2.Y - b1.Y));
            double epsA = epsilon * Math.Max(lenA, 1e-300);
            double epsB = epsilon * Math.Max(lenB, 1e-300);

            return ((d1 > epsB && d2 < -epsB) || (d1 < -epsB && d2 > epsB)) &&
                   ((d3 > epsA && d4 < -epsA) || (d3 < -epsA && d4 > epsA));
        }

        private static double Cross(Point origin, Point a, Point b)
        {
            return (a.X - origin.X) * (b.Y - origin.Y) - (a.Y - origin.Y) * (b.X - origin.X);
        }
    }
}
