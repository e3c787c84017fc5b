using Quarovan.AssessmentMechanism;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.WaternetCreator;

namespace Quarovan.Stability
{
    /// <summary>
    /// The result of the stability assessment of a dike location, with the critical slip surface.
    /// </summary>
    public class StabilityAssessmentCalculationResult : AssessmentCalculationResult
    {
        public SlidingCurve Curve { get; set; }

        public Location Location { get; set; }

        public Waternet Waternet { get; set; }
    }
}
