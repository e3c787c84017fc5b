/*
 * Computes factors of safety for single slip surfaces on the example dike and checks them against
 * a hand calculation, against each other, against mirror symmetry and against changes in strength,
 * water or layering. Each test builds a fresh model with Dike.Create, then changes soils, water or
 * geometry. It sets ModelOption for Spencer or uplift-Van surfaces and passes the surface to
 * Dike.Factor; circles come from Dike.Circle. Several tests read slices and driving moments from
 * the surface object itself, so those assertions only make sense after Dike.Factor has run on it.
 */
using System;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2;
using Quarovan.Stability.Example;
using Quarovan.Standard.Calculate;
using Xunit;

namespace Quarovan.Stability.Tests
{
    /// <summary>
    /// The factor of safety of a given slip surface, through preprocessing, slices, filling and the three methods.
    /// </summary>
    public class SlipSurfaceTests
    {
        [Fact]
        public void BishopWithoutFrictionAndWaterMatchesHandCalculation()
        {
            var model = Dike.Create();
            // Every layer gets unit weight 18 above and below the phreatic level, cohesion 10 and
            // no friction, so shear strength is the cohesion alone and the factor reduces to
            // resisting over driving moment.
            foreach (var layer in model.SoilProfile.Surfaces)
            {
                layer.Soil.AbovePhreaticLevel = layer.Soil.BelowPhreaticLevel = 18;
                layer.Soil.Cohesion = 10;
                layer.Soil.FrictionAngle = 0;
            }
            // Clearing the waternet lines and dropping the phreatic line to -30, well below the
            // circle's lowest point at z = -1, leaves no pore pressure in the sliding mass.
            var waternet = model.GeotechnicsData.CurrentWaternet;
            waternet.WaternetLineList.Clear();
            waternet.PhreaticLine.Points.ForEach(p => p.Z = -30);

            double factor = Dike.Factor(model, Dike.Circle(40, 12, 13));

            // Driving: the soil above the circle and the default crest load of 13.3 kPa on 30..34;
            // resisting: c * R * arc length.
            const double xc = 40, zc = 12, r = 13, dx = 0.0005;
            GeometryPointString surface = model.SurfaceLine2.Geometry;
            // Load moment: 13.3 kPa over the 4 m from 30 to 34 acts at x = 32, which is 8 m left
            // of the centre, giving 13.3 * 4 * 8 = 425.6 per metre run.
            double driving = 13.3 * 4 * (xc - 32);
            double xLeft = double.NaN, xRight = double.NaN;
            // Midpoint rule over the circle's full width, 27 to 53, in 0.5 mm strips; each strip's
            // soil height is the surface minus the lower arc z = zc - sqrt(r² - (x - xc)²), which
            // is -1 at x = 40.
            for (double x = xc - r + dx / 2; x < xc + r; x += dx)
            {
                double height = surface.GetZAtX(x) - (zc - Math.Sqrt(r * r - (x - xc) * (x - xc)));
                if (height > 0)
                {
                    // Strip weight 18 * height * dx times lever arm xc - x; strips right of the
                    // centre get a negative arm and so reduce the driving moment. xLeft and xRight
                    // keep the first and last strips that have soil above the arc.
                    driving += 18 * height * (xc - x) * dx;
                    xLeft = double.IsNaN(xLeft) ? x : xLeft;
                    xRight = x;
                }
            }
            // asin((x - xc) / r) is the angle of each end from the vertical through the centre, so
            // r times the difference of the two angles is the arc length between the outermost
            // soil-carrying strips.
            double arc = r * (Math.Asin((xRight - xc) / r) - Math.Asin((xLeft - xc) / r));
            // Resisting moment c * arc * r divided by the driving moment, compared to two decimal
            // places.
            Assert.Equal(10 * arc * r / driving, factor, 2);
        }

