using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Consolidation;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Geotechnics.WaternetCreator;
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2.Levenberg;

namespace Quarovan.Stability
{
    /// <summary>
    /// All input of a stability calculation (geometry, soils, water, loads, slip surface definitions and search
    /// settings) and its result, the slip surface with the lowest factor of safety.
    /// </summary>
    public class StabilityModel
    {
        /// <summary>
        /// The slip planes that had no points of their own: UpdateAutomaticDefinitions fills them.
        /// </summary>
        private readonly List<SlipPlane> automaticSlipPlanes = new List<SlipPlane>();

        #region Geometry, soil and water

        public SoilProfile2D SoilProfile { get; set; } = new SoilProfile2D();

        public SurfaceLine2 SurfaceLine2 { get; set; } = new SurfaceLine2();

        public GeotechnicsData GeotechnicsData { get; } = new GeotechnicsData();

        public List<UniformLoad> UniformLoads { get; } = new List<UniformLoad>();

        public DegreeofConsolidationMatrix ConsolidationMatrix { get; } = new DegreeofConsolidationMatrix();

        public List<MultiplicationFactorOnCPhiForUplift> MultiplicationFactorsCPhiForUpliftList { get; } = new List<MultiplicationFactorOnCPhiForUplift>();

        public double PreconsolidationStressModelFactor { get; set; } = 1;

        /// <summary>
        /// The hydraulic conditions: a river level set here is put on the phreatic line.
        /// </summary>
        public Location Location { get; set; }

        /// <summary>
        /// The extent of the soil profile and the surface line.
        /// </summary>
        public GeometryData GeometryData
        {
            get
            {
                var points = SoilProfile.Surfaces.SelectMany(s => s.GeometrySurface.OuterLoop.Points).ToList();
                return new GeometryData
                {
                    Left = points.Min(p => p.X),
                    Right = points.Max(p => p.X),
                    SurfaceLine = SurfaceLine2.Geometry
                };
            }
        }

        #endregion

        #region Slip surfaces and search

        public ModelOptions ModelOption { get; set; } = ModelOptions.Bishop;

        public SearchAlgorithm SearchAlgorithm { get; set; } = SearchAlgorithm.ControlRoom;

        public CalculationModel CalculationModel { get; set; }

        public GridOrientation GridOrientation { get; set; }

        public SlipCircle SlipCircle { get; } = new SlipCircle();

        public SlipPlaneUpliftVan SlipPlaneUpliftVan { get; } = new SlipPlaneUpliftVan();

        /// <summary>
        /// The bounding slip planes of the Spencer search; one plane is calculated as it is.
        /// </summary>
        public List<SlipPlane> SlipPlanes { get; } = new List<SlipPlane>();

        public SlipPlanePosition SlipPlanePosition { get; set; }

        public SlipplaneConstraints SlipPlaneConstraints { get; } = new SlipplaneConstraints();

        /// <summary>
        /// Lines of two points that no slip surface may cross.
        /// </summary>
        public List<GeometryPointString> ForbiddenLinesList { get; } = new List<GeometryPointString>();

        public bool MoveGrid { get; set; }

        public int NumberOfGridMoves { get; set; } = 50;

        public double MaximumSliceWidth { get; set; } = 1.0;

        /// <summary>
        /// The largest angle (degrees) between the bottoms of two neighbouring slices of a Spencer slip plane.
        /// </summary>
        public double MaxAllowedAngleBetweenSlices { get; set; } = 90;

        /// <summary>
        /// The fraction of the slices whose interslice force must act within the slice (Spencer).
        /// </summary>
        public double RequiredForcePointsInSlices { get; set; }

        public GeneticAlgorithmOptions GeneticAlgorithmOptions { get; } = new GeneticAlgorithmOptions();

        public LevenbergMarquardtOptions LevenbergMarquardtOptions { get; } = new LevenbergMarquardtOptions();

        /// <summary>
        /// Calculate only the given MinimumSafetyCurve instead of searching.
        /// </summary>
        public bool OnlyMinimumSafetyCurve { get; set; }

        #endregion

        #region Result

        public SlidingCurve MinimumSafetyCurve { get; set; }

        /// <summary>
        /// The minimum safety curve, or, without one, a curve with the largest factor of safety.
        /// </summary>
        public SlidingCurve ResultSlidingCurve
        {
            get { return MinimumSafetyCurve ?? new SlidingCurve { SafetyFactor = double.MaxValue }; }
        }

        #endregion

        /// <summary>
        /// Brings the definitions that follow from the input up to date: the river level of the location on the
        /// phreatic line riverward of the dike top, and the automatic Spencer slip plane for the slip plane position.
        /// </summary>
        public void UpdateAutomaticDefinitions()
        {
            CharacteristicPointSet characteristicPoints = SurfaceLine2.CharacteristicPoints;
            GeometryPointString phreaticLine = GeotechnicsData.CurrentWaternet.PhreaticLine;
            if (Location != null && !double.IsNaN(Location.WaterLevelRiver) && phreaticLine != null)
            {
                double xRiver = characteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeTopAtRiver).X;
                foreach (GeometryPoint point in phreaticLine.Points.Where(p => p.X <= xRiver))
                {
                    point.Z = Location.WaterLevelRiver;
                }
            }

            automaticSlipPlanes.AddRange(SlipPlanes.Where(p => p.Points.Count == 0));
            foreach (SlipPlane slipPlane in automaticSlipPlanes.Where(p => SlipPlanes.Contains(p)))
            {
                FillAutomaticSlipPlane(slipPlane);
            }
        }

        /// <summary>
        /// From the surface at the polder side of the dike top down at 45 degrees to the top (High) or bottom (Low)
        /// tangent line of Uplift-Van, along it to at least the polder toe, and up at 45 degrees to the surface.
        /// </summary>
        private void FillAutomaticSlipPlane(SlipPlane slipPlane)
        {
            GeometryPointString surface = SurfaceLine2.Geometry;
            SlipCircleTangentLine tangentLine = SlipPlaneUpliftVan.SlipPlaneTangentLine;
            double level = SlipPlanePosition == SlipPlanePosition.High ? tangentLine.TangentLineZTop : tangentLine.TangentLineZBottom;
            double xTop = SurfaceLine2.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeTopAtPolder).X;
            double xToe = SurfaceLine2.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder).X;

            double x1 = xTop + (surface.GetZAtX(xTop) - level);
            double x2 = System.Math.Max(x1, xToe);
            double x3 = x2 + (surface.GetZAtX(x2) - level);
            slipPlane.Points.Clear();
            slipPlane.Points.Add(new GeometryPoint(xTop, 0, surface.GetZAtX(xTop)));
            slipPlane.Points.Add(new GeometryPoint(x1, 0, level));
            slipPlane.Points.Add(new GeometryPoint(x2, 0, level));
            slipPlane.Points.Add(new GeometryPoint(x3, 0, surface.GetZAtX(x3)));
        }
    }
}
