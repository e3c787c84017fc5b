/*
 * Declares a validity check for a sliding curve and a flag stating whether its slices must be
 * filled.
 */
namespace Quarovan.Stability
{
    public interface ISlidingCurveValidator
    {
        bool IsValid(SlidingCurve slidingCurve);
        bool SlicesMustBeFilled();
    }
}
