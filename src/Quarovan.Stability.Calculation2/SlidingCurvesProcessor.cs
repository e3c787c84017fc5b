/*
 * Base for sliding-curve searches: holds the slice calculation and a list of validators and scores
 * one curve at a time. GetSafetyFactor builds slices, runs the validators that need no filled
 * slices, fills the slices, computes the factor, then runs the remaining validators; a rejection
 * sets the factor to double.MaxValue so a minimum search passes over it. Initialize copies slice
 * settings from the model, and Calculation must be set before any scoring. Calculate returns null
 * here and is overridden by concrete searches.
 */
using System;
using System.Collections.Generic;
using Quarovan.Standard.Language;
using Quarovan.Standard.Logging;

namespace Quarovan.Stability.Calculation2
{
    public class SlidingCurvesProcessor
    {
        //Properties
        private SlidingCurveCalculation calculation;
        public SlidingCurveCalculation Calculation
        {
            get
            {
                return calculation;
            }
            set
            {
                calculation = value;
            }
        }
        private double maxAllowedAngleBetweenSlices;
        private double maximumSliceWidth;
        private double minReqPercForcePoints;

        /// <summary>
        /// Replacement values and slice index lists used by GetUpdatedSafetyFactor.
        /// </summary>
        public double newPhi;
        private double newCohesion;
        private List<int> cohesionList = new List<int>();
        private List<int> phiList = new List<int>();

        /// <summary>
        /// Checked in two rounds in GetSafetyFactor, split by SlicesMustBeFilled.
        /// </summary>
        private List<ISlidingCurveValidator> slidingCurveValidators = new List<ISlidingCurveValidator>();
        public List<ISlidingCurveValidator> SlidingCurveValidators
        {
            get
            {
                return slidingCurveValidators;
            }
        }

        /// <summary>
        /// Overrides are expected to call this so the slice settings are set.
        /// </summary>
        public virtual void Initialize(StabilityModel stabilityModel)
        {
            this.maximumSliceWidth = stabilityModel.MaximumSliceWidth;
            this.maxAllowedAngleBetweenSlices = stabilityModel.MaxAllowedAngleBetweenSlices;
            this.minReqPercForcePoints = stabilityModel.RequiredForcePointsInSlices;
        }

        public virtual SlidingCurve Calculate()
        {
            return null;
        }

        /// <summary>
        /// Refills the slices already on the curve, overrides cohesion and newPhi in the listed
        /// slices, and returns the factor directly, without creating slices or running validators.
        /// </summary>
        public double GetUpdatedSafetyFactor(SlidingCurve slidingCurve)
        {
            //In dit geval moeten de Cohesie(s) geupdatet worden in alle Slices.
            calculation.FillSlices(slidingCurve);
            slidingCurve.UpdateCohesionInSlices(newCohesion, cohesionList);
            slidingCurve.UpdatePhiInSlices(newPhi, phiList);
            return calculation.GetSafetyFactor(slidingCurve);
        }

        public double GetSafetyFactor(SlidingCurve slidingCurve)
        {
            // Widths under 0.1 in magnitude, zero included, become 0.1; the field keeps the new
            // value for later curves.
            if (Math.Abs(this.maximumSliceWidth) < 0.1)
            {
                this.maximumSliceWidth = 0.1;
            }
            slidingCurve.MaximumSliceWidth = this.maximumSliceWidth;
            this.calculation.CreateSlices(slidingCurve);
            // An empty slice list is only logged; scoring still goes on.
            if (slidingCurve.Slices.Count == 0)
            {
                LogMessage logMessage = new LogMessage(LogMessageType.Error, slidingCurve, LocalizationManager.GetTranslatedText(typeof(SlidingCurvesProcessor), "SlidingCurveIsNotValid"));
                LogManager.Add(logMessage);
            }
            slidingCurve.SetSliceIndices();

            // First round: validators that work on unfilled slices can reject the curve before the
            // costlier fill and factor steps.
            for (int i = 0; i < this.slidingCurveValidators.Count; i++)
            {
                if (!this.slidingCurveValidators[i].SlicesMustBeFilled() && !this.slidingCurveValidators[i].IsValid(slidingCurve))
                {
                    slidingCurve.SafetyFactor = double.MaxValue;
                    return slidingCurve.SafetyFactor;
                }
            }

            this.calculation.FillSlices(slidingCurve);

            // The returned value is not used; the factor is read from slidingCurve.SafetyFactor
            // below.
            this.calculation.GetSafetyFactor(slidingCurve);

            // Second round: validators that need filled slices run after the factor is computed
            // and can still override it.
            for (int i = 0; i < this.slidingCurveValidators.Count; i++)
            {
                if (this.slidingCurveValidators[i].SlicesMustBeFilled() && !this.slidingCurveValidators[i].IsValid(slidingCurve))
                {
                    slidingCurve.SafetyFactor = double.MaxValue;
                    return slidingCurve.SafetyFactor;
                }
            }

            return slidingCurve.SafetyFactor;
        }
    }
}
