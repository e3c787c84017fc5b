/*
 * Searches for the critical slip circle with a genetic algorithm over three genes: the centre x
 * within the grid, the centre z within the grid, and a tangent-line level. Initialize sets the
 * gene bounds and registers this object for callbacks, so it must run before Calculate. During
 * Calculate the algorithm calls ComputeExtremeResult for each trial genome. That method builds a
 * circle, scores it with the inherited safety-factor routine and keeps the lowest-scoring circle
 * in minimumSlidingCurve, which Calculate clears first and returns at the end.
 */
using Quarovan.Mathematics;

namespace Quarovan.Stability.Calculation2
{
    public class GeneticAlgorithmSingleCircleCalculation : SlidingCurvesProcessor, IExtremeCalculation
    {
        public GeneticAlgorithmSingleCircleCalculation(SlipCircle slipCircle)
        {
            calculationgrid = slipCircle.SlipCircleGrid;
            tangentLine = slipCircle.SlipCircleTangentLine;
        }


        private readonly GeneticAlgorithm geneticAlgorithm = new GeneticAlgorithm();
        private readonly SlipCircleGrid calculationgrid;
        /// <summary>
        /// Lowest-safety-factor circle seen in the current run; null until the first evaluation.
        /// </summary>
        private SlidingCircle minimumSlidingCurve;
        private readonly SlipCircleTangentLine tangentLine;

        public override void Initialize(StabilityModel stabilityModel)
        {
            base.Initialize(stabilityModel);

            geneticAlgorithm.GeneticAlgorithmOptions = stabilityModel.GeneticAlgorithmOptions;
            geneticAlgorithm.GenomeCount = 3;
            // Each bound is given as a lower edge plus a span, so gene 0 covers GridXLeft up to
            // GridXRight.
            geneticAlgorithm.SetBounds(0, new TBounds(calculationgrid.GridXLeft, calculationgrid.GridXRight - calculationgrid.GridXLeft));
            geneticAlgorithm.SetBounds(1, new TBounds(calculationgrid.GridZBottom, calculationgrid.GridZTop - calculationgrid.GridZBottom));
            geneticAlgorithm.SetBounds(2, new TBounds(tangentLine.TangentLineZBottom, tangentLine.TangentLineZTop - tangentLine.TangentLineZBottom));
            geneticAlgorithm.GeneticCalculation = this;
        }

        public override SlidingCurve Calculate()
        {
            minimumSlidingCurve = null;
            // Runs the search, which calls ComputeExtremeResult for every evaluated genome.
            geneticAlgorithm.Calculation();
            return minimumSlidingCurve;
        }

        public double ComputeExtremeResult(double[] AGenome)
        {
            // The radius is the vertical distance from the centre down to the tangent level:
            // centre (10, 5) with gene 2 at -3 gives radius 8.
            var trialSlidingCurve = new SlidingCircle
                {
                    Center = new Point2D(AGenome[0], AGenome[1]),
                    Radius = AGenome[1] - AGenome[2]
                };
            double safetyFactor = GetSafetyFactor(trialSlidingCurve);

            // On an equal safety factor the earlier circle is kept.
            if (minimumSlidingCurve == null || safetyFactor < minimumSlidingCurve.SafetyFactor)
                minimumSlidingCurve = trialSlidingCurve;
            return safetyFactor;
        }
    }
}
