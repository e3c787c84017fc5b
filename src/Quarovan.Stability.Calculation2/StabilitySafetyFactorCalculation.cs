/*
 * Runs one stability calculation on the location's model and reports the curve left in the
 * location info's SlidingCurve. A missing curve gives a NaN factor and ZValue, with Calculated and
 * Approved false. Otherwise the ZValue is SafetyFactor − 1, and approval needs a factor of at
 * least 1.
 */
using Quarovan.AssessmentMechanism;
using Quarovan.Geotechnics.WaternetCreator;

namespace Quarovan.Stability.Calculation2
{
    public class StabilitySafetyFactorCalculation : AssessmentCalculation
    {
        public override AssessmentCalculationResult Execute(DikeLocationInfo dikeLocationInfo)
        {
            StabilityDikeLocationInfo stabilityDikeLocationInfo = (StabilityDikeLocationInfo)dikeLocationInfo;

            Location geoModelLocation = stabilityDikeLocationInfo.Location;
            // A NaN assessment level leaves the existing river water level in place.
            if (!double.IsNaN(dikeLocationInfo.DikeLocation.AssessmentLevel))
            {
                geoModelLocation.WaterLevelRiver = dikeLocationInfo.DikeLocation.AssessmentLevel;
            }
            var stabilityCalculation = new StabilityCalculation();

            stabilityCalculation.RunCalculation(stabilityDikeLocationInfo.StabilityModel);
            var result = new AssessmentCalculationResult
            {
                FactorOfSafety = (stabilityDikeLocationInfo.SlidingCurve != null) ? stabilityDikeLocationInfo.SlidingCurve.SafetyFactor : double.NaN,
                Approved = stabilityDikeLocationInfo.SlidingCurve != null && stabilityDikeLocationInfo.SlidingCurve.SafetyFactor >= 1,
                ZValue = (stabilityDikeLocationInfo.SlidingCurve != null) ? (stabilityDikeLocationInfo.SlidingCurve.SafetyFactor - 1) : double.NaN,
                Calculated = stabilityDikeLocationInfo.SlidingCurve != null,
            };
            return result;
        }
    }
}
