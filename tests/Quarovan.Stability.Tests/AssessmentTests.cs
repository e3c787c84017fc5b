/*
 * Runs the inwards stability assessment as the host does, through
 * StabilityInwardsCalculation.Execute on a StabilityDikeLocationInfo, and checks its result
 * against the kernel's own RunCalculation. Location builds each location from a fresh example dike
 * with a model uncertainty of 1.1. DirectFactor gives the reference factor for a model option, and
 * the method test divides that factor by 1.1. The other tests cover the Spencer high and low
 * planes, the assessment level on the phreatic line and a calculation that finds no slip surface.
 */
using System.Linq;
using Quarovan.AssessmentMechanism;
using Quarovan.Geometry;
using Quarovan.Geotechnics.WaternetCreator;
using Quarovan.Stability.Calculation2;
using Xunit;

namespace Quarovan.Stability.Tests
{
    /// <summary>
    /// The assessment plug-in as the host calls it, on the example dike without slip planes of its own.
    /// </summary>
    public class AssessmentTests
    {
        /// <summary>
        /// Builds a fresh model on every call, so tests never share one; the model uncertainty of
        /// 1.1 set here is the divisor the method test expects.
        /// </summary>
        private static StabilityDikeLocationInfo Location(StabilityMethod method)
        {
            var model = Dike.Create();
            model.SlipPlanes.Clear();
            var locationInfo = new StabilityDikeLocationInfo { StabilityModel = model, Location = new Location(), StabilityMethod = method, AllowedFailureProbability = 1.0 };
            locationInfo.Settings.ModelUncertaintyParameter = 1.1;
            return locationInfo;
        }

        private static StabilityAssessmentCalculationResult Execute(StabilityDikeLocationInfo locationInfo)
        {
            return (StabilityAssessmentCalculationResult)new StabilityInwardsCalculation().Execute(locationInfo);
        }

        /// <summary>
        /// The factor that RunCalculation itself gives for the method; for Spencer on the automatic high plane:
        /// 45 degrees down from the polder side of the crest (34, 6) to the upper Uplift-Van tangent line (-3.5),
        /// along it to the polder toe (46) and 45 degrees up to the surface.
        /// </summary>
        private static double DirectFactor(ModelOptions modelOption)
        {
            var model = Dike.Create();
            model.ModelOption = modelOption;
            model.SlipPlanes.Clear();
            var plane = new SlipPlane();
            // Checking the angles: from x 34 to 43.5 the plane drops 9.5 m, from 6 to -3.5, and
            // from 46 to 49.5 it rises 3.5 m, so both legs run at 45 degrees.
            Example.ExampleDike.AddPoints(plane, 34, 6, 43.5, -3.5, 46, -3.5, 49.5, 0);
            model.SlipPlanes.Add(plane);
            new StabilityCalculation().RunCalculation(model);
            return model.MinimumSafetyCurve.SafetyFactor;
        }

        /// <summary>
        /// Each row pairs an assessment method with the model option RunCalculation uses for it; a
        /// direct factor of 1.21 must come back as 1.21 / 1.1 = 1.1, to nine decimals.
        /// </summary>
        [Theory]
        [InlineData(StabilityMethod.Bishop, ModelOptions.Bishop)]
        [InlineData(StabilityMethod.UpliftVan, ModelOptions.PiezometricLine)]
        [InlineData(StabilityMethod.Spencer, ModelOptions.Spencer)]
        public void MethodGivesFactorOverModelUncertainty(StabilityMethod method, ModelOptions modelOption)
        {
            var locationInfo = Location(method);

            var result = Execute(locationInfo);

            Assert.True(result.Calculated);
            Assert.Equal(DirectFactor(modelOption) / 1.1, result.FactorOfSafety, 9);
            // Approval compares the factor with 1.0: a factor of exactly 1.0 passes and 0.99 does
            // not.
            Assert.Equal(result.FactorOfSafety >= 1.0, result.Approved);
            Assert.Equal(result.FactorOfSafety, locationInfo.SafetyFactor);
            Assert.Equal(result.Approved, locationInfo.StabilityAcceptable);
            // The result must hold the model's own minimum curve object, not a copy.
            Assert.Same(locationInfo.StabilityModel.MinimumSafetyCurve, result.Curve);
        }

