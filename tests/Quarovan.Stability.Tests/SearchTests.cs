/*
 * Runs StabilityCalculation.RunCalculation on the example dike for each model option and search
 * algorithm. It checks the minimum found against other ways of reaching it: every circle of the
 * Bishop grid, the grid minimum, a fixed starting curve or the dike's own bounding planes. Search
 * sets the option, the algorithm and grid moving on a fresh model, requires Success and returns
 * the minimum curve. PlaneFactor gives the Spencer factor of one plane through Dike.Factor.
 * Margins of 0.01 let the heuristic searches end slightly above the grid minimum.
 */
using System;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2;
using Quarovan.Standard.Calculate;
using Quarovan.Standard.Logging;
using Xunit;

namespace Quarovan.Stability.Tests
{
    /// <summary>
    /// The searches of StabilityCalculation.RunCalculation for each method on the example dike.
    /// </summary>
    public class SearchTests
    {
        /// <summary>
        /// Success is asserted here, so a search that returns Error ends the test before its own
        /// checks.
        /// </summary>
        private static SlidingCurve Search(ModelOptions modelOption, SearchAlgorithm searchAlgorithm, bool moveGrid = false)
        {
            var model = Dike.Create();
            model.ModelOption = modelOption;
            model.SearchAlgorithm = searchAlgorithm;
            model.MoveGrid = moveGrid;
            Assert.Equal(CalculationResult.Success, new StabilityCalculation().RunCalculation(model));
            return model.MinimumSafetyCurve;
        }

        [Theory]
        [InlineData(ModelOptions.Bishop)]
        [InlineData(ModelOptions.BishopBeaufort)]
        public void BishopGridMinimumIsNoHigherThanAnyCircleOfTheGrid(ModelOptions modelOption)
        {
            var minimum = (SlidingCircle)Search(modelOption, SearchAlgorithm.ControlRoom);

            // Walks the whole grid: centres at x 34 to 46 and z 8 to 16 in steps of 2, tangents 0
            // to -4 per metre, 7 * 5 * 5 = 175 circles; the radius is z minus the tangent, so
            // centre z 12 with tangent -3 gives 15.
            for (double x = 34; x <= 46; x += 2)
            {
                for (double z = 8; z <= 16; z += 2)
                {
                    for (double tangent = 0; tangent >= -4; tangent--)
                    {
                        Assert.True(minimum.SafetyFactor <= Dike.Factor(Dike.Create(), Dike.Circle(x, z, z - tangent)));
                    }
                }
            }
            // Letting the grid move may only lower the minimum.
            Assert.True(Search(modelOption, SearchAlgorithm.ControlRoom, true).SafetyFactor <= minimum.SafetyFactor);
        }

        [Theory]
        [InlineData(SearchAlgorithm.GeneticAlgorithm)]
        [InlineData(SearchAlgorithm.LocalMinimization)]
        public void BishopSearchComesToTheGridMinimum(SearchAlgorithm searchAlgorithm)
        {
            double grid = Search(ModelOptions.Bishop, SearchAlgorithm.ControlRoom).SafetyFactor;

            var found = (SlidingCircle)Search(ModelOptions.Bishop, searchAlgorithm);

            // The found circle must stay inside the grid, with its lowest point (centre z minus
            // radius) between the tangents 0 and -4.
            Assert.InRange(found.SafetyFactor, 0.5, grid + 0.01);
            Assert.InRange(found.Center.X, 34, 46);
            Assert.InRange(found.Center.Y - found.Radius, -4, 0);
        }

        [Theory]
        [InlineData(ModelOptions.Bishop)]
        [InlineData(ModelOptions.PiezometricLine)]
        public void ControlAndLocalMinimizationIsNoHigherThanTheGridSearch(ModelOptions modelOption)
        {
            double grid = Search(modelOption, SearchAlgorithm.ControlRoom).SafetyFactor;

            // Local minimization after the grid may only go lower.
            Assert.InRange(Search(modelOption, SearchAlgorithm.ControlAndLocalMinimization).SafetyFactor, 0.5, grid);
        }

