// Stand-in for the maker's Quarovan.Mathematics library: the function a search minimises.
namespace Quarovan.Mathematics
{
    public interface IExtremeCalculation
    {
        double ComputeExtremeResult(double[] genome);
    }
}
