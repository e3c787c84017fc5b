// Stand-in for the maker's Quarovan.Geometry library: a polyline in the X-Z plane with level look-ups
// and intersections.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quarovan.Geometry
{
    public class GeometryPointString
    {
        private const double tolerance = 1e-9;

        public List<GeometryPoint> Points { get; } = new List<GeometryPoint>();

        /// <summary>
        /// The level at x, interpolated; beyond the ends the level of the end point; NaN without points.
        /// </summary>
        public double GetZAtX(double x)
        {
            if (Points.Count == 0)
            {
                return double.NaN;
            }
            if (x <= Points[0].X)
            {
                return Points[0].Z;
            }
            for (int i = 1; i < Points.Count; i++)
            {
                if (x <= Points[i].X)
                {
                    double dx = Points[i].X - Points[i - 1].X;
                    return dx < tolerance ? Points[i].Z : Points[i - 1].Z + (x - Points[i - 1].X) / dx * (Points[i].Z - Points[i - 1].Z);
                }
            }
            return Points[Points.Count - 1].Z;
        }

        /// <summary>
        /// All levels at which the polyline crosses the vertical at x.
        /// </summary>
        public List<double> GetAllZatXForSurface(double x)
        {
            var result = new List<double>();
            foreach (var segment in Segments())
            {
                GeometryPoint a = segment.Item1, b = segment.Item2;
                if (x < Math.Min(a.X, b.X) || x > Math.Max(a.X, b.X))
                {
                    continue;
                }
                double dx = b.X - a.X;
                var levels = Math.Abs(dx) < tolerance ? new[] { a.Z, b.Z } : new[] { a.Z + (x - a.X) / dx * (b.Z - a.Z) };
                result.AddRange(levels.Where(z => result.All(r => Math.Abs(r - z) > 1e-6)));
            }
            return result;
        }

        public List<GeometryPoint> IntersectionXzPointsWithGeometryString(GeometryPointString other)
        {
            return Intersections(Segments(), other.Segments());
        }

        public IList<GeometryPoint> IntersectionPointsXzWithLineXzWithAllPoints(Line line)
        {
            return Intersections(Segments(), new[] { Tuple.Create(line.BeginPoint, line.EndPoint) });
        }

        public double GetMinX()
        {
            return Points.Min(p => p.X);
        }

        public double GetMaxX()
        {
            return Points.Max(p => p.X);
        }

        public double GetMinZ()
        {
            return Points.Min(p => p.Z);
        }

        public double GetMaxZ()
        {
            return Points.Max(p => p.Z);
        }

        internal virtual IEnumerable<Tuple<GeometryPoint, GeometryPoint>> Segments()
        {
            for (int i = 1; i < Points.Count; i++)
            {
                yield return Tuple.Create(Points[i - 1], Points[i]);
            }
        }

        internal static List<GeometryPoint> Intersections(IEnumerable<Tuple<GeometryPoint, GeometryPoint>> first,
                                                          IEnumerable<Tuple<GeometryPoint, GeometryPoint>> second)
        {
            var result = new List<GeometryPoint>();
            var others = second.ToList();
            foreach (var s in first)
            {
                foreach (var o in others)
                {
                    double rx = s.Item2.X - s.Item1.X, rz = s.Item2.Z - s.Item1.Z;
                    double qx = o.Item2.X - o.Item1.X, qz = o.Item2.Z - o.Item1.Z;
                    double denominator = rx * qz - rz * qx;
                    if (Math.Abs(denominator) < 1e-12)
                    {
                        continue;
                    }
                    double t = ((o.Item1.X - s.Item1.X) * qz - (o.Item1.Z - s.Item1.Z) * qx) / denominator;
                    double u = ((o.Item1.X - s.Item1.X) * rz - (o.Item1.Z - s.Item1.Z) * rx) / denominator;
                    if (t >= -tolerance && t <= 1 + tolerance && u >= -tolerance && u <= 1 + tolerance)
                    {
                        AddUnique(result, new GeometryPoint(s.Item1.X + t * rx, 0, s.Item1.Z + t * rz));
                    }
                }
            }
            return result;
        }

        internal static void AddUnique(List<GeometryPoint> points, GeometryPoint point)
        {
            if (points.All(p => Math.Abs(p.X - point.X) > 1e-6 || Math.Abs(p.Z - point.Z) > 1e-6))
            {
                points.Add(point);
            }
        }
    }
}