        [Fact]
        public void UpliftVanGeneticSearchComesToTheGridMinimum()
        {
            double grid = Search(ModelOptions.PiezometricLine, SearchAlgorithm.ControlRoom).SafetyFactor;

            var found = (SlidingDualCircle)Search(ModelOptions.PiezometricLine, SearchAlgorithm.GeneticAlgorithm);

            Assert.InRange(found.SafetyFactor, 0.3, grid + 0.01);
            Assert.InRange(found.ActiveCircle.X, 38, 46);
            Assert.InRange(found.PassiveCircle.X, 46, 54);
        }

        [Fact]
        public void UpliftVanLevenbergMarquardtGoesDownFromTheMiddleOfTheGrids()
        {
            var model = Dike.Create();
            model.ModelOption = ModelOptions.PiezometricLine;
            // Starts from the middle of both grids with tangent line -4.5; the search must end at
            // least 0.01 below this factor, with its tangent line within a metre of -4.5.
            double start = Dike.Factor(model, new SlidingDualCircle { ActiveCircle = new Point2D(42, 12), PassiveCircle = new Point2D(50, 2.5), TangentLine = -4.5, LeftCircleIsActive = true });

            var found = (SlidingDualCircle)Search(ModelOptions.PiezometricLine, SearchAlgorithm.LocalMinimization);

            Assert.InRange(found.SafetyFactor, 0.3, start - 0.01);
            Assert.InRange(found.TangentLine, -5.5, -3.5);
        }

        [Fact]
        public void UpliftVanGridMovesItsTangentLinesWithinTheNumberOfMoves()
        {
            // With tangent lines from -3.5 down to -4.5 the grid minimum lies on the lowest one.
            Func<bool, int, SlidingDualCircle> search = (moveGrid, moves) =>
            {
                var model = Dike.Create();
                model.ModelOption = ModelOptions.PiezometricLine;
                model.MoveGrid = moveGrid;
                model.NumberOfGridMoves = moves;
                Example.ExampleDike.SetTangentLine(model.SlipPlaneUpliftVan.SlipPlaneTangentLine, -3.5, -4.5, 3);
                new StabilityCalculation().RunCalculation(model);
                return (SlidingDualCircle)model.MinimumSafetyCurve;
            };

            SlidingDualCircle grid = search(false, 50);
            Assert.Equal(-4.5, grid.TangentLine, 6);
            // With moving on but zero moves, the result equals that of the fixed grid.
            Assert.Equal(grid.SafetyFactor, search(true, 0).SafetyFactor);
            SlidingDualCircle moved = search(true, 50);
            // With 50 moves the grid has gone below its lowest line at -4.5 and found a lower
            // factor.
            Assert.True(moved.TangentLine < -4.6, $"tangent line {moved.TangentLine}");
            Assert.True(moved.SafetyFactor < grid.SafetyFactor);
        }

        [Fact]
        public void UpliftVanGridWithAutomaticTangentLinesUsesLayerBoundaries()
        {
            var model = Dike.Create();
            model.ModelOption = ModelOptions.PiezometricLine;
            model.SlipPlaneUpliftVan.SlipPlaneTangentLine.AutomaticAtBoundaries = true;

            new StabilityCalculation().RunCalculation(model);

            var found = (SlidingDualCircle)model.MinimumSafetyCurve;
            // The clay's bottom lies at -4, and the minimum sits on that boundary.
            Assert.Equal(-4, found.TangentLine);
            Assert.InRange(found.SafetyFactor, 0.5, 10);
        }

