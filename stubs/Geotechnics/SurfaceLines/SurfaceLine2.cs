// Stand-in for the maker's Quarovan.Geotechnics library: the surface line with its characteristic points.
using System.Collections.Generic;
using Quarovan.Geometry;

namespace Quarovan.Geotechnics.SurfaceLines
{
    public enum CharacteristicPointType
    {
        DikeTopAtRiver,
        DikeTopAtPolder,
        DikeToeAtPolder,
        TrafficLoadOutside,
        TrafficLoadInside
    }

    public class CharacteristicPointSet
    {
        private readonly Dictionary<CharacteristicPointType, GeometryPoint> points = new Dictionary<CharacteristicPointType, GeometryPoint>();

        public GeometryPoint GetGeometryPoint(CharacteristicPointType type)
        {
            return points.TryGetValue(type, out var point) ? point : null;
        }

        public void SetGeometryPoint(CharacteristicPointType type, GeometryPoint point)
        {
            points[type] = point;
        }
    }

    public class SurfaceLine2
    {
        public GeometryPointString Geometry { get; } = new GeometryPointString();

        public CharacteristicPointSet CharacteristicPoints { get; } = new CharacteristicPointSet();

        public bool IsDefined(CharacteristicPointType type)
        {
            return CharacteristicPoints.GetGeometryPoint(type) != null;
        }
    }
}
