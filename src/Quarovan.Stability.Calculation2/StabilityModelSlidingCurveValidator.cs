/*
 * Decides whether a sliding curve meets the model's slip plane constraints. It first checks a
 * minimum slice depth, then a minimum total arc length, and each check runs only when its
 * constraint is above 0.001. It then checks that the curve's end points lie within the geometry's
 * left and right limits. The first check that fails returns false, so the later checks are
 * skipped.
 */
using Quarovan.Standard;

namespace Quarovan.Stability.Calculation2
{
    public class StabilityModelSlidingCurveValidator : ISlidingCurveValidator
    {
        private StabilityModel stabilityModel;
        public StabilityModelSlidingCurveValidator(StabilityModel stabilityModel)
        {
            this.stabilityModel = stabilityModel;
        }

        #region ISlidingCurveValidator Members

        public bool IsValid(SlidingCurve slidingCurve)
        {
            bool minDepthValid = true;

            // At least one slice must be thicker than the minimum depth plus 0.001. For example, a
            // minimum of 2.0 needs some slice with ZCenterTop - ZCenterBottom above 2.001. A curve
            // with no slices fails whenever this constraint is set.
            if (this.stabilityModel.SlipPlaneConstraints.SlipPlaneMinDepth > 0.001)
            {
                minDepthValid = false;

                foreach (Slice slice in slidingCurve.Slices)
                {
                    if ((slice.ZCenterTop - slice.ZCenterBottom) > (this.stabilityModel.SlipPlaneConstraints.SlipPlaneMinDepth + 0.001))
                    {
                        minDepthValid = true;
                        break;
                    }
                }
            }

            if (!minDepthValid)
            {
                return false;
            }

            bool minLengthValid = true;

            // The summed arc length must be strictly greater than the minimum. A total exactly
            // equal to the minimum is rejected.
            if (this.stabilityModel.SlipPlaneConstraints.SlipPlaneMinLength > 0.001)
            {
                double slipPlaneLength = 0;

                foreach (Slice slice in slidingCurve.Slices)
                {
                    slipPlaneLength += slice.ArcLength;
                }
                minLengthValid = this.stabilityModel.SlipPlaneConstraints.SlipPlaneMinLength < slipPlaneLength;
            }

            if (!minLengthValid)
            {
                return false;
            }

            // Both bounds are inclusive, so an end point exactly on the geometry edge is accepted.
            bool isPointLeftValid = slidingCurve.LeftPoint.X >= this.stabilityModel.GeometryData.Left;
            bool isPointRightValid = slidingCurve.RightPoint.X <= this.stabilityModel.GeometryData.Right;
            return isPointLeftValid && isPointRightValid;
        }

        /// <summary>
        /// Reports that validation works without filled slice data, since IsValid reads only slice
        /// geometry and arc lengths.
        /// </summary>
        public bool SlicesMustBeFilled()
        {
            return false;
        }
        #endregion
    }
}
