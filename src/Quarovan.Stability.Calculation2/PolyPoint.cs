/*
 * Holds a pair of X and Y coordinates as a mutable value type.
 */
namespace Quarovan.Stability.Calculation2
{
    public struct PolyPoint
    {
        public double X;
        public double Y;
    }
}
