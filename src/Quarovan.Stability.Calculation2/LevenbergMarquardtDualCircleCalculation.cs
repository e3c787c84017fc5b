/*
 * Adapts the Uplift-Van search to LevenbergMarquardtExtreme using five parameters: the active
 * centre's x and z, the passive centre's x and z, and the tangent level. Initialize sets their
 * bounds from the two grids and the tangent lines, which also puts the start at the middle of each
 * range. For ControlAndLocalMinimization, Initialize also prepares a grid search whose minimum
 * replaces that start in Calculate. The minimiser calls ComputeExtremeResult for every point it
 * probes, and the lowest curve seen among all of them is returned.
 */
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2.Levenberg;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Searches the Uplift-Van slip plane with the lowest factor of safety by Levenberg-Marquardt over both centres
    /// (within their grids) and the tangent level (within the tangent lines); with ControlAndLocalMinimization it
    /// starts from the minimum of the grid search.
    /// </summary>
    public class LevenbergMarquardtDualCircleCalculation : SlidingCurvesProcessor, IExtremeCalculation
    {
        private readonly LevenbergMarquardtExtreme levenbergMarquardtExtreme = new LevenbergMarquardtExtreme();
        private readonly SlipPlaneUpliftVan slipPlaneUpliftVan;
        /// <summary>
        /// Reset in each Calculate. It holds the lowest curve among all evaluated points, including
        /// the finite-difference probes, so it need not match the final Parameters.
        /// </summary>
        private SlidingCurve minimumSlidingCurve;
        private ControlUpliftcalculation controlCalculation;

        /// <summary>
        /// Initialize reads the grids from this captured object, not from the model passed to it.
        /// </summary>
        public LevenbergMarquardtDualCircleCalculation(StabilityModel stabilityModel)
        {
            slipPlaneUpliftVan = stabilityModel.SlipPlaneUpliftVan;
        }

        public override void Initialize(StabilityModel stabilityModel)
        {
            base.Initialize(stabilityModel);

            SlipCircleGrid leftGridActive = slipPlaneUpliftVan.SlipPlaneLeftGrid;
            SlipCircleGrid rightGridPassive = slipPlaneUpliftVan.SlipPlaneRightGrid;
            SlipCircleTangentLine slipCircleTangentLine = slipPlaneUpliftVan.SlipPlaneTangentLine;
            levenbergMarquardtExtreme.LevenbergMarquardtOptions = stabilityModel.LevenbergMarquardtOptions;
            levenbergMarquardtExtreme.ParameterCount = 5;
            levenbergMarquardtExtreme.VariableCount = 5;
            // For the example dike, the start point is active centre (42, 12), passive centre (50,
            // 2.5) and tangent level −4.5, the middle of −5.5 to −3.5.
            levenbergMarquardtExtreme.SetBounds(0, new TBounds(leftGridActive.GridXLeft, leftGridActive.GridXRight - leftGridActive.GridXLeft));
            levenbergMarquardtExtreme.SetBounds(1, new TBounds(leftGridActive.GridZBottom, leftGridActive.GridZTop - leftGridActive.GridZBottom));
            levenbergMarquardtExtreme.SetBounds(2, new TBounds(rightGridPassive.GridXLeft, rightGridPassive.GridXRight - rightGridPassive.GridXLeft));
            levenbergMarquardtExtreme.SetBounds(3, new TBounds(rightGridPassive.GridZBottom, rightGridPassive.GridZTop - rightGridPassive.GridZBottom));
            levenbergMarquardtExtreme.SetBounds(4, new TBounds(slipCircleTangentLine.TangentLineZBottom, slipCircleTangentLine.TangentLineZTop - slipCircleTangentLine.TangentLineZBottom));
            levenbergMarquardtExtreme.LevenbergMarquardtCalculation = this;

            if (stabilityModel.SearchAlgorithm == SearchAlgorithm.ControlAndLocalMinimization)
            {
                controlCalculation = new ControlUpliftcalculation();
                controlCalculation.Initialize(stabilityModel);
            }
        }

        public override SlidingCurve Calculate()
        {
            minimumSlidingCurve = null;
            if (controlCalculation != null)
            {
                // The grid search uses this processor's calculation and validators, so its minimum
                // passes the same checks.
                controlCalculation.Calculation = Calculation;
                controlCalculation.SlidingCurveValidators.Clear();
                controlCalculation.SlidingCurveValidators.AddRange(SlidingCurveValidators);
                var gridMinimum = (SlidingDualCircle)controlCalculation.Calculate();
                if (gridMinimum != null)
                {
                    // The grid minimum replaces the start values directly. Step clamps later
                    // moves, and DetermineDerivatives clamps its centre.
                    levenbergMarquardtExtreme.Parameters[0] = gridMinimum.ActiveCircle.X;
                    levenbergMarquardtExtreme.Parameters[1] = gridMinimum.ActiveCircle.Y;
                    levenbergMarquardtExtreme.Parameters[2] = gridMinimum.PassiveCircle.X;
                    levenbergMarquardtExtreme.Parameters[3] = gridMinimum.PassiveCircle.Y;
                    levenbergMarquardtExtreme.Parameters[4] = gridMinimum.TangentLine;
                }
            }
            levenbergMarquardtExtreme.Calculation();
            return minimumSlidingCurve;
        }

        public double ComputeExtremeResult(double[] parameters)
        {
            var slidingDualCircle = new SlidingDualCircle();
            slidingDualCircle.ActiveCircle.X = parameters[0];
            slidingDualCircle.ActiveCircle.Y = parameters[1];
            slidingDualCircle.PassiveCircle.X = parameters[2];
            slidingDualCircle.PassiveCircle.Y = parameters[3];
            slidingDualCircle.TangentLine = parameters[4];
            // The left circle counts as active when the left grid begins further left than the
            // right grid, so ActiveSide is not read here. In the example, 38 < 46 gives true.
            slidingDualCircle.LeftCircleIsActive = slipPlaneUpliftVan.SlipPlaneLeftGrid.GridXLeft < slipPlaneUpliftVan.SlipPlaneRightGrid.GridXLeft;

            double testSafetyFactor = GetSafetyFactor(slidingDualCircle);
            // The first curve is kept, and after that only a curve with a lower factor replaces
            // it.
            if (minimumSlidingCurve == null || testSafetyFactor < minimumSlidingCurve.SafetyFactor)
            {
                minimumSlidingCurve = slidingDualCircle;
            }
            return testSafetyFactor;
        }
    }
}
