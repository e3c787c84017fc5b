/*
 * Searches for the dual-circle slip surface with the lowest safety factor using a genetic
 * algorithm over five genes: active centre X and Z, passive centre X and Z, and tangent level. The
 * constructor takes the two grids and tangent line from the model; Initialize sets each gene's
 * range and registers this object as the algorithm's callback; Calculate clears the minimum and
 * runs the algorithm. Each genome tried comes back through ComputeExtremeResult, which builds and
 * scores a curve and keeps the lowest.
 */
using Quarovan.Mathematics;
using Quarovan.Geometry;

namespace Quarovan.Stability.Calculation2
{
    public class GeneticAlgorithmDualCircleCalculation : SlidingCurvesProcessor, IExtremeCalculation
    {
        private GeneticAlgorithm geneticAlgorithm = new GeneticAlgorithm();
        private SlipCircleGrid leftGridActive;
        private SlidingCurve minimumSlidingCurve;
        private SlipCircleGrid rightGridPassive;
        private SlipCircleTangentLine slipCircleTangentLine;
        private SlipPlaneUpliftVan slipPlaneUpliftVan;

        public GeneticAlgorithmDualCircleCalculation(StabilityModel stabilityModel)
        {
            slipPlaneUpliftVan = stabilityModel.SlipPlaneUpliftVan;
            leftGridActive = slipPlaneUpliftVan.SlipPlaneLeftGrid;

            rightGridPassive = slipPlaneUpliftVan.SlipPlaneRightGrid;

            slipCircleTangentLine = slipPlaneUpliftVan.SlipPlaneTangentLine;
        }

        public override void Initialize(StabilityModel stabilityModel)
        {
            base.Initialize(stabilityModel);
            geneticAlgorithm.GeneticAlgorithmOptions = stabilityModel.GeneticAlgorithmOptions;
            geneticAlgorithm.GenomeCount = 5;
            // Each range is a start and a width: a grid from X 5 to 20 gives bounds (5, 15).
            geneticAlgorithm.SetBounds(0, new TBounds(leftGridActive.GridXLeft, leftGridActive.GridXRight - leftGridActive.GridXLeft));
            geneticAlgorithm.SetBounds(1, new TBounds(leftGridActive.GridZBottom, leftGridActive.GridZTop - leftGridActive.GridZBottom));
            geneticAlgorithm.SetBounds(2, new TBounds(rightGridPassive.GridXLeft, rightGridPassive.GridXRight - rightGridPassive.GridXLeft));
            geneticAlgorithm.SetBounds(3, new TBounds(rightGridPassive.GridZBottom, rightGridPassive.GridZTop - rightGridPassive.GridZBottom));
            geneticAlgorithm.SetBounds(4, new TBounds(slipCircleTangentLine.TangentLineZBottom, slipCircleTangentLine.TangentLineZTop - slipCircleTangentLine.TangentLineZBottom));
            
            geneticAlgorithm.GeneticCalculation = this;
            minimumSlidingCurve = null;
        }

        public override SlidingCurve Calculate()
        {
            minimumSlidingCurve = null;

            geneticAlgorithm.Calculation();

            return minimumSlidingCurve;
        }

        #region IExtremeCalculation Members

        public double ComputeExtremeResult(double[] AGenome)
        {
            var slidingDualCircle = new SlidingDualCircle();
            slidingDualCircle.ActiveCircle.X = AGenome[0];
            slidingDualCircle.ActiveCircle.Y = AGenome[1];
            slidingDualCircle.PassiveCircle.X = AGenome[2];
            slidingDualCircle.PassiveCircle.Y = AGenome[3];
            slidingDualCircle.TangentLine = AGenome[4];
            // The left circle counts as active when the left grid starts further left than the
            // right grid.
            slidingDualCircle.LeftCircleIsActive = slipPlaneUpliftVan.SlipPlaneLeftGrid.GridXLeft < slipPlaneUpliftVan.SlipPlaneRightGrid.GridXLeft;

            // The factor goes back to the algorithm as the value it minimises, while the
            // lowest-scoring curve so far is kept for Calculate.
            double testSafetyFactor = GetSafetyFactor(slidingDualCircle);
            if (minimumSlidingCurve == null || testSafetyFactor < minimumSlidingCurve.SafetyFactor)
            {
                minimumSlidingCurve = slidingDualCircle;
            }
            return testSafetyFactor;
        }
        #endregion
    }
}
