// Stand-in for the maker's Quarovan.Geometry library: intersections of a circle with a polyline.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quarovan.Geometry
{
    public static class LineHelper
    {
        public static IList<GeometryPoint> IntersectionPointsWithCircle(double xCenter, double zCenter, double radius, List<GeometryPoint> points)
        {
            var result = new List<GeometryPoint>();
            for (int i = 1; i < points.Count; i++)
            {
                GeometryPoint a = points[i - 1], b = points[i];
                double dx = b.X - a.X, dz = b.Z - a.Z;
                double fx = a.X - xCenter, fz = a.Z - zCenter;
                double qa = dx * dx + dz * dz;
                double qb = 2 * (fx * dx + fz * dz);
                double discriminant = qb * qb - 4 * qa * (fx * fx + fz * fz - radius * radius);
                if (qa < 1e-12 || discriminant < 0)
                {
                    continue;
                }
                foreach (double sign in new[] { -1.0, 1.0 })
                {
                    double t = (-qb + sign * Math.Sqrt(discriminant)) / (2 * qa);
                    if (t >= -1e-9 && t <= 1 + 1e-9)
                    {
                        GeometryPointString.AddUnique(result, new GeometryPoint(a.X + t * dx, 0, a.Z + t * dz));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Intersections with the surface continued level beyond both ends, so a circle may leave the geometry.
        /// </summary>
        public static List<GeometryPoint> ExtendedSurfaceIntersectionPointsWithCircle(double xCenter, double zCenter, double radius, List<GeometryPoint> points)
        {
            var extended = new List<GeometryPoint>(points);
            if (points.Count > 0)
            {
                GeometryPoint first = points[0], last = points[points.Count - 1];
                extended.Insert(0, new GeometryPoint(Math.Min(first.X, xCenter - radius) - 1, 0, first.Z));
                extended.Add(new GeometryPoint(Math.Max(last.X, xCenter + radius) + 1, 0, last.Z));
            }
            return IntersectionPointsWithCircle(xCenter, zCenter, radius, extended).ToList();
        }
    }
}
