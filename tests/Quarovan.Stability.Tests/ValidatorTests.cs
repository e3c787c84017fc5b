/*
 * Checks that Dike.Factor returns double.MaxValue for a circle or Spencer plane that breaks a
 * slip-plane constraint or crosses a forbidden line, and a smaller value otherwise. Each case sets
 * at most one constraint on a fresh model before computing the same circle.
 */
using System;
using Quarovan.Geometry;
using Quarovan.Mathematics;
using Xunit;

namespace Quarovan.Stability.Tests
{
    /// <summary>
    /// A slip surface that breaks a constraint gets the largest factor of safety; the circle (40, 12, r 13) enters the
    /// dike at x = 28.9, reaches z = -1 and leaves at x = 45.5, at most 5.5 m below the surface.
    /// </summary>
    public class ValidatorTests
    {
        [Theory]
        [InlineData("none", false)]
        [InlineData("min depth", true)]
        [InlineData("min length", true)]
        [InlineData("entry min", true)]
        [InlineData("entry max", true)]
        [InlineData("forbidden line crossed", true)]
        [InlineData("forbidden line beside", false)]
        public void CircleBreakingConstraintIsRefused(string constraint, bool refused)
        {
            var model = Dike.Create();
            var line = new GeometryPointString();
            switch (constraint)
            {
                // Each limit lies just past the circle: depth 9 exceeds its 5.5 m, length 30
                // exceeds its 16.6 m span from 28.9 to 45.5, and entry min 29 lies right of, entry
                // max 28 left of, its entry at 28.9.
                case "min depth": model.SlipPlaneConstraints.SlipPlaneMinDepth = 9; break;
                case "min length": model.SlipPlaneConstraints.SlipPlaneMinLength = 30; break;
                case "entry min": model.SlipPlaneConstraints.XEntryMin = 29; break;
                case "entry max": model.SlipPlaneConstraints.XEntryMax = 28; break;
                // The vertical line at x = 40 from -3 to 2 crosses the circle's bottom at -1; the
                // line at x = 55 lies beyond the exit at 45.5.
                case "forbidden line crossed": Example.ExampleDike.AddPoints(line, 40, -3, 40, 2); break;
                case "forbidden line beside": Example.ExampleDike.AddPoints(line, 55, -3, 55, 2); break;
            }
            // Only a line that has points is added, so the other cases get no forbidden line.
            if (line.Points.Count > 0)
            {
                model.ForbiddenLinesList.Add(line);
            }

            double factor = Dike.Factor(model, Dike.Circle(40, 12, 13));

            Assert.Equal(refused, factor == double.MaxValue);
        }

        [Fact]
        public void SpencerPlaneGoingBackIsRefused()
        {
            var model = Dike.Create();
            model.ModelOption = ModelOptions.Spencer;
            var plane = new SlidingPlane();
            // x falls from 40 back to 38 between the second and third points.
            plane.SpencerSlipPlane.AddRange(new[] { new Point2D(31, 6), new Point2D(40, -1), new Point2D(38, -2), new Point2D(55, 0) });

            Assert.Equal(double.MaxValue, Dike.Factor(model, plane));
        }
    }
}