        [Theory]
        [InlineData(SearchAlgorithm.GeneticAlgorithm)]
        [InlineData(SearchAlgorithm.LocalMinimization)]
        [InlineData(SearchAlgorithm.ControlAndLocalMinimization)]
        public void SpencerSearchIsNoHigherThanEitherBoundingPlane(SearchAlgorithm searchAlgorithm)
        {
            // Takes the lowest Spencer factor over the example dike's own slip planes, using their
            // X and Z as the plane's points.
            double bounding = Dike.Create().SlipPlanes.Min(p => PlaneFactor(p.Points));

            var found = (SlidingPlane)Search(ModelOptions.Spencer, searchAlgorithm);

            Assert.InRange(found.SafetyFactor, 0.5, bounding);
            // Recalculating the found plane from its points alone must give its factor to 6
            // decimals; here Point2D's Y holds the height.
            Assert.Equal(found.SafetyFactor, PlaneFactor(found.SpencerSlipPlane.Select(p => new GeometryPoint(p.X, 0, p.Y))), 6);
        }

        [Fact]
        public void SpencerPlanePointForcedIntoPlaceKeepsItsPlaceWhenItsGenesAreReadAgain()
        {
            // The third point (from 40 on the outer plane to 50 on the inner one) can lie left of the second.
            var model = Dike.Create();
            model.SlipPlanes.Clear();
            var outer = new SlipPlane();
            Example.ExampleDike.AddPoints(outer, 31, 6, 36, -1, 40, -2, 56, 0);
            var inner = new SlipPlane();
            Example.ExampleDike.AddPoints(inner, 34, 6, 44, 0, 50, -1, 52, 0);
            model.SlipPlanes.Add(outer);
            model.SlipPlanes.Add(inner);
            // Initialize is called with the same model before any genome is read into slip points.
            var calculation = new GeneticAlgorithmFreePlaneCalculation(model);
            calculation.Initialize(model);

            foreach (double[] genome in new[] { new[] { 0, 0.625, 0.05, 0 }, new[] { 0, 0.375, 0.95, 0 } })
            {
                // Reading the same genome twice must give the same points, rounded to 6 decimals.
                var forced = calculation.CreateSlipPoints(genome).SpencerSlipPlane;
                var again = calculation.CreateSlipPoints(genome).SpencerSlipPlane;
                Assert.Equal(forced.Select(p => Math.Round(p.X, 6)), again.Select(p => Math.Round(p.X, 6)));
                Assert.Equal(forced.Select(p => Math.Round(p.Y, 6)), again.Select(p => Math.Round(p.Y, 6)));
            }
        }

        [Fact]
        public void SpencerWithoutAnyValidPlaneReportsError()
        {
            var model = Dike.Create();
            model.ModelOption = ModelOptions.Spencer;
            model.SearchAlgorithm = SearchAlgorithm.GeneticAlgorithm;
            var line = new GeometryPointString();
            // Adds a vertical forbidden line at x = 46 from -5 up to 1, after which the test
            // expects no valid plane.
            Example.ExampleDike.AddPoints(line, 46, -5, 46, 1);
            model.ForbiddenLinesList.Add(line);
            // LogManager keeps one static list for the run, so it is cleared first; the assembly's
            // CollectionBehavior setting runs the tests one at a time.
            LogManager.Messages.Clear();

            Assert.Equal(CalculationResult.Error, new StabilityCalculation().RunCalculation(model));
            // On Error no minimum curve is left on the model.
            Assert.Null(model.MinimumSafetyCurve);
            Assert.Contains(LogManager.Messages, m => m.Message == "No valid slip surface found");
        }

        /// <summary>
        /// The Spencer factor of a single plane, the largest value when it is not valid.
        /// </summary>
        private static double PlaneFactor(System.Collections.Generic.IEnumerable<GeometryPoint> points)
        {
            var model = Dike.Create();
            model.ModelOption = ModelOptions.Spencer;
            var plane = new SlidingPlane();
            // Each point's X and Z become the Point2D's X and Y, and the fresh Spencer model holds
            // this plane alone.
            plane.SpencerSlipPlane.AddRange(points.Select(p => new Point2D(p.X, p.Z)));
            return Dike.Factor(model, plane);
        }
    }
}
