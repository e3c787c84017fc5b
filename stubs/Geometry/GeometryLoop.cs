// Stand-in for the maker's Quarovan.Geometry library: a closed polygon; the segment from the last point
// back to the first counts.
using System;
using System.Collections.Generic;

namespace Quarovan.Geometry
{
    public class GeometryLoop : GeometryPointString
    {
        public IList<GeometryPoint> ClosedGeometryIntersectionXzPointsWithGeometryPointList(List<GeometryPoint> points)
        {
            var line = new GeometryPointString();
            line.Points.AddRange(points);
            return Intersections(Segments(), line.Segments());
        }

        internal override IEnumerable<Tuple<GeometryPoint, GeometryPoint>> Segments()
        {
            foreach (var segment in base.Segments())
            {
                yield return segment;
            }
            if (Points.Count > 2)
            {
                yield return Tuple.Create(Points[Points.Count - 1], Points[0]);
            }
        }
    }

    public class GeometrySurface
    {
        public GeometryLoop OuterLoop { get; } = new GeometryLoop();
    }
}
