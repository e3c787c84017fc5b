/*
 * Builds one fixed dike cross-section in the x–z plane, with y always 0: a surface line with
 * characteristic points, three soil polygons, a phreatic line with an aquifer head, the search
 * grids and tangent lines, and two prescribed slip planes. Create makes a new model on every call,
 * so a caller may change it freely, as the assessment path does when it clears the slip planes.
 * Every coordinate goes in through AddPoints as flat x, z pairs. SetGrid, SetTangentLine and
 * AddPoints are public so that Program can reuse them.
 */
using Quarovan.Geometry;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;

namespace Quarovan.Stability.Example
{
    /// <summary>
    /// A small dike: a clay dike on a clay cover layer over a sand aquifer, the river on the left and the polder on
    /// the right, with a phreatic line, the head of the aquifer, grids, tangent lines and two bounding Spencer planes.
    /// </summary>
    public static class ExampleDike
    {
        public static StabilityModel Create()
        {
            var model = new StabilityModel();

            var surface = model.SurfaceLine2;
            // The surface runs from x 0 to 100, with the crest at z 6 between x 30 and 34 and the
            // polder toe at x 46. The characteristic points below repeat these coordinates, and
            // the two traffic-load points lie on the crest.
            AddPoints(surface.Geometry, 0, 0, 20, 0, 30, 6, 34, 6, 46, 0, 100, 0);
            surface.CharacteristicPoints.SetGeometryPoint(CharacteristicPointType.DikeTopAtRiver, new GeometryPoint(30, 0, 6));
            surface.CharacteristicPoints.SetGeometryPoint(CharacteristicPointType.DikeTopAtPolder, new GeometryPoint(34, 0, 6));
            surface.CharacteristicPoints.SetGeometryPoint(CharacteristicPointType.DikeToeAtPolder, new GeometryPoint(46, 0, 0));
            surface.CharacteristicPoints.SetGeometryPoint(CharacteristicPointType.TrafficLoadOutside, new GeometryPoint(31, 0, 6));
            surface.CharacteristicPoints.SetGeometryPoint(CharacteristicPointType.TrafficLoadInside, new GeometryPoint(33, 0, 6));

            // Each layer is a closed polygon listed corner by corner. The dike clay sits on the
            // cover layer, and the cover layer's top includes the vertices (20, 0) and (46, 0) so
            // that the two polygons share their boundary points.
            AddLayer(model, new Soil { Name = "Dike clay", AbovePhreaticLevel = 17, BelowPhreaticLevel = 18, Cohesion = 5, FrictionAngle = 25 },
                     false, 20, 0, 30, 6, 34, 6, 46, 0);
            AddLayer(model, new Soil { Name = "Clay", AbovePhreaticLevel = 15, BelowPhreaticLevel = 15, Cohesion = 4, FrictionAngle = 20 },
                     false, 0, 0, 20, 0, 46, 0, 100, 0, 100, -4, 0, -4);
            // The sand from z -4 down to -15 is the only layer flagged as an aquifer, and its top
            // matches the aquifer waternet line added below.
            AddLayer(model, new Soil { Name = "Sand", AbovePhreaticLevel = 18, BelowPhreaticLevel = 20, FrictionAngle = 32 },
                     true, 0, -4, 100, -4, 100, -15, 0, -15);

            Waternet waternet = model.GeotechnicsData.CurrentWaternet;
            waternet.PhreaticLine = new GeometryPointString();
            // The phreatic line falls from z 4 on the river side to -0.5 from the polder toe
            // onward.
            AddPoints(waternet.PhreaticLine, 0, 4, 22, 4, 40, 1, 46, -0.5, 100, -0.5);
            var aquiferHead = new HeadLine();
            // The aquifer head falls linearly from 4.5 at x 0 to 2 at x 100. At the toe (x 46) it
            // is 4.5 − 2.5·0.46 = 3.35, which is above the ground level of 0 there.
            AddPoints(aquiferHead, 0, 4.5, 100, 2);
            var aquiferTop = new WaternetLine { Name = "Aquifer", HeadLine = aquiferHead };
            AddPoints(aquiferTop, 0, -4, 100, -4);
            // The head line and the waternet line that refers to it are both added to the
            // waternet's lists.
            waternet.HeadLineList.Add(aquiferHead);
            waternet.WaternetLineList.Add(aquiferTop);

            // Bishop grid: x from 34 to 46 in 4 intervals and z from 8 to 16 in 4 intervals. There
            // are 5 tangent lines from z 0 down to -4.
            SetGrid(model.SlipCircle.SlipCircleGrid, 34, 46, 6, 8, 16, 4);
            SetTangentLine(model.SlipCircle.SlipCircleTangentLine, 0, -4, 5);

            model.SlipPlaneUpliftVan.ActiveSide = ActiveSideType.Left;
            // For Uplift-Van, the left (active) grid lies over the inner slope at z 8 to 16. The
            // right grid lies beyond the toe at z 0.5 to 4.5, and the tangent lines lie between z
            // -3.5 and -5.5, inside the sand.
            SetGrid(model.SlipPlaneUpliftVan.SlipPlaneLeftGrid, 38, 46, 4, 8, 16, 4);
            SetGrid(model.SlipPlaneUpliftVan.SlipPlaneRightGrid, 46, 54, 4, 0.5, 4.5, 2);
            SetTangentLine(model.SlipPlaneUpliftVan.SlipPlaneTangentLine, -3.5, -5.5, 5);

            var outerPlane = new SlipPlane();
            // Both planes start on the crest and end on the polder surface. The outer plane starts
            // at the outer traffic-load point (31, 6), and the inner one starts at the inner crest
            // point (34, 6).
            AddPoints(outerPlane, 31, 6, 36, -1, 46, -3, 56, -3, 60, 0);
            var innerPlane = new SlipPlane();
            AddPoints(innerPlane, 34, 6, 38, 0.5, 46, -1.5, 52, -1.5, 55, 0);
            model.SlipPlanes.Add(outerPlane);
            model.SlipPlanes.Add(innerPlane);

            return model;
        }