        [Fact]
        public void SpencerLowFollowsLowerTangentLineAndSpencerUpliftVanTakesTheLowest()
        {
            var high = Execute(Location(StabilityMethod.Spencer));
            var lowLocation = Location(StabilityMethod.Spencer);
            lowLocation.StabilityModel.SlipPlanePosition = SlipPlanePosition.Low;
            var low = Execute(lowLocation);

            // The high plane runs along -3.5 and the low one along -5.5, so the two positions give
            // different planes and different factors.
            Assert.Equal(-3.5, ((SlidingPlane)high.Curve).SpencerSlipPlane[2].Y, 9);
            Assert.Equal(-5.5, ((SlidingPlane)low.Curve).SpencerSlipPlane[1].Y, 9);
            Assert.Equal(-5.5, ((SlidingPlane)low.Curve).SpencerSlipPlane[2].Y, 9);
            Assert.NotEqual(high.FactorOfSafety, low.FactorOfSafety);

            var both = Location(StabilityMethod.SpencerUpliftVan);
            var result = Execute(both);

            // With both positions the assessment reports the lower factor and leaves the model on
            // Spencer, with the position that gave that factor.
            Assert.Equal(System.Math.Min(high.FactorOfSafety, low.FactorOfSafety), result.FactorOfSafety, 9);
            Assert.Equal(ModelOptions.Spencer, both.StabilityModel.ModelOption);
            Assert.Equal(high.FactorOfSafety < low.FactorOfSafety ? SlipPlanePosition.High : SlipPlanePosition.Low, both.StabilityModel.SlipPlanePosition);
        }

        [Fact]
        public void AssessmentLevelRaisesRiverSideOfPhreaticLine()
        {
            // Each call assesses a fresh Bishop location at the given level; NaN stands for no
            // assessment level.
            System.Func<double, StabilityDikeLocationInfo> assess = level =>
            {
                var locationInfo = Location(StabilityMethod.Bishop);
                locationInfo.DikeLocation.AssessmentLevel = level;
                Execute(locationInfo);
                return locationInfo;
            };

            var high = assess(5.5);
            var low = assess(2);
            var none = assess(double.NaN);

            Assert.True(high.SlidingCurve.SafetyFactor < low.SlidingCurve.SafetyFactor);
            // At 5.5 the first two phreatic points are raised to the level; with NaN they keep the
            // example's 4.0, and the third point at 1 is the same in both.
            Assert.Equal(new[] { 5.5, 5.5, 1 }, high.StabilityModel.GeotechnicsData.CurrentWaternet.PhreaticLine.Points.Take(3).Select(p => p.Z));
            Assert.Equal(new[] { 4.0, 4, 1 }, none.StabilityModel.GeotechnicsData.CurrentWaternet.PhreaticLine.Points.Take(3).Select(p => p.Z));
        }

        [Fact]
        public void FailedCalculationIsReportedAsNotCalculated()
        {
            var locationInfo = Location(StabilityMethod.UpliftVan);
            // Moves the left grid of the Uplift-Van search to these bounds, where the test expects
            // no slip surface to be found.
            Example.ExampleDike.SetGrid(locationInfo.StabilityModel.SlipPlaneUpliftVan.SlipPlaneLeftGrid, 60, 70, 2, 8, 16, 2);

            var result = Execute(locationInfo);

            Assert.False(result.Calculated);
            Assert.False(result.Approved);
            // A failure gives NaN as the factor, not zero, and is never approved.
            Assert.True(double.IsNaN(result.FactorOfSafety));
            Assert.Contains(result.Messages, m => m.Message == "The stability calculation gave no slip surface");
        }
    }
}
