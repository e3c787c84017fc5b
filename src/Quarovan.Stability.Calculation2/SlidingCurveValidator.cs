/*
 * Decides whether a sliding curve may be calculated. It checks the optional minimum depth, minimum
 * length and entry x limits from the constraints, and then requires both end points to exist.
 * Without constraints, only the end point check applies.
 */
using System;

namespace Quarovan.Stability.Calculation2
{
    public class SlidingCurveValidator : ISlidingCurveValidator
    {
        private SlipplaneConstraints constraints;

        public SlidingCurveValidator(SlipplaneConstraints constraints)
        {
            this.constraints = constraints;
        }
        public bool IsValid(SlidingCurve slidingCurve)
        {
            if (constraints != null)
            {
                // Depth and length limits of 0.001 or less count as switched off.
                if (constraints.SlipPlaneMinDepth > 0.001)
                {
                    if (IfMinimalPlaneDepthIsNotOk(slidingCurve))
                    {
                        return false;
                    }
                }

                if (constraints.SlipPlaneMinLength > 0.001)
                {
                    if (IfMinimalPlaneLengthIsNotOk(slidingCurve))
                    {
                        return false;
                    }
                }

                // A NaN entry limit means that side is unbounded. An entry limit that is set also
                // rejects curves without a left point.
                if (!Double.IsNaN(constraints.XEntryMax))
                {
                    if (slidingCurve.LeftPoint == null)
                    {
                        return false;
                    }
                    if (slidingCurve.LeftPoint.X > constraints.XEntryMax)
                    {
                        return false;
                    }
                }
                if (!Double.IsNaN(constraints.XEntryMin))
                {
                    if (slidingCurve.LeftPoint == null)
                    {
                        return false;
                    }
                    if (slidingCurve.LeftPoint.X < constraints.XEntryMin)
                    {
                        return false;
                    }
                }
            }
            return ((slidingCurve.LeftPoint != null) && (slidingCurve.RightPoint != null));
        }

        public bool SlicesMustBeFilled()
        {
            return false;
        }

        /// <summary>
        /// Returns false as soon as any slice's centre thickness (top minus bottom) is strictly
        /// greater than the minimum depth. A curve with no slices therefore fails the depth check.
        /// </summary>
        private bool IfMinimalPlaneDepthIsNotOk(SlidingCurve slidingCurve)
        {
            for (int i = 0; i < slidingCurve.Slices.Count; i++)
            {
                if ((slidingCurve.Slices[i].ZCenterTop - slidingCurve.Slices[i].ZCenterBottom) >
                    constraints.SlipPlaneMinDepth)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The summed arc length must be strictly greater than the minimum. For example, a minimum
        /// of 5 and slice lengths 2, 2 and 1 give 5, which is rejected.
        /// </summary>
        private bool IfMinimalPlaneLengthIsNotOk(SlidingCurve slidingCurve)
        {
            double length = 0;
            for (int i = 0; i < slidingCurve.Slices.Count; i++)
            {
                length += slidingCurve.Slices[i].ArcLength;
            }
            if (length > constraints.SlipPlaneMinLength)
            {
                return false;
            }
            return true;
        }
    }
}
