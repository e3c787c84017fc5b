using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Consolidation;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Mathematics;

namespace Quarovan.Stability
{
    /// <summary>
    /// All input of a stability calculation (geometry, soils, water, loads, slip surface definitions and search
    /// settings) and its result, the slip surface with the lowest factor of safety.
    /// </summary>
    public class StabilityModel
    {
        #region Geometry, soil and water

        public SoilProfile2D SoilProfile { get; set; } = new SoilProfile2D();

        public SurfaceLine2 SurfaceLine2 { get; set; } = new SurfaceLine2();

        public GeotechnicsData GeotechnicsData { get; } = new GeotechnicsData();

        public List<UniformLoad> UniformLoads { get; } = new List<UniformLoad>();

        public DegreeofConsolidationMatrix ConsolidationMatrix { get; } = new DegreeofConsolidationMatrix();

        public List<MultiplicationFactorOnCPhiForUplift> MultiplicationFactorsCPhiForUpliftList { get; } = new List<MultiplicationFactorOnCPhiForUplift>();

        public double PreconsolidationStressModelFactor { get; set; } = 1;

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
    }
}
