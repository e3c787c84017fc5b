/*
 * Searches for a free-form slip plane lying between an outer and an inner bounding plane whose
 * points share indices. Each gene is a ratio from 0 to 1 placing one point between matching outer
 * and inner points, with the end points placed along the surface line. Calculate scores a single
 * given plane directly or runs the configured sequence of genetic and Levenberg-Marquardt
 * searches, seeding a local search with the best genome of an earlier genetic run. Both searches
 * call ComputeExtremeResult, which builds the plane, puts its X values in ascending order, scores
 * it and keeps the lowest.
 */
using Quarovan.Geometry;
using Quarovan.Mathematics;
using System;
using System.Collections.Generic;
using Quarovan.Stability.Calculation2.Levenberg;

namespace Quarovan.Stability.Calculation2
{
    public class GeneticAlgorithmFreePlaneCalculation : SlidingCurvesProcessor, IExtremeCalculation
    {
        private List<SearchAlgorithm> calculationSequence = new List<SearchAlgorithm>();
        private bool genCalculated = false;
        private GeneticAlgorithm geneticAlgorithm = new GeneticAlgorithm();
        private GeometryPointString innerSlipPlane;
        private bool isLMCalculation;
        private bool isSinglePlanecalculation;
        private LevenbergMarquardtExtreme levenbergMarquardtExtreme = new LevenbergMarquardtExtreme();
        /// <summary>
        /// Genome behind the latest lowest score, used to seed a later local search.
        /// </summary>
        private double[] mingenome;
        private SlidingCurve minimumSlidingCurve;
        private GeometryPointString outerSlipPlane;
        private GeometryPointString surfaceLine;

        /// <summary>
        /// With two or more planes only the first two are used, and the one whose first point has
        /// the smaller X is the outer plane. With exactly one, both fields refer to it and
        /// Calculate scores it without searching.
        /// </summary>
        public GeneticAlgorithmFreePlaneCalculation(StabilityModel stabilityModel)
        {
            //set the correct slipplane to the correct variable
            if (stabilityModel.SlipPlanes.Count > 1)
            {
                isSinglePlanecalculation = false;
                if (stabilityModel.SlipPlanes[0].Points[0].X < stabilityModel.SlipPlanes[1].Points[0].X)
                {
                    //stabilityModel.SlipPlanes[0] is the outer sliplane
                    innerSlipPlane = stabilityModel.SlipPlanes[1];
                    outerSlipPlane = stabilityModel.SlipPlanes[0];
                }
                else
                {
                    //stabilityModel.SlipPlanes[1] is the outer sliplane
                    innerSlipPlane = stabilityModel.SlipPlanes[0];
                    outerSlipPlane = stabilityModel.SlipPlanes[1];
                }
            }
            else
            {
                if (stabilityModel.SlipPlanes.Count == 1)
                {
                    innerSlipPlane = stabilityModel.SlipPlanes[0];
                    outerSlipPlane = stabilityModel.SlipPlanes[0];
                    isSinglePlanecalculation = true;
                }
            }
        }

        public List<SearchAlgorithm> CalculationSequence
        {
            get { return calculationSequence; }
        }

        public bool IsLMCalculation
        {
            get { return isLMCalculation; }
            set { isLMCalculation = value; }
        }

        public GeometryPointString SurfaceLine
        {
            get { return surfaceLine; }
            set { surfaceLine = value; }
        }

