// Stand-in for the maker's Quarovan.Geometry library: a point (X, Y, Z) of a cross-section in the X-Z plane,
// ordered by X.
using System;
using Quarovan.Mathematics;

namespace Quarovan.Geometry
{
    public class GeometryPoint : IComparable<GeometryPoint>
    {
        public GeometryPoint()
        {
        }

        public GeometryPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public Point2D GetPointXz()
        {
            return new Point2D(X, Z);
        }

        public int CompareTo(GeometryPoint other)
        {
            return X.CompareTo(other.X);
        }
    }
}