        [Fact]
        public void SpencerOnPolylineAlongCircleComesCloseToBishop()
        {
            var circle = Dike.Circle(40, 12, 13);
            double bishop = Dike.Factor(Dike.Create(), circle);

            var plane = new SlidingPlane();
            // The polyline has the circle's two end points plus 39 interior points at steps of
            // 1/40 of the horizontal span, so 40 straight segments follow the arc; interior z
            // comes from MStabDatafunctions.ZAtXOnCircle for the same centre and radius.
            plane.SpencerSlipPlane.Add(new Point2D(circle.LeftPoint.X, circle.LeftPoint.Z));
            for (int i = 1; i < 40; i++)
            {
                double x = circle.LeftPoint.X + i * (circle.RightPoint.X - circle.LeftPoint.X) / 40;
                plane.SpencerSlipPlane.Add(new Point2D(x, MStabDatafunctions.ZAtXOnCircle(x, 40, 12, 13)));
            }
            plane.SpencerSlipPlane.Add(new Point2D(circle.RightPoint.X, circle.RightPoint.Z));
            var model = Dike.Create();
            model.ModelOption = ModelOptions.Spencer;
            double spencer = Dike.Factor(model, plane);

            // Spencer on the polyline must stay within 5% of Bishop on the circle, and every slice
            // must carry positive shear stress.
            Assert.InRange(spencer / bishop, 0.95, 1.05);
            Assert.All(plane.Slices, slice => Assert.True(slice.ShearStress > 0));
        }

        [Fact]
        public void SpencerPlaneThatConvergesOnTheLastPassKeepsItsFactor()
        {
            // This deep plane through the sand converges on the tenth and last pass, the same plane 0.2 m deeper sooner.
            Func<double, double> factor = depth =>
            {
                var model = Dike.Create();
                model.ModelOption = ModelOptions.Spencer;
                var plane = new SlidingPlane();
                plane.SpencerSlipPlane.Add(new Point2D(28.88, model.SurfaceLine2.Geometry.GetZAtX(28.88)));
                plane.SpencerSlipPlane.Add(new Point2D(34.99, -6.01 - depth));
                plane.SpencerSlipPlane.Add(new Point2D(46.60, -5.23 - depth));
                plane.SpencerSlipPlane.Add(new Point2D(48.39, 0));
                return Dike.Factor(model, plane);
            };

            // Assert.InRange takes actual, low, high: the factor at depth 0 must be at least 1 and
            // no more than the factor of the plane 0.2 m deeper.
            Assert.InRange(factor(0), 1, factor(0.2));
        }

        [Fact]
        public void UpliftVanGivesFiniteFactorThatGrowsWithCohesion()
        {
            Func<double, double> factor = cohesion =>
            {
                // Each call builds a new model with its own Clay cohesion and the same dual
                // circle: active centre (38, 8), passive centre (50, 2), tangent line at -3.
                var model = Dike.Create();
                model.ModelOption = ModelOptions.PiezometricLine;
                Dike.Soil(model, "Clay").Cohesion = cohesion;
                var curve = new SlidingDualCircle { ActiveCircle = new Point2D(38, 8), PassiveCircle = new Point2D(50, 2), TangentLine = -3, LeftCircleIsActive = true };
                return Dike.Factor(model, curve);
            };

            double weak = factor(4);
            double strong = factor(10);
            // With cohesion 4 the factor must be finite within 0.3 to 5; raising cohesion to 10
            // must raise it by more than 0.05.
            Assert.InRange(weak, 0.3, 5);
            Assert.True(strong > weak + 0.05, $"{strong} should exceed {weak}");
        }

        [Fact]
        public void UpliftVanOnTheMirroredDikeGivesTheSameFactorAndMoments()
        {
            // The passive centre lies above the exit point of the active circle, which the geometry validator asks.
            var model = Dike.Create();
            model.ModelOption = ModelOptions.PiezometricLine;
            var curve = new SlidingDualCircle { ActiveCircle = new Point2D(38, 8), PassiveCircle = new Point2D(50, 6), TangentLine = -3, LeftCircleIsActive = true };
            double factor = Dike.Factor(model, curve);

            var mirrored = Dike.Create();
            mirrored.ModelOption = ModelOptions.PiezometricLine;
            // x becomes 100 - x, a mirror about x = 50, so the active centre moves from 38 to 62
            // while the passive centre at 50 stays put; LeftCircleIsActive is not set on the
            // mirrored curve and keeps the property's default.
            Dike.MovePoints(mirrored, p => p.X = 100 - p.X, true);
            var mirroredCurve = new SlidingDualCircle { ActiveCircle = new Point2D(62, 8), PassiveCircle = new Point2D(50, 6), TangentLine = -3 };

            // The factor must match to six decimals; both driving moments must flip sign under the
            // mirror, compared to three decimals.
            Assert.Equal(factor, Dike.Factor(mirrored, mirroredCurve), 6);
            Assert.Equal(-curve.DrivingMomentActive, mirroredCurve.DrivingMomentActive, 3);
            Assert.Equal(-curve.DrivingMomentPassive, mirroredCurve.DrivingMomentPassive, 3);
        }

