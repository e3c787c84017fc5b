// Stand-in for the maker's Quarovan.Geometry library: the extent and surface of a geometry.
namespace Quarovan.Geometry
{
    public class GeometryData
    {
        public double Left { get; set; }

        public double Right { get; set; }

        public GeometryPointString SurfaceLine { get; set; }
    }
}
