/*
 * Judges Spencer sliding planes on two measures: the largest change in bottom angle between
 * neighbouring slices, in degrees, and the percentage of slices whose right-side force point lies
 * between that side's bottom and top. Each evaluation also updates the best values seen across
 * calls (the highest percentage and the lowest maximum angle), and LogEvaluations reports warnings
 * from these. Curves other than sliding planes always pass.
 */
using System;
using System.Linq;
using Quarovan.Standard.Logging;

namespace Quarovan.Stability.Calculation2
{
	public class SmoothSlidingPlaneValidator : ISlidingCurveValidator
	{

		/// <summary>
		/// Relies on the running extremes kept by EvaluateSpencerResults; before any evaluation,
		/// the angle is still Double.MaxValue and the percentage is 0.
		/// </summary>
		public void LogEvaluations ()
		{
			if (minMaxDifferenceAngleInDegreesBetweenSlices > allowedMaxAngleBetweenSlices) {
				LogManager.Add (new LogMessage (LogMessageType.Warning, this, "Spencer resultaat: " + string.Format ("Maximale hoek van het glijvlak is {0:F2} graden.", minMaxDifferenceAngleInDegreesBetweenSlices)));
			}

			if (maxPercentageForcePointsInSlices < requiredMinPercForcePointsInSlices) {
				LogManager.Add (new LogMessage (LogMessageType.Warning, this, "Spencer result: " + string.Format ("De druklijn valt in {0:F2}% van de lamellen in het grondlichaam.", maxPercentageForcePointsInSlices)));
			}
		}
		double allowedMaxAngleBetweenSlices;
		double maxPercentageForcePointsInSlices;
		double requiredMinPercForcePointsInSlices;
		/// <summary>
		/// Starts at MaxValue so that the first Math.Min call takes the evaluated angle.
		/// </summary>
		double minMaxDifferenceAngleInDegreesBetweenSlices = Double.MaxValue;
		public SmoothSlidingPlaneValidator (double allowedMaxAngleBetweenSlices, double requiredMinPercForcePointsInSlices)
		{
			this.allowedMaxAngleBetweenSlices = allowedMaxAngleBetweenSlices;
			this.requiredMinPercForcePointsInSlices = requiredMinPercForcePointsInSlices;
		}

		public bool IsValid (SlidingCurve slidingCurve)
		{
			if (slidingCurve is SlidingPlane) {
				var spencerEvaluationValues = EvaluateSpencerResults ((SlidingPlane)slidingCurve);
				var result = AreSpencerEvaluationResultsAcceptable (spencerEvaluationValues);
				return result;
			}
			return true;
		}

		public bool SlicesMustBeFilled ()
		{
			return true;
		}

		internal SpencerEvaluationValues EvaluateSpencerResults (SlidingPlane slidingPlane)
		{
			var spencerEvaluationValues = new SpencerEvaluationValues {
					PercentageForcePointsInSlices = GetPercentageForcePointsInSlices (slidingPlane),
					MaxDifferenceAngleInDegreesBetweenSlices = GetMaxDifferenceAngleInDegreesBetweenSlices (slidingPlane)
			};
			maxPercentageForcePointsInSlices = Math.Max (maxPercentageForcePointsInSlices, spencerEvaluationValues.PercentageForcePointsInSlices);
			minMaxDifferenceAngleInDegreesBetweenSlices = Math.Min (minMaxDifferenceAngleInDegreesBetweenSlices, spencerEvaluationValues.MaxDifferenceAngleInDegreesBetweenSlices);
			return spencerEvaluationValues;
		}

		/// <summary>
		/// The percentage (0–100) is divided by 100 before the comparison, so the required value is
		/// a fraction: 80% passes a requirement of 0.75.
		/// </summary>
		private bool AreSpencerEvaluationResultsAcceptable (SpencerEvaluationValues spencerEvaluationValues)
		{
			return (spencerEvaluationValues.MaxDifferenceAngleInDegreesBetweenSlices <= allowedMaxAngleBetweenSlices)
			&& (spencerEvaluationValues.PercentageForcePointsInSlices / 100.0 >= requiredMinPercForcePointsInSlices);
		}

		/// <summary>
		/// With fewer than two slices the loop never runs and the result is 0.
		/// </summary>
		private double GetMaxDifferenceAngleInDegreesBetweenSlices (SlidingPlane slidingPlane)
		{
			var maxDifferenceAngleInDegreesBetweenSlices = 0.0;
			for (int i = 1; i < slidingPlane.Slices.Count; i++) {
				var leftSlice = slidingPlane.Slices [i - 1];
				var rightSlice = slidingPlane.Slices [i];
				var differenceInAnglesInDegrees = GetDifferenceInAnglesInDegrees (leftSlice.BottomAngle, rightSlice.BottomAngle);
				maxDifferenceAngleInDegreesBetweenSlices = Math.Max (maxDifferenceAngleInDegreesBetweenSlices, differenceInAnglesInDegrees);
			}
			return maxDifferenceAngleInDegreesBetweenSlices;
		}

		private double GetDifferenceInAnglesInDegrees (double bottomAngleRadiansLeft, double bottomAngleRadiansRight)
		{
			var leftSliceInDegrees = ToDegrees (bottomAngleRadiansLeft);
			var rightSliceInDegrees = ToDegrees (bottomAngleRadiansRight);
			return Math.Abs (leftSliceInDegrees - rightSliceInDegrees);
		}

		/// <summary>
		/// With no slices the result is 100; with 8 of 10 slices in range it is 8 / 10 · 100 = 80.
		/// </summary>
		private double GetPercentageForcePointsInSlices (SlidingPlane slidingPlane)
		{
			double totalSlices = slidingPlane.Slices.Count;
			double percentageForcePointsInSlices = 100.0;
			if (totalSlices > 0) {
				int forcePointsInSlices = 0;
				foreach (var slice in slidingPlane.Slices) {
					if (slice.RightForceY >= slice.BottomRight.Y && slice.RightForceY <= slice.TopRight.Y) {
						forcePointsInSlices++;
					}
				}
				percentageForcePointsInSlices = forcePointsInSlices / totalSlices * 100.0;
			}
			return percentageForcePointsInSlices;
		}

		private static double ToDegrees (double radians)
		{
			return radians * (180.0 / Math.PI);
		}
	}
	public class SpencerEvaluationValues
	{
		/// <summary>
		/// NaN marks a measure that has not been filled in.
		/// </summary>
		public double MaxDifferenceAngleInDegreesBetweenSlices = double.NaN;
		public double PercentageForcePointsInSlices = double.NaN;
	}
}
