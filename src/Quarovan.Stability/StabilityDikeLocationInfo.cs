using Quarovan.AssessmentMechanism;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Geotechnics.WaternetCreator;

namespace Quarovan.Stability
{
    /// <summary>
    /// A dike location to assess for inward stability: its stability model, hydraulic location, method and settings,
    /// and the outcome of the assessment.
    /// </summary>
    public class StabilityDikeLocationInfo : DikeLocationInfo
    {
        public StabilityModel StabilityModel { get; set; }

        public Location Location { get; set; }

        public StabilityMethod StabilityMethod { get; set; }

        public StabilitySettings Settings { get; } = new StabilitySettings();

        /// <summary>
        /// The factor of safety the location must reach to be approved.
        /// </summary>
        public double AllowedFailureProbability { get; set; }

        public double SafetyFactor { get; set; }

        public double SafetyFactorCorrected { get; set; }

        public bool StabilityAcceptable { get; set; }

        /// <summary>
        /// The critical slip surface of the last calculation.
        /// </summary>
        public SlidingCurve SlidingCurve
        {
            get { return StabilityModel.MinimumSafetyCurve; }
        }

        /// <summary>
        /// Hands the location to the stability model.
        /// </summary>
        public void ApplySettings()
        {
            StabilityModel.Location = Location;
        }

        /// <summary>
        /// Puts the temporary uniform loads of the model between the traffic load points of the surface line.
        /// </summary>
        public void UpdateTrafficLoad()
        {
            SurfaceLine2 surfaceLine = StabilityModel.SurfaceLine2;
            if (!surfaceLine.IsDefined(CharacteristicPointType.TrafficLoadOutside) || !surfaceLine.IsDefined(CharacteristicPointType.TrafficLoadInside))
            {
                return;
            }
            double xOutside = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.TrafficLoadOutside).X;
            double xInside = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.TrafficLoadInside).X;
            foreach (UniformLoad load in StabilityModel.UniformLoads)
            {
                if (load.LoadType == UniformLoad.LoadTypeEnum.Temporary)
                {
                    load.XStart = System.Math.Min(xOutside, xInside);
                    load.XEnd = System.Math.Max(xOutside, xInside);
                }
            }
        }
    }
}