        public override void Initialize(StabilityModel stabilityModel)
        {
            base.Initialize(stabilityModel);
            surfaceLine = stabilityModel.GeometryData.SurfaceLine;

            levenbergMarquardtExtreme.LevenbergMarquardtOptions = stabilityModel.LevenbergMarquardtOptions;
            // One parameter per inner-plane point; the outer plane is read at the same indices, so
            // it needs at least as many points.
            levenbergMarquardtExtreme.ParameterCount = innerSlipPlane.Points.Count;
            levenbergMarquardtExtreme.VariableCount = innerSlipPlane.Points.Count;
            levenbergMarquardtExtreme.IterationCount = 100;// default LM level
            levenbergMarquardtExtreme.Shift = 0.01;// default LM level
            levenbergMarquardtExtreme.DriftGrant = 0.01;// default LM level
            levenbergMarquardtExtreme.LambdaLower = 1.0;
            levenbergMarquardtExtreme.LambdaUpper = 4096.0;
            levenbergMarquardtExtreme.LambdaBoost = 4;

            // Every parameter, like every genetic gene below, starts at 0 with width 1, a ratio
            // between outer and inner point.
            for (int i = 0; i < levenbergMarquardtExtreme.ParameterCount; i++)
            {
                TBounds bounds;
                bounds.Min = 0.0;
                bounds.Inc = 1.0;
                levenbergMarquardtExtreme.SetBounds(i, bounds);
            }

            levenbergMarquardtExtreme.LevenbergMarquardtCalculation = this;

            geneticAlgorithm.GeneticAlgorithmOptions = stabilityModel.GeneticAlgorithmOptions;
            geneticAlgorithm.InitializePopulationMethod = InitializePopulationMethod.NewValues;
            geneticAlgorithm.CrossOverRandomFrequency = RandomFrequency.Integer;
            geneticAlgorithm.MutationRandomFrequency = RandomFrequency.Integer;
            geneticAlgorithm.GenomeCount = innerSlipPlane.Points.Count;
            for (int i = 0; i < geneticAlgorithm.GenomeCount; i++)
            {
                TBounds bounds;
                bounds.Min = 0.0;
                bounds.Inc = 1.0;
                geneticAlgorithm.SetBounds(i, bounds);
            }

            geneticAlgorithm.GeneticCalculation = this;
            minimumSlidingCurve = null;
        }

        public override SlidingCurve Calculate()
        {
            minimumSlidingCurve = null;

            if (isSinglePlanecalculation)
            {
                minimumSlidingCurve = SingleSpencer();
            }
            else
            {
                // Reset per call so a genome from an earlier Calculate never seeds a local search.
                genCalculated = false;
                for (int i = 0; i < calculationSequence.Count; i++)
                {
                    switch (calculationSequence[i])
                    {
                        case SearchAlgorithm.LocalMinimization:
                            isLMCalculation = true;

                            // if a Genetic algorithm has been calculated before use this as input
                            if (genCalculated)
                            {
                                // Without a genetic run earlier in this sequence, Parameters is
                                // left as it is.
                                for (int ii = 0; ii < levenbergMarquardtExtreme.ParameterCount; ii++)
                                {
                                    levenbergMarquardtExtreme.Parameters[ii] = mingenome[ii];
                                }
                            }

                            levenbergMarquardtExtreme.Calculation();

                            break;
                        case SearchAlgorithm.GeneticAlgorithm:
                            isLMCalculation = false;

                            geneticAlgorithm.Calculation();
                            genCalculated = true;
                            break;
                    }
                }
            }
            return minimumSlidingCurve;
        }

        #region IExtremeCalculation Members

        public double ComputeExtremeResult(double[] genome)
        {
            SlidingPlane spencerPlane = CreateSlipPoints(genome);

            double testSafetyFactor = GetSafetyFactor(spencerPlane);
            // While no plane has scored below double.MaxValue the minimum stays null, so every
            // call records its genome; a plane scoring exactly double.MaxValue is never kept.
            if (minimumSlidingCurve == null || testSafetyFactor < minimumSlidingCurve.SafetyFactor)
            {
                mingenome = genome;

                if (testSafetyFactor != double.MaxValue)
                {
                    minimumSlidingCurve = spencerPlane;
                }
            }
            return testSafetyFactor;
        }
        #endregion IExtremeCalculation Members

