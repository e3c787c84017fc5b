/*
 * Runs a dike inwards stability assessment: it applies the location's settings, runs Bishop,
 * Spencer, Uplift-Van, or both Spencer slip-plane positions with an Uplift-Van fallback, and turns
 * the chosen sliding curve into an assessment result. Each run sets model options on the shared
 * StabilityModel and then delegates to StabilitySafetyFactorCalculation, whose output curve is
 * read back from the location info's SlidingCurve. The safety factor is divided by the model
 * uncertainty factor, and the final values are written back to the location info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.AssessmentMechanism;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.WaternetCreator;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.Language;
using Quarovan.Standard.Logging;

namespace Quarovan.Stability.Calculation2
{
    [XmlOldName("Quarovan.Ringtoets.StabilityInwardsCalculation")]
    public class StabilityInwardsCalculation : AssessmentCalculation
    {
        internal StabilitySafetyFactorCalculation StabilitySafetyFactorCalculation = new StabilitySafetyFactorCalculation();

        public override AssessmentCalculationResult Execute(DikeLocationInfo dikeLocationInfo)
        {
            // The log is cleared first because messages are collected from it at the end;
            // otherwise messages from earlier runs would be copied into this result.
            LogManager.Messages.Clear();
            var stabilityDikeLocationInfo = (StabilityDikeLocationInfo)dikeLocationInfo;
            ApplySettings(stabilityDikeLocationInfo);

            SlidingCurve resultCurve = null;
            switch (stabilityDikeLocationInfo.StabilityMethod)
            {
                case StabilityMethod.Bishop:
                    resultCurve = RunBishop(stabilityDikeLocationInfo);
                    break;
                case StabilityMethod.Spencer:
                    resultCurve = RunSpencer(stabilityDikeLocationInfo);
                    break;
                case StabilityMethod.UpliftVan:
                    resultCurve = RunUpliftVan(stabilityDikeLocationInfo);
                    break;
                case StabilityMethod.SpencerUpliftVan:
                    resultCurve = RunSpencerUpliftVan(stabilityDikeLocationInfo);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Modeloption {0} not implemented", stabilityDikeLocationInfo.StabilityModel.ModelOption));
            }

            // Initialisers run in order, so FactorOfSafety divides the curve's SafetyFactor before
            // ZValue reads it. For example, with SafetyFactor 1.5 and a model factor of 1.2, the
            // FactorOfSafety is 1.25 and the ZValue is 0.25.
            var result = new StabilityAssessmentCalculationResult
            {
                FactorOfSafety = (resultCurve != null) ? CalculateFactorOfSafetyBasedOnModelUncertainty(stabilityDikeLocationInfo.Settings.ModelUncertaintyParameter, resultCurve) : double.NaN,
                ZValue = (resultCurve != null) ? (resultCurve.SafetyFactor - 1) : double.NaN,
                Calculated = resultCurve != null,
                Curve = resultCurve,
                Location = stabilityDikeLocationInfo.StabilityModel.Location,
                Waternet = stabilityDikeLocationInfo.StabilityModel.GeotechnicsData.CurrentWaternet
            };
            // Approval needs a curve with a non-NaN safety factor, and the corrected factor must
            // be at least the location's AllowedFailureProbability.
            result.Approved = (resultCurve != null && !double.IsNaN(resultCurve.SafetyFactor)) && (result.FactorOfSafety >= stabilityDikeLocationInfo.AllowedFailureProbability);
            result.Messages.AddRange(LogManager.Messages);

            stabilityDikeLocationInfo.SafetyFactor = result.FactorOfSafety;
            stabilityDikeLocationInfo.SafetyFactorCorrected = result.FactorOfSafety;
            stabilityDikeLocationInfo.StabilityAcceptable = result.Approved;

            return result;
        }

        /// <summary>
        /// Changes the curve itself, so any later reader of SafetyFactor sees the divided value.
        /// </summary>
        internal double CalculateFactorOfSafetyBasedOnModelUncertainty(double modelFactor, SlidingCurve resultCurve)
        {
            resultCurve.SafetyFactor = resultCurve.SafetyFactor / modelFactor;
            return resultCurve.SafetyFactor;
        }

        internal SlidingCurve RunUpliftVan(StabilityDikeLocationInfo locationInfo)
        {
            SetUpliftVanSettings(locationInfo);
            // The result only signals failure; the curve returned is whatever the calculation left
            // in locationInfo.SlidingCurve, and a failure is logged rather than thrown.
            var result = StabilitySafetyFactorCalculation.Execute(locationInfo);

            if (!result.Calculated)
                LogManager.Add(new LogMessage(LogMessageType.Error, this, LocalizationManager.GetTranslatedText(this, "UpliftVanCalculationError")));

            return locationInfo.SlidingCurve;
        }

        internal SlidingCurve RunSpencerHigh(StabilityDikeLocationInfo locationInfo)
        {
            // SetSpencerSettings does not touch SlipPlanePosition, so the position set here is
            // still in force when RunSpencer runs.
            locationInfo.StabilityModel.SlipPlanePosition = SlipPlanePosition.High;
            return RunSpencer(locationInfo);
        }

        internal SlidingCurve RunSpencerLow(StabilityDikeLocationInfo locationInfo)
        {
            locationInfo.StabilityModel.SlipPlanePosition = SlipPlanePosition.Low;
            return RunSpencer(locationInfo);
        }

        internal SlidingCurve RunSpencer(StabilityDikeLocationInfo locationInfo)
        {
            SetSpencerSettings(locationInfo);

            var result = StabilitySafetyFactorCalculation.Execute(locationInfo);

            if (!result.Calculated)
                LogManager.Add(new LogMessage(LogMessageType.Error, this, LocalizationManager.GetTranslatedText(this, "SpencerCalculationError")));

            return locationInfo.SlidingCurve;
        }

        private static void ApplySettings(StabilityDikeLocationInfo stabilityDikeLocationInfo)
        {
            stabilityDikeLocationInfo.ApplySettings();
            stabilityDikeLocationInfo.UpdateTrafficLoad();
        }

        private static void SetUpliftVanSettings(StabilityDikeLocationInfo locationInfo)
        {
            locationInfo.StabilityModel.CalculationModel = CalculationModel.Rigid;
            locationInfo.StabilityModel.GridOrientation = GridOrientation.ParallelToSlope;
            locationInfo.StabilityModel.ModelOption = ModelOptions.PiezometricLine;
            locationInfo.StabilityModel.SearchAlgorithm = SearchAlgorithm.ControlRoom;
        }

        private SlidingCurve RunBishop(StabilityDikeLocationInfo locationInfo)
        {
            SetBishopSettings(locationInfo);
            var result = StabilitySafetyFactorCalculation.Execute(locationInfo);

            if (!result.Calculated)
                LogManager.Add(new LogMessage(LogMessageType.Error, this, LocalizationManager.GetTranslatedText(this, "UpliftVanCalculationError")));

            return locationInfo.SlidingCurve;
        }

        private static void SetBishopSettings(StabilityDikeLocationInfo locationInfo)
        {
            locationInfo.StabilityModel.CalculationModel = CalculationModel.Rigid;
            locationInfo.StabilityModel.GridOrientation = GridOrientation.ParallelToSlope;
            locationInfo.StabilityModel.ModelOption = ModelOptions.Bishop;
            locationInfo.StabilityModel.SearchAlgorithm = SearchAlgorithm.ControlRoom;
        }

        /// <summary>
        /// Runs Spencer low and then Spencer high, and adds Uplift-Van only when either of them
        /// produced no curve. The curve with the lowest safety factor wins; OrderBy keeps insertion
        /// order on ties, so high beats low and low beats Uplift-Van. Returns null when every run
        /// failed.
        /// </summary>
        private SlidingCurve RunSpencerUpliftVan(StabilityDikeLocationInfo stabilityDikeLocationInfo)
        {
            var spencerLowResultCurve = RunSpencerLow(stabilityDikeLocationInfo);
            var spencerHighResultCurve = RunSpencerHigh(stabilityDikeLocationInfo);

            SlidingCurve upliftVanResultCurve = null;
            if (spencerHighResultCurve == null || spencerLowResultCurve == null)
            {
                upliftVanResultCurve = RunUpliftVan(stabilityDikeLocationInfo);
            }
            var resultCurves = new List<SlidingCurve>();
            if (spencerHighResultCurve != null)
                resultCurves.Add(spencerHighResultCurve);
            if (spencerLowResultCurve != null)
                resultCurves.Add(spencerLowResultCurve);
            if (upliftVanResultCurve != null)
                resultCurves.Add(upliftVanResultCurve);
            SlidingCurve resultCurve = null;

            if (resultCurves.Count > 0)
            {
                resultCurve = resultCurves.OrderBy(p => p.SafetyFactor).First();
                stabilityDikeLocationInfo.StabilityModel.MinimumSafetyCurve = resultCurve;

                // The last run left the model with its own settings, so the winning method's
                // settings are applied again before UpdateAutomaticDefinitions, keeping the model
                // consistent with the chosen curve.
                if (resultCurve == spencerHighResultCurve)
                {
                    SetSpencerSettings(stabilityDikeLocationInfo);
                    stabilityDikeLocationInfo.StabilityModel.SlipPlanePosition = SlipPlanePosition.High;
                }
                else if (resultCurve == spencerLowResultCurve)
                {
                    SetSpencerSettings(stabilityDikeLocationInfo);
                    stabilityDikeLocationInfo.StabilityModel.SlipPlanePosition = SlipPlanePosition.Low;
                }
                else if (resultCurve == upliftVanResultCurve)
                {
                    SetUpliftVanSettings(stabilityDikeLocationInfo);
                }

                stabilityDikeLocationInfo.StabilityModel.UpdateAutomaticDefinitions();
            }
            return resultCurve;
        }

        private static void SetSpencerSettings(StabilityDikeLocationInfo locationInfo)
        {
            locationInfo.StabilityModel.CalculationModel = CalculationModel.Rigid;
            locationInfo.StabilityModel.GridOrientation = GridOrientation.ParallelToSlope;
            locationInfo.StabilityModel.ModelOption = ModelOptions.Spencer;
            locationInfo.StabilityModel.SearchAlgorithm = SearchAlgorithm.GeneticAlgorithm;

            // Ensures the Spencer search has at least one slip plane to work on.
            if (!locationInfo.StabilityModel.SlipPlanes.Any())
            {
                locationInfo.StabilityModel.SlipPlanes.Add(new SlipPlane()); // default sliplane
            }
        }
    }
}
