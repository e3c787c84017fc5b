/*
 * Adapts the Bishop circle search to LevenbergMarquardtExtreme using three parameters: the centre
 * x, the centre z and the tangent level, with the radius being the centre z minus the tangent
 * level. Initialize sets the bounds from the grid and the tangent lines, which also starts each
 * parameter at the middle of its range. For ControlAndLocalMinimization, Calculate first runs a
 * grid search and starts from its minimum. The lowest circle among all evaluated points is
 * returned.
 */
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2.Levenberg;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Searches the Bishop circle with the lowest factor of safety by Levenberg-Marquardt over the centre
    /// (within the grid) and the tangent level (within the tangent lines); with ControlAndLocalMinimization it
    /// starts from the minimum of the grid search.
    /// </summary>
    public class LevenbergMarquardtSingleCircleCalculation : SlidingCurvesProcessor, IExtremeCalculation
    {
        private readonly LevenbergMarquardtExtreme levenbergMarquardtExtreme = new LevenbergMarquardtExtreme();
        private readonly SlipCircleGrid calculationgrid;
        private readonly SlipCircleTangentLine tangentLine;
        private SlidingCircle minimumSlidingCurve;
        private ControlBishopCalculation controlCalculation;

        public LevenbergMarquardtSingleCircleCalculation(SlipCircle slipCircle)
        {
            calculationgrid = slipCircle.SlipCircleGrid;
            tangentLine = slipCircle.SlipCircleTangentLine;
        }

        public override void Initialize(StabilityModel stabilityModel)
        {
            base.Initialize(stabilityModel);

            levenbergMarquardtExtreme.LevenbergMarquardtOptions = stabilityModel.LevenbergMarquardtOptions;
            levenbergMarquardtExtreme.ParameterCount = 3;
            levenbergMarquardtExtreme.VariableCount = 3;
            // For the example dike this gives centre (40, 12) and tangent level −2, the middle of
            // −4 to 0, so the start radius is 14.
            levenbergMarquardtExtreme.SetBounds(0, new TBounds(calculationgrid.GridXLeft, calculationgrid.GridXRight - calculationgrid.GridXLeft));
            levenbergMarquardtExtreme.SetBounds(1, new TBounds(calculationgrid.GridZBottom, calculationgrid.GridZTop - calculationgrid.GridZBottom));
            levenbergMarquardtExtreme.SetBounds(2, new TBounds(tangentLine.TangentLineZBottom, tangentLine.TangentLineZTop - tangentLine.TangentLineZBottom));
            levenbergMarquardtExtreme.LevenbergMarquardtCalculation = this;

            if (stabilityModel.SearchAlgorithm == SearchAlgorithm.ControlAndLocalMinimization)
            {
                controlCalculation = new ControlBishopCalculation(stabilityModel.SlipCircle);
                controlCalculation.Initialize(stabilityModel);
            }
        }

        public override SlidingCurve Calculate()
        {
            minimumSlidingCurve = null;
            if (controlCalculation != null)
            {
                controlCalculation.Calculation = Calculation;
                controlCalculation.SlidingCurveValidators.Clear();
                controlCalculation.SlidingCurveValidators.AddRange(SlidingCurveValidators);
                var gridMinimum = (SlidingCircle)controlCalculation.Calculate();
                if (gridMinimum != null)
                {
                    levenbergMarquardtExtreme.Parameters[0] = gridMinimum.Center.X;
                    levenbergMarquardtExtreme.Parameters[1] = gridMinimum.Center.Y;
                    // Converts the radius back into a tangent level, the inverse of the radius
                    // formula in ComputeExtremeResult.
                    levenbergMarquardtExtreme.Parameters[2] = gridMinimum.Center.Y - gridMinimum.Radius;
                }
            }
            levenbergMarquardtExtreme.Calculation();
            return minimumSlidingCurve;
        }

        public double ComputeExtremeResult(double[] parameters)
        {
            var trialSlidingCurve = new SlidingCircle
                {
                    Center = new Point2D(parameters[0], parameters[1]),
                    Radius = parameters[1] - parameters[2]
                };
            double safetyFactor = GetSafetyFactor(trialSlidingCurve);

            // The first circle is kept, and after that only one with a lower factor replaces it.
            if (minimumSlidingCurve == null || safetyFactor < minimumSlidingCurve.SafetyFactor)
                minimumSlidingCurve = trialSlidingCurve;
            return safetyFactor;
        }
    }
}