        /// <summary>
        /// Walks from minPoint along the surface line by the given fraction of the signed distance
        /// to maxPoint: distance 10 and ratio 0.3 give the point 3 along from minPoint.
        /// </summary>
        private GeometryPoint SurfacePointsDetermination(GeometryPoint minPoint, GeometryPoint maxPoint, double intervalRatio)
        {
            double distance = MStabDatafunctions.GetSignedDistanceOnBoundary(minPoint, maxPoint, surfaceLine);
            double intervalDistance = distance * intervalRatio;

            GeometryPoint surfacePoint = new GeometryPoint();
            MStabDatafunctions.GetPointOnBoundaryAtDistance(ref surfacePoint, minPoint, intervalDistance, surfaceLine);

            return surfacePoint;
        }

        /// <summary>
        /// Outer (0, -5), inner (10, -15) and ratio 0.4 give (4, -9).
        /// </summary>
        private GeometryPoint GetIntervalPoint(GeometryPoint outerPoint, GeometryPoint innerPoint, double intervalRatio)
        {
            double xValue = outerPoint.X + intervalRatio * (innerPoint.X - outerPoint.X);
            double zValue = outerPoint.Z + intervalRatio * (innerPoint.Z - outerPoint.Z);

            return new GeometryPoint(xValue, 0, zValue);
        }

        /// <summary>
        /// Moves interior points that break ascending X onto the straight X line between their
        /// nearest ordered neighbours, and writes the matching ratio back into genome so the search
        /// sees the corrected position. End points are never changed.
        /// </summary>
        private void ForceAscendingPositions(SlidingPlane spencerPlane, double[] genome)
        {
            List<Point2D> points = spencerPlane.SpencerSlipPlane;

            int prevAscIndex = 0; // previous index of an ascending point
            int nextAscIndex = points.Count-1; // next index of an ascending point
            double prevAscX = points[0].X; // X-coordinate of previous index of an ascending point
            double nextAscX = points[points.Count - 1].X; // X-coordinate of next index of an ascending point

            // First check - handle points like x1 ( x1 < x0)
            for (int i = 1; i < points.Count-1; i++)
            {
                //If x1 >= x0
                if (points[i].X + 0.001 >= points[points.Count - 1].X)
                {
                    // First pass: a point reaching the end point's X (within 0.001) is
                    // interpolated between the last ordered point and the end. With X 0, 12, 5,
                    // 10, index 1 gets 0 + 10 * 1 / 3, about 3.33; a corrected point does not
                    // become the reference.
                    double newPolationX = prevAscX + (nextAscX - prevAscX) * (i-prevAscIndex)/ (nextAscIndex - prevAscIndex);
                    genome[i] = AdaptPosition(newPolationX, innerSlipPlane.Points[i], outerSlipPlane.Points[i], points[i], i==0 || i==points.Count-1);
                }
                else
                {
                    prevAscIndex = i;
                    prevAscX = points[ i ].X;
                }
            }

            // Second check - handle points like x3 ( x1 < x3 < x0 )
            prevAscIndex = 0;
            // Second pass: a point left of the last ordered point is interpolated between it and
            // the next point at or right of it. With X 0, 6, 4, 10, index 2 gets 6 + 4 * 1 / 2 =
            // 8.
            nextAscIndex = 0;
            prevAscX = points[0].X;
            nextAscX = double.NaN;
            for (int i = 1; i < points.Count - 1; i++)
            {
                //If x3 < x1: only x3 visible
                if (points[i].X < prevAscX)
                {
                    // In the current state of the algorithm, we sometimes already have nextAscIndex = current index
                    // If not: search for new nextAscIndex
                    if (nextAscIndex <= i)
                    {
                        int j;
                        // Search for the next point that does not lie left beyond the last ascending point.
                        for (j = i + 1; j < points.Count; j++)
                            if (points[ j ].X >= prevAscX)
                            {
                                // This index is reused for later out-of-order points until the
                                // loop passes it.
                                nextAscIndex = j;
                                nextAscX = points[ j ].X;
                                break;
                            }
                    }

                    double newPolationX = prevAscX + (nextAscX - prevAscX) * (i - prevAscIndex) / (nextAscIndex - prevAscIndex);
                    genome[i] = AdaptPosition(newPolationX, innerSlipPlane.Points[i], outerSlipPlane.Points[i], points[i], i == 0 || i == points.Count - 1);
                }
                else
                {
                    prevAscIndex = i;
                    prevAscX = points[i].X;
                }
            }
        }

