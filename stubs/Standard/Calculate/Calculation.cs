// Stand-in for the maker's Quarovan.Standard library: the base of calculations and their outcome.
namespace Quarovan.Standard.Calculate
{
    public enum CalculationResult
    {
        Success,
        Error
    }

    public class Calculation
    {
    }
}
