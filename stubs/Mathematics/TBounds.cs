// Stand-in for the maker's Quarovan.Mathematics library: the range Min .. Min + Inc of one search parameter.
namespace Quarovan.Mathematics
{
    public struct TBounds
    {
        public double Min;
        public double Inc;

        public TBounds(double min, double inc)
        {
            Min = min;
            Inc = inc;
        }
    }
}
