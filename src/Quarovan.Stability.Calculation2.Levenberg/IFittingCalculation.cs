/*
 * Declares one operation that maps an array of parameters to an array of fitted results.
 */
namespace Quarovan.Stability.Calculation2.Levenberg
{
    public interface IFittingCalculation
    {
        double[] ComputeFittingResult(double[] parameters);
    }
}
