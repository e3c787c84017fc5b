/*
 * Rejects a sliding plane whose points step backwards in X; any other kind of sliding curve passes
 * without a check. It also reports that slices need not be filled.
 */
namespace Quarovan.Stability.Calculation2
{
    public class AscendingSlidingPlaneValidator : ISlidingCurveValidator
    {
        public AscendingSlidingPlaneValidator()
        {
        }

        #region ISlidingCurveValidator Members

        public bool IsValid(SlidingCurve slidingCurve)
        {
            if (slidingCurve is SlidingPlane)
            {
                SlidingPlane spencerPlane = (SlidingPlane)slidingCurve;
                for (int i = 1; i < spencerPlane.SpencerSlipPlane.Count; i ++)
                {
                    // Equal X on neighbouring points is allowed; only a strict decrease, such as
                    // 4.0 after 5.0, fails the plane.
                    if (spencerPlane.SpencerSlipPlane[i].X < spencerPlane.SpencerSlipPlane[i - 1].X)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        public bool SlicesMustBeFilled()
        {
            return false;
        }
        #endregion
    }
}
