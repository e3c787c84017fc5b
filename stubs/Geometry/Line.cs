// Stand-in for the maker's Quarovan.Geometry library: a straight segment.
namespace Quarovan.Geometry
{
    public class Line
    {
        public GeometryPoint BeginPoint { get; set; }

        public GeometryPoint EndPoint { get; set; }
    }
}
