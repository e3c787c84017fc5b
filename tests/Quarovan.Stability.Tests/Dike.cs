using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2;
using Quarovan.Stability.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quarovan.Stability.Tests
{
    /// <summary>
    /// The example dike and the ways the tests run the kernel on it.
    /// </summary>
    internal static class Dike
    {
        public static StabilityModel Create()
        {
            return ExampleDike.Create();
        }

        public static Soil Soil(StabilityModel model, string name)
        {
            return Layer(model, name).Soil;
        }

        public static SoilLayer2D Layer(StabilityModel model, string name)
        {
            // First throws when no layer has the name; when several layers share one soil (the
            // split test), the first in the list is returned.
            return model.SoilProfile.Surfaces.First(s => s.Soil.Name == name);
        }

        public static SlidingCircle Circle(double x, double z, double radius)
        {
            // The centre's Y holds the vertical coordinate, so a circle at z 12 with radius 15
            // touches level -3.
            return new SlidingCircle { Center = new Point2D(x, z), Radius = radius };
        }

        /// <summary>
        /// Moves every point of the surface line, its characteristic points, the layers and the waternet; a move that
        /// mirrors the dike also reverses the lines, so that they keep running from left to right.
        /// </summary>
        public static void MovePoints(StabilityModel model, Action<GeometryPoint> move, bool mirror = false)
        {
            Waternet waternet = model.GeotechnicsData.CurrentWaternet;
            var lines = new List<GeometryPointString> { model.SurfaceLine2.Geometry, waternet.PhreaticLine };
            lines.AddRange(model.SoilProfile.Surfaces.Select(layer => layer.GeometrySurface.OuterLoop));
            lines.AddRange(waternet.HeadLineList);
            lines.AddRange(waternet.WaternetLineList);
            foreach (GeometryPointString line in lines)
            {
                // Points are moved in place, so lines that share point objects see the move as
                // well.
                line.Points.ForEach(move);
                if (mirror)
                {
                    // The move mirrors x, so without the reversal every line would run from right
                    // to left.
                    line.Points.Reverse();
                }
            }
            foreach (CharacteristicPointType type in Enum.GetValues(typeof(CharacteristicPointType)))
            {
                move(model.SurfaceLine2.CharacteristicPoints.GetGeometryPoint(type));
            }
        }

        /// <summary>
        /// The factor of safety of the given curve, calculated as RunCalculation does for only that curve.
        /// </summary>
        public static double Factor(StabilityModel model, SlidingCurve curve)
        {
            // The flag keeps RunCalculation to this one curve and writes its factor into it. The
            // model is changed, so callers pass a new one each time.
            model.OnlyMinimumSafetyCurve = true;
            model.MinimumSafetyCurve = curve;
            new StabilityCalculation().RunCalculation(model);
            return curve.SafetyFactor;
        }

        /// <summary>
        /// The preprocessing of a model, set up as RunCalculation sets it up.
        /// </summary>
        public static PreProcesStabilityCalculation Preprocess(StabilityModel model)
        {
            // Every input is set before StartPreProcessing, which works from all of them, in the
            // order RunCalculation uses.
            var preProcess = new PreProcesStabilityCalculation();
            preProcess.SetSoilProfile2D(model.SoilProfile);
            preProcess.SetPreConsolidationStress(model.SoilProfile.PreconsolidationStresses);
            preProcess.SetMultiplicationFactorOnCPhi(model.MultiplicationFactorsCPhiForUpliftList);
            preProcess.SetWaternet(model.GeotechnicsData.CurrentWaternet);
            preProcess.SetSurfaceLine(model.SurfaceLine2);
            preProcess.SetDegreeOfConsolidationLoads(model.ConsolidationMatrix);
            preProcess.SetUniformLoads(model.UniformLoads);
            preProcess.SetSlipPlaneConstraints(model.SlipPlaneConstraints);
            preProcess.StartPreProcessing();
            return preProcess;
        }

        /// <summary>
        /// A slice of 0.2 m wide with its bottom centre at (x, z), filled from the preprocessing.
        /// </summary>
        public static Slice FilledSlice(StabilityModel model, double x, double z)
        {
            var slice = new Slice();
            // For x = 60 the sides lie at 59.9 and 60.1, and the top lies on the surface line at
            // x.
            slice.TopLeft.X = slice.BottomLeft.X = x - 0.1;
            slice.TopRight.X = slice.BottomRight.X = x + 0.1;
            slice.TopLeft.Y = slice.TopRight.Y = model.SurfaceLine2.Geometry.GetZAtX(x);
            slice.BottomLeft.Y = slice.BottomRight.Y = z;
            new SlicesFiller { PreProces = Preprocess(model) }.FillSlicesByInterpolation(slice, 0);
            return slice;
        }
    }
}
