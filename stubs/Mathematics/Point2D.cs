// Stand-in for the maker's Quarovan.Mathematics library: a point in a plane (X, Y), a class as in the original.
namespace Quarovan.Mathematics
{
    public class Point2D
    {
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
