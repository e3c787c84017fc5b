/*
 * A command-line front end for the example dike with two paths. The direct path sets the model
 * option and either a search algorithm or one fixed circle, adds an optional forbidden line, and
 * runs StabilityCalculation. The assess path hands the dike to StabilityInwardsCalculation through
 * a StabilityDikeLocationInfo. Both paths print the slip surface through Print and then list the
 * log messages. The exit code is 2 when there are too few arguments and 0 after a run; unknown
 * model or search names throw an ArgumentException whose message is the usage text.
 */
using System;
using System.Globalization;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.WaternetCreator;
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2;
using Quarovan.Standard.Logging;

namespace Quarovan.Stability.Example
{
    /// <summary>
    /// Runs a stability calculation on the example dike and prints the factor of safety and the slip surface.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: example bishop|bishopbeaufort|upliftvan|spencer grid|grid-moves|genetic|lm|genetic+lm [forbid x1 z1 x2 z2]\n" +
            "       example bishop circle x z radius\n" +
            "       example assess bishop|upliftvan|spencer|spencerupliftvan [river level]";

        public static int Main(string[] args)
        {
            // Two arguments are needed on every path: for assess, the second one is the method
            // name.
            if (args.Length < 2)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            if (args[0] == "assess")
            {
                return Assess(args);
            }
            StabilityModel model = ExampleDike.Create();
            // The model name is parsed before the circle branch, so the circle form also rejects
            // unknown model names. Note that "upliftvan" maps to ModelOptions.PiezometricLine.
            model.ModelOption = ParseModel(args[0]);
            if (args[1] == "circle")
            {
                // In circle mode the given circle is set as the minimum curve and the search
                // algorithm keeps the model's default. For example, "bishop circle 40 12 14" sets
                // centre (40, 12) and radius 14.
                model.OnlyMinimumSafetyCurve = true;
                model.MinimumSafetyCurve = new SlidingCircle { Center = new Point2D(Number(args[2]), Number(args[3])), Radius = Number(args[4]) };
            }
            else
            {
                model.SearchAlgorithm = ParseSearch(args[1]);
                // "grid" and "grid-moves" pick the same algorithm and differ only in MoveGrid.
                model.MoveGrid = args[1] == "grid-moves";
            }
            // A forbidden line is added only with exactly seven arguments. For example, "bishop
            // grid forbid 30 0 40 -2" adds the segment from (30, 0) to (40, -2).
            if (args.Length == 7 && args[2] == "forbid")
            {
                var line = new GeometryPointString();
                ExampleDike.AddPoints(line, Number(args[3]), Number(args[4]), Number(args[5]), Number(args[6]));
                model.ForbiddenLinesList.Add(line);
            }

            var result = new StabilityCalculation().RunCalculation(model);
            Console.WriteLine("{0} {1}: {2}", args[0], args[1], result);
            // Prints whatever curve the model holds in MinimumSafetyCurve after the run, or "no
            // slip surface" when that is null.
            Print(model.MinimumSafetyCurve);
            foreach (LogMessage message in LogManager.Messages)
            {
                Console.WriteLine("log: " + message.Message);
            }
            return 0;
        }

        /// <summary>
        /// The host's part: hands the dike location to the assessment plug-in and prints what it returns.
        /// The model has no slip planes of its own, so that Spencer uses the plug-in's automatic plane.
        /// </summary>
        private static int Assess(string[] args)
        {
            // args[1] is parsed case-insensitively as a StabilityMethod name, and Enum.Parse
            // throws on an unknown name. The optional args[2] becomes the assessment level of the
            // dike location.
            StabilityModel model = ExampleDike.Create();
            model.SlipPlanes.Clear();
            var locationInfo = new StabilityDikeLocationInfo
            {
                StabilityModel = model,
                Location = new Location(),
                StabilityMethod = (StabilityMethod)Enum.Parse(typeof(StabilityMethod), args[1], true),
                AllowedFailureProbability = 1.0
            };
            if (args.Length > 2)
            {
                locationInfo.DikeLocation.AssessmentLevel = Number(args[2]);
            }

            // The cast requires Execute to return a StabilityAssessmentCalculationResult; any
            // other result type throws an InvalidCastException.
            var result = (StabilityAssessmentCalculationResult)new StabilityInwardsCalculation().Execute(locationInfo);
            Console.WriteLine("assess {0}: calculated {1}, factor of safety {2:F3}, approved {3}", locationInfo.StabilityMethod,
                              result.Calculated, result.FactorOfSafety, result.Approved);
            Print(result.Curve);
            foreach (LogMessage message in result.Messages)
            {
                Console.WriteLine("log: " + message.Message);
            }
            return 0;
        }

        /// <summary>
        /// First prints the lines common to every curve, then one extra line for each curve type it
        /// matches. Circle centres are printed as their X and Y, where Y is the vertical level.
        /// </summary>
        internal static void Print(SlidingCurve curve)
        {
            if (curve == null)
            {
                Console.WriteLine("no slip surface");
                return;
            }
            Console.WriteLine("factor of safety {0:F3}, from ({1:F2}, {2:F2}) to ({3:F2}, {4:F2}), {5} slices", curve.SafetyFactor,
                              curve.LeftPoint.X, curve.LeftPoint.Z, curve.RightPoint.X, curve.RightPoint.Z, curve.Slices.Count);
            if (curve is SlidingCircle circle)
            {
                Console.WriteLine("circle: centre ({0:F2}, {1:F2}), radius {2:F2}", circle.Center.X, circle.Center.Y, circle.Radius);
            }
            if (curve is SlidingDualCircle dual)
            {
                Console.WriteLine("active centre ({0:F2}, {1:F2}), passive centre ({2:F2}, {3:F2}), tangent line {4:F2}",
                                  dual.ActiveCircle.X, dual.ActiveCircle.Y, dual.PassiveCircle.X, dual.PassiveCircle.Y, dual.TangentLine);
            }
            if (curve is SlidingPlane plane)
            {
                Console.WriteLine("plane: " + string.Join(" ", plane.SpencerSlipPlane.Select(p => string.Format("({0:F2}, {1:F2})", p.X, p.Y))));
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Bishop" is rejected.
        /// </summary>
        private static ModelOptions ParseModel(string name)
        {
            switch (name)
            {
                case "bishop": return ModelOptions.Bishop;
                case "bishopbeaufort": return ModelOptions.BishopBeaufort;
                case "upliftvan": return ModelOptions.PiezometricLine;
                case "spencer": return ModelOptions.Spencer;
                default: throw new ArgumentException(Usage);
            }
        }

        private static SearchAlgorithm ParseSearch(string name)
        {
            switch (name)
            {
                case "grid":
                case "grid-moves": return SearchAlgorithm.ControlRoom;
                case "genetic": return SearchAlgorithm.GeneticAlgorithm;
                case "lm": return SearchAlgorithm.LocalMinimization;
                case "genetic+lm": return SearchAlgorithm.ControlAndLocalMinimization;
                default: throw new ArgumentException(Usage);
            }
        }

        /// <summary>
        /// Uses the invariant culture, so '.' is the decimal separator on every locale. Malformed
        /// text throws a FormatException.
        /// </summary>
        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
