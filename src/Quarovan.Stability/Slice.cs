using System;
using Quarovan.Mathematics;

namespace Quarovan.Stability
{
    /// <summary>
    /// A vertical slice of the soil above a slip surface. Its geometry follows from its four corners; the stresses,
    /// pore pressures and forces are filled in by the calculation. Slices are ordered from left to right.
    /// </summary>
    public class Slice : IComparable<Slice>
    {
        private const double CDegreeToRad = Math.PI / 180;

        /// <summary>
        /// Effective normal force on the bottom (Spencer).
        /// </summary>
        private double resultantNorm;

        #region Corners

        public Point2D TopLeft { get; } = new Point2D(0, 0);

        public Point2D TopRight { get; } = new Point2D(0, 0);

        public Point2D BottomLeft { get; } = new Point2D(0, 0);

        public Point2D BottomRight { get; } = new Point2D(0, 0);

        #endregion

        #region Geometry

        public double Width
        {
            get { return TopRight.X - TopLeft.X; }
        }

        public double XCenter
        {
            get { return 0.5 * (TopLeft.X + TopRight.X); }
        }

        public double ZCenterTop
        {
            get { return 0.5 * (TopLeft.Y + TopRight.Y); }
        }

        public double ZCenterBottom
        {
            get { return 0.5 * (BottomLeft.Y + BottomRight.Y); }
        }

        /// <summary>
        /// The length of the bottom.
        /// </summary>
        public double ArcLength
        {
            get { return Math.Sqrt(Width * Width + Math.Pow(BottomRight.Y - BottomLeft.Y, 2)); }
        }

        /// <summary>
        /// The slope of the bottom in radians, positive when rising to the right.
        /// </summary>
        public double BottomAngle
        {
            get { return Math.Atan2(BottomRight.Y - BottomLeft.Y, Width); }
        }

        /// <summary>
        /// The slope of the top in radians, positive when rising to the right.
        /// </summary>
        public double TopAngle
        {
            get { return Math.Atan2(TopRight.Y - TopLeft.Y, Width); }
        }

        #endregion

        #region Soil and water

        public double Cohesion { get; set; }

        /// <summary>
        /// Friction angle in degrees.
        /// </summary>
        public double Phi { get; set; }

        public double Dilatancy { get; set; }

        public double POP { get; set; }

        public double OCR { get; set; }

        public double PGrens { get; set; }

        public double Weight { get; set; }

        public double ExternalLoad { get; set; }

        public double SigmaSoilQuake { get; set; }

        public double SoilStress { get; set; }

        public double LoadStress { get; set; }

        public double TotalStress { get; set; }

        public double EffectiveStress { get; set; }

        public double NormalStress { get; set; }

        public double ShearStress { get; set; }

        public double PoreOnSurface { get; set; }

        public double HPoreOnSurface { get; set; }

        public double VPoreOnSurface { get; set; }

        public double HydrostaticPorePressure { get; set; }

        public double PiezometricPorePressure { get; set; }

        public double DegreeofConsolidationPorePressure { get; set; }

        public double PorePressureDueToDegreeOfConsolidationLoad { get; set; }

        public double ExcessPorePressure { get; set; }

        public double TotalPorePressure { get; set; }

        #endregion

        #region Spencer

        public double LeftForce { get; set; }

        public double LeftForceAngle { get; set; }

        public double LeftForceY { get; set; }

        public double RightForce { get; set; }

        public double RightForceAngle { get; set; }

        public double RightForceY { get; set; }

        /// <summary>
        /// The angle of the interslice forces, along (cos, -sin).
        /// </summary>
        public double ResultantAngle { get; set; }

        /// <summary>
        /// The change of the interslice force over the slice.
        /// </summary>
        public double ResultantForce { get; private set; }

        /// <summary>
        /// The clockwise moment about the centre of the bottom of the forces other than the interslice forces.
        /// </summary>
        public double ResultantMoment { get; private set; }

        /// <summary>
        /// The factor of safety of the current iteration.
        /// </summary>
        public double TmpSafety { get; set; }

        /// <summary>
        /// Determines the effective normal force on the bottom from the equilibrium perpendicular to the interslice forces.
        /// </summary>
        public void DetermineResultantNorm()
        {
            double d = ResultantAngle;
            double t = BottomAngle + d;
            double tanPhi = Math.Tan(Phi * CDegreeToRad);
            double verticalLoad = VPoreOnSurface - TotalWeight();
            double porePressureForce = TotalPorePressure * ArcLength;
            resultantNorm = (-(HPoreOnSurface * Math.Sin(d) + verticalLoad * Math.Cos(d)) - porePressureForce * Math.Cos(t)
                             + Cohesion * ArcLength / TmpSafety * Math.Sin(t))
                            / (Math.Cos(t) - tanPhi / TmpSafety * Math.Sin(t));
        }

        /// <summary>
        /// Determines the change of the interslice force from the equilibrium along the interslice forces.
        /// </summary>
        public void DetermineResultantForce()
        {
            double d = ResultantAngle;
            double t = BottomAngle + d;
            double shearForce = (Cohesion * ArcLength + resultantNorm * Math.Tan(Phi * CDegreeToRad)) / TmpSafety;
            ResultantForce = HPoreOnSurface * Math.Cos(d) - (VPoreOnSurface - TotalWeight()) * Math.Sin(d)
                             - (resultantNorm + TotalPorePressure * ArcLength) * Math.Sin(t) - shearForce * Math.Cos(t);
        }

        public void DetermineResultantMoment()
        {
            ResultantMoment = HPoreOnSurface * (ZCenterTop - ZCenterBottom);
        }

        /// <summary>
        /// Determines the interslice force on the right side and its point of application from the one on the left side.
        /// </summary>
        public void DetermineInterSliceForces()
        {
            RightForceAngle = ResultantAngle;
            RightForce = LeftForce * Math.Cos(LeftForceAngle - RightForceAngle) + ResultantForce * Math.Cos(ResultantAngle - RightForceAngle);
            double rightHorizontal = RightForce * Math.Cos(RightForceAngle);
            if (Math.Abs(rightHorizontal) < 1e-10)
            {
                RightForceY = BottomRight.Y;
                return;
            }
            double leftMoment = LeftForce * Math.Cos(LeftForceAngle) * (LeftForceY - ZCenterBottom - Math.Tan(LeftForceAngle) * Width / 2);
            RightForceY = ZCenterBottom - Math.Tan(RightForceAngle) * Width / 2 + (ResultantMoment + leftMoment) / rightHorizontal;
        }

        private double TotalWeight()
        {
            return Weight + ExternalLoad + SigmaSoilQuake * Width;
        }

        #endregion

        public int CompareTo(Slice other)
        {
            return TopLeft.X.CompareTo(other.TopLeft.X);
        }
    }
}
