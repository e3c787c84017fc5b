/*
 * Rejects candidate single and dual slip circles that do not fit a ground surface polyline, whose
 * points use X and Z while circle centres use X and Y. IsValid runs three checks in order on each
 * circle kind: a centre lying lower than an exit point, a centre beneath the surface, and a circle
 * reaching past either end of the surface. The first check that hits returns false. Curves of any
 * other type skip all checks and are accepted. The surface is given once to the constructor and
 * read by every check.
 */
using Quarovan.Geometry;

namespace Quarovan.Stability.Calculation2
{
    class SlidingCurveWithGeometryValidator : ISlidingCurveValidator
    {
        private GeometryPointString surface;

        public SlidingCurveWithGeometryValidator(GeometryPointString surface)
        {
            this.surface = surface;
        }

        #region ISlidingCurveValidator Members

        public bool IsValid(SlidingCurve slidingCurve)
        {
            if (slidingCurve is SlidingCircle)
            {
                SlidingCircle circle = (SlidingCircle)slidingCurve;
                if (CentrePointsBelowExitPoints(circle))
                {
                    return false;
                }
                if (CentrePointsInGeometry(circle))
                {
                    return false;
                }

                if (ExitPointBeyondGeometry(circle.Center, circle.Radius))
                {
                    return false;
                }

            }

            if (slidingCurve is SlidingDualCircle)
            {
                SlidingDualCircle circle = (SlidingDualCircle)slidingCurve;
                if (CentrePointsBelowExitPoints(circle))
                {
                    return false;
                }
                if (CentrePointsInGeometry(circle))
                {
                    return false;
                }

                // Both circles of the dual curve are tested, each with its own radius, and either
                // one reaching past a surface end rejects the curve.
                if (ExitPointBeyondGeometry(circle.ActiveCircle, circle.ActiveRadius) ||
                    ExitPointBeyondGeometry(circle.PassiveCircle, circle.PassiveRadius))
                {
                    return false;
                }

            }

            // Reached when no check failed, or when the curve is neither a SlidingCircle nor a
            // SlidingDualCircle.
            return true;
        }


        public bool SlicesMustBeFilled()
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Squared distances are compared, so no square root is needed. Example: centre (0, 10) and
        /// first point (3, 6) give 9 + 16 = 25; radius 5 gives 25, which is not greater, so this
        /// end passes, while radius 6 gives 36 and the circle is reported as beyond.
        /// </summary>
        private bool ExitPointBeyondGeometry(Quarovan.Mathematics.Point2D point,double radius)
        {
            // An empty surface counts as beyond, so every circle is then rejected.
            if (surface.Points.Count == 0)
            {
                return true;
            }
            double distanceToFirstPoint, distanceToLastPoint;

            distanceToFirstPoint = (point.X - surface.Points[0].X);
            distanceToFirstPoint = distanceToFirstPoint * distanceToFirstPoint;

            distanceToFirstPoint = distanceToFirstPoint + (point.Y - surface.Points[0].Z) * (point.Y - surface.Points[0].Z);
            if (radius * radius > distanceToFirstPoint)
            {
                return true;
            }

            distanceToLastPoint = (point.X - surface.Points[surface.Points.Count - 1].X);
            distanceToLastPoint = distanceToLastPoint * distanceToLastPoint;
            
            distanceToLastPoint = distanceToLastPoint + (point.Y - surface.Points[surface.Points.Count - 1].Z) * (point.Y - surface.Points[surface.Points.Count - 1].Z);
            if (radius * radius > distanceToLastPoint)
            {
                return true;
            }
            return false;
        }

        #region private function for cylindrical failure
        private bool CentrePointsBelowExitPoints(SlidingCircle slidingCircle)
        {
            if (slidingCircle.Center.Y < slidingCircle.LeftPoint.Z)
            {
                return true;
            }

            if (slidingCircle.Center.Y < slidingCircle.RightPoint.Z)
            {
                return true;
            }

            return false;
        }

        private bool CentrePointsBelowExitPoints(SlidingDualCircle slidingCurve)
        {

            // Only the active centre is compared with the left point and only the passive centre
            // with the right point.
            if (slidingCurve.ActiveCircle.Y < slidingCurve.LeftPoint.Z)
            {
                return true;
            }

            if (slidingCurve.PassiveCircle.Y < slidingCurve.RightPoint.Z)
            {
                return true;
            }

            return false;
        }

        private bool CentrePointsInGeometry(SlidingDualCircle slidingCurve)
        {

            // The surface height at the centre's X is compared with the centre's Y; a surface
            // above the centre means the centre lies inside the ground.
            double helpdouble = surface.GetZAtX(slidingCurve.ActiveCircle.X);
            if (helpdouble > slidingCurve.ActiveCircle.Y)
            {
                return true;
            }

            helpdouble = surface.GetZAtX(slidingCurve.PassiveCircle.X);
            if (helpdouble > slidingCurve.PassiveCircle.Y)
            {
                return true;
            }

            return false;
        }


        private bool CentrePointsInGeometry(SlidingCircle slidingCircle)
        {

            double helpdouble = surface.GetZAtX(slidingCircle.Center.X);
            if (helpdouble > slidingCircle.Center.Y)
            {
                return true;
            }
            return false;

        }
        #endregion
    }
}
