using System;
using Quarovan.Geometry;
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2;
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
            foreach (var layer in model.SoilProfile.Surfaces)
            {
                layer.Soil.AbovePhreaticLevel = layer.Soil.BelowPhreaticLevel = 18;
                layer.Soil.Cohesion = 10;
                layer.Soil.FrictionAngle = 0;
            }
            var waternet = model.GeotechnicsData.CurrentWaternet;
            waternet.WaternetLineList.Clear();
            waternet.PhreaticLine.Points.ForEach(p => p.Z = -30);

            double factor = Dike.Factor(model, Dike.Circle(40, 12, 13));

            // Driving: the soil above the circle and the default crest load of 13.3 kPa on 30..34;
            // resisting: c * R * arc length.
            const double xc = 40, zc = 12, r = 13, dx = 0.0005;
            GeometryPointString surface = model.SurfaceLine2.Geometry;
            double driving = 13.3 * 4 * (xc - 32);
            double xLeft = double.NaN, xRight = double.NaN;
            for (double x = xc - r + dx / 2; x < xc + r; x += dx)
            {
                double height = surface.GetZAtX(x) - (zc - Math.Sqrt(r * r - (x - xc) * (x - xc)));
                if (height > 0)
                {
                    driving += 18 * height * (xc - x) * dx;
                    xLeft = double.IsNaN(xLeft) ? x : xLeft;
                    xRight = x;
                }
            }
            double arc = r * (Math.Asin((xRight - xc) / r) - Math.Asin((xLeft - xc) / r));
            Assert.Equal(10 * arc * r / driving, factor, 2);
        }

        [Fact]
        public void SpencerOnPolylineAlongCircleComesCloseToBishop()
        {
            var circle = Dike.Circle(40, 12, 13);
            double bishop = Dike.Factor(Dike.Create(), circle);

            var plane = new SlidingPlane();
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

            Assert.InRange(spencer / bishop, 0.95, 1.05);
        }

        [Fact]
        public void UpliftVanGivesFiniteFactorThatGrowsWithCohesion()
        {
            Func<double, double> factor = cohesion =>
            {
                var model = Dike.Create();
                model.ModelOption = ModelOptions.PiezometricLine;
                Dike.Soil(model, "Clay").Cohesion = cohesion;
                var curve = new SlidingDualCircle { ActiveCircle = new Point2D(38, 8), PassiveCircle = new Point2D(50, 2), TangentLine = -3, LeftCircleIsActive = true };
                return Dike.Factor(model, curve);
            };

            double weak = factor(4);
            double strong = factor(10);
            Assert.InRange(weak, 0.3, 5);
            Assert.True(strong > weak + 0.05, $"{strong} should exceed {weak}");
        }
    }
}