        [Fact]
        public void UpliftVanPassiveMomentKeepsWhenTheCoverLayerIsSplitAtALevel()
        {
            // With the polder phreatic level at the surface the tangent line lies in the top area of the columns at the
            // passive centre, unless the clay is split at -2.
            Func<bool, SlidingDualCircle> calculate = split =>
            {
                var model = Dike.Create();
                model.ModelOption = ModelOptions.PiezometricLine;
                // Phreatic points from the toe at x = 46 rightwards are set to 0, the polder
                // surface level.
                model.GeotechnicsData.CurrentWaternet.PhreaticLine.Points.Where(p => p.X >= 46).ToList().ForEach(p => p.Z = 0);
                if (split)
                {
                    SoilLayer2D clay = Dike.Layer(model, "Clay");
                    // Clay loop points at -4 are raised to -2 and a new layer of the same soil
                    // fills -2 to -4 over x 0 to 100, so the tangent line at -3 falls inside the
                    // lower layer.
                    clay.GeometrySurface.OuterLoop.Points.Where(p => p.Z == -4).ToList().ForEach(p => p.Z = -2);
                    var lower = new SoilLayer2D { Soil = clay.Soil };
                    ExampleDike.AddPoints(lower.GeometrySurface.OuterLoop, 0, -2, 100, -2, 100, -4, 0, -4);
                    model.SoilProfile.Surfaces.Add(lower);
                }
                var curve = new SlidingDualCircle { ActiveCircle = new Point2D(38, 8), PassiveCircle = new Point2D(50, 2), TangentLine = -3, LeftCircleIsActive = true };
                Dike.Factor(model, curve);
                return curve;
            };

            // The passive driving moment must agree within 2% with and without the split.
            Assert.InRange(calculate(false).DrivingMomentPassive / calculate(true).DrivingMomentPassive, 0.98, 1.02);
        }

        [Fact]
        public void UpliftVanSlicesBreakAtTheDikeToeAtAnyLevel()
        {
            // The toe (46, 0) lies between the circles, above the tangent line and outside both circles.
            foreach (double lift in new[] { 0.0, 10.0 })
            {
                var model = Dike.Create();
                model.ModelOption = ModelOptions.PiezometricLine;
                // Every model point is raised by lift, and the centres and tangent line are raised
                // with it, so the toe sits at (46, lift) in both runs.
                Dike.MovePoints(model, p => p.Z += lift);
                var curve = new SlidingDualCircle { ActiveCircle = new Point2D(38, 8 + lift), PassiveCircle = new Point2D(50.5, 1 + lift), TangentLine = -3 + lift, LeftCircleIsActive = true };
                Dike.Factor(model, curve);

                // At least one slice must start at x = 46, within 1e-6.
                Assert.Contains(curve.Slices, slice => Math.Abs(slice.TopLeft.X - 46) < 1e-6);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UpliftVanWhoseTangentLineCrossesADitchIsNotValid(bool leftCircleIsActive)
        {
            var model = Dike.Create();
            model.ModelOption = ModelOptions.PiezometricLine;
            // A ditch 1.5 m deep from x = 54 to 58 goes into the surface line at index 5 and into
            // the clay loop at index 3 with the same x and z.
            var ditch = new[] { new GeometryPoint(54, 0, 0), new GeometryPoint(55, 0, -1.5), new GeometryPoint(57, 0, -1.5), new GeometryPoint(58, 0, 0) };
            model.SurfaceLine2.Geometry.Points.InsertRange(5, ditch);
            Dike.Layer(model, "Clay").GeometrySurface.OuterLoop.Points.InsertRange(3, ditch.Select(p => new GeometryPoint(p.X, 0, p.Z)));
            Point2D left = new Point2D(40, 8), right = new Point2D(62, 3);
            // A tangent line at -1 cuts the ditch slopes at x ≈ 54.67 and x ≈ 57.33, between the
            // centres at 40 and 62; the theory swaps which of the two circles is active.
            var curve = new SlidingDualCircle { ActiveCircle = leftCircleIsActive ? left : right, PassiveCircle = leftCircleIsActive ? right : left, TangentLine = -1, LeftCircleIsActive = leftCircleIsActive };
            model.OnlyMinimumSafetyCurve = true;
            model.MinimumSafetyCurve = curve;

            // The run still reports Success; the curve is refused only through its factor of
            // double.MaxValue.
            Assert.Equal(CalculationResult.Success, new StabilityCalculation().RunCalculation(model));
            Assert.Equal(double.MaxValue, curve.SafetyFactor);
        }
    }
}