        /// <summary>
        /// Turns a target X into a ratio from outer (0) to inner (1), clamps it to [0, 1] and moves
        /// the point there: outer X 0, inner X 10 and target 12 give ratio 1 and X 10. Z follows
        /// the same ratio, or the surface line for an end point.
        /// </summary>
        private double AdaptPosition(double newX, GeometryPoint innerPoint, GeometryPoint outerPoint, Point2D point, bool isBoundaryPoint)
        {
            double rightEnd = innerPoint.X;
            double leftEnd = outerPoint.X;

            // The closer the parameter is to 1, the closer the built surface is to the innerslpiplane
            double parameter = (newX - leftEnd) / (rightEnd - leftEnd);
            parameter = Math.Min(Math.Max(0, parameter), 1);

            // Recompute all coordinates:

            point.X = leftEnd + parameter * (rightEnd - leftEnd);

            // For the first and last point, check where it goes through the surface line
            if (isBoundaryPoint)
            {
                point.Y = surfaceLine.GetZAtX(point.X);
            }
            else
            {
                double rightEndZ = innerPoint.Z;
                double leftEndZ = outerPoint.Z;
                point.Y = leftEndZ + parameter * (rightEndZ - leftEndZ);
            }

            return parameter;
        }

        /// <summary>
        /// A ratio of 0 puts the end points at the inner plane's ends and interior points at the
        /// outer plane; the last ratio is inverted because its walk starts at the outer end. The
        /// ascending repair may change genome.
        /// </summary>
        public SlidingPlane CreateSlipPoints(double[] genome)
        {
            int count = innerSlipPlane.Points.Count;
            SlidingPlane spencerPlane = new SlidingPlane();

            GeometryPoint surfPoint = SurfacePointsDetermination(innerSlipPlane.Points[0], outerSlipPlane.Points[0], genome[0]);

            if (surfPoint != null)
            {
                spencerPlane.SpencerSlipPlane.Add(surfPoint.GetPointXz());
            }

            for (int index = 1; index < count - 1; index++)
            {
                GeometryPoint iPoint = GetIntervalPoint(outerSlipPlane.Points[index], innerSlipPlane.Points[index], genome[index]);
                if (iPoint != null)
                {
                    spencerPlane.SpencerSlipPlane.Add(iPoint.GetPointXz());
                }
            }

            surfPoint = SurfacePointsDetermination(outerSlipPlane.Points[count - 1], innerSlipPlane.Points[count - 1], (1 - genome[count - 1]));
            if (surfPoint != null)
            {
                spencerPlane.SpencerSlipPlane.Add(surfPoint.GetPointXz());
            }

            ForceAscendingPositions(spencerPlane, genome);

            return spencerPlane;
        }

        /// <summary>
        /// The inner plane's points are copied unchanged and scored; the plane is returned whatever
        /// its factor.
        /// </summary>
        private SlidingPlane SingleSpencer()
        {
            SlidingPlane spencerPlane = new SlidingPlane();

            for (int index = 0; index < innerSlipPlane.Points.Count; index++)
            {
                spencerPlane.SpencerSlipPlane.Add(new Point2D(innerSlipPlane.Points[index].X, innerSlipPlane.Points[index].Z));
            }

            GetSafetyFactor(spencerPlane);

            return spencerPlane;
        }
    }
}
