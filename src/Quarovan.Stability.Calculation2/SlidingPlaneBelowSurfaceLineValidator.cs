/*
 * Rejects a sliding plane when, for any slice, the average height of its two bottom corners lies
 * more than 1e-5 above the surface line's height at the middle X of the slice. Sliding curves of
 * any other type always pass.
 */
using Quarovan.Geometry;

namespace Quarovan.Stability.Calculation2
{
	public class SlidingPlaneBelowSurfaceLineValidator : ISlidingCurveValidator
	{
		private const double delta = 1E-05;
		private GeometryPointString geometryPointString;
		public SlidingPlaneBelowSurfaceLineValidator (GeometryPointString geometryPointString)
		{
			this.geometryPointString = geometryPointString;
		}
		public bool IsValid (SlidingCurve slidingCurve)
		{
			if (slidingCurve is SlidingPlane) {
				foreach (var slice in slidingCurve.Slices) {
					var heightForceCalculation = (slice.BottomLeft.Y + slice.BottomRight.Y) / 2;
					var middleOfSlice = (slice.BottomLeft.X + slice.BottomRight.X) / 2;
					var heightSurfaceLine = geometryPointString.GetZAtX (middleOfSlice);
					if (heightForceCalculation > heightSurfaceLine + delta) {
						return false;
					}
				}
			}
			return true;
		}
		public bool SlicesMustBeFilled ()
		{
			return true;
		}
	}
}
