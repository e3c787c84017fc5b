using Quarovan.Standard;
using Quarovan.Mathematics;
using Quarovan.Standard.Logging;

namespace Quarovan.Stability.Calculation2.Levenberg
{
    public interface IFittingCalculation
    {
        double[] ComputeFittingResult(double[] parameters);
    }


}