        /// <summary>
        /// Copies the bounds and the interval counts onto the grid. The arguments run x left, x
        /// right, x intervals, then z bottom, z top, z intervals.
        /// </summary>
        public static void SetGrid(SlipCircleGrid grid, double xLeft, double xRight, int xIntervals, double zBottom, double zTop, int zIntervals)
        {
            grid.GridXLeft = xLeft;
            grid.GridXRight = xRight;
            grid.XIntervalNumber = xIntervals;
            grid.GridZBottom = zBottom;
            grid.GridZTop = zTop;
            grid.ZIntervalNumber = zIntervals;
        }

        /// <summary>
        /// The top level comes before the bottom level here, which is the reverse of the z order
        /// that SetGrid uses.
        /// </summary>
        public static void SetTangentLine(SlipCircleTangentLine tangentLine, double zTop, double zBottom, int number)
        {
            tangentLine.TangentLineZTop = zTop;
            tangentLine.TangentLineZBottom = zBottom;
            tangentLine.TangentLineNumber = number;
        }

        /// <summary>
        /// Adds points given as x, z pairs.
        /// </summary>
        public static void AddPoints(GeometryPointString line, params double[] xz)
        {
            // xz must hold an even number of values. With an odd count, xz[i + 1] runs past the
            // end of the array and throws.
            for (int i = 0; i < xz.Length; i += 2)
            {
                line.Points.Add(new GeometryPoint(xz[i], 0, xz[i + 1]));
            }
        }

        /// <summary>
        /// Wraps the soil in a 2D layer and puts the polygon corners in its outer loop. It then
        /// adds the layer to the model's soil profile.
        /// </summary>
        private static void AddLayer(StabilityModel model, Soil soil, bool isAquifer, params double[] xz)
        {
            var layer = new SoilLayer2D { Soil = soil, IsAquifer = isAquifer };
            AddPoints(layer.GeometrySurface.OuterLoop, xz);
            model.SoilProfile.Surfaces.Add(layer);
        }
    }
}
