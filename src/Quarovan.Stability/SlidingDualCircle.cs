using Quarovan.Mathematics;

namespace Quarovan.Stability
{
    /// <summary>
    /// An Uplift-Van slip surface: an active and a passive circle touching the same horizontal tangent line,
    /// joined by the part of that line between their centres.
    /// </summary>
    public class SlidingDualCircle : SlidingCurve
    {
        public Point2D ActiveCircle { get; set; } = new Point2D(0, 0);

        public Point2D PassiveCircle { get; set; } = new Point2D(0, 0);

        /// <summary>
        /// The level of the horizontal part.
        /// </summary>
        public double TangentLine { get; set; }

        public bool LeftCircleIsActive { get; set; }

        /// <summary>
        /// Whether the curve ends in straight wedge parts instead of circle parts; not used.
        /// </summary>
        public bool HasWig
        {
            get { return false; }
        }

        public double ActiveCircleCenterX
        {
            get { return ActiveCircle.X; }
        }

        public double PassiveCircleCenterX
        {
            get { return PassiveCircle.X; }
        }

        /// <summary>
        /// The radius of the active circle, from its centre down to the tangent line.
        /// </summary>
        public double ActiveRadius
        {
            get { return ActiveCircle.Y - TangentLine; }
            set { ActiveCircle.Y = TangentLine + value; }
        }

        /// <summary>
        /// The radius of the passive circle, from its centre down to the tangent line.
        /// </summary>
        public double PassiveRadius
        {
            get { return PassiveCircle.Y - TangentLine; }
            set { PassiveCircle.Y = TangentLine + value; }
        }

        /// <summary>
        /// The last slice of the left circle part.
        /// </summary>
        public int LeftNumber { get; private set; }

        /// <summary>
        /// The first slice of the right circle part.
        /// </summary>
        public int RightNumber { get; private set; }

        public double ActiveForce { get; set; }

        public double ActiveForce0 { get; set; }

        public double PassiveForce { get; set; }

        public double PassiveForce0 { get; set; }

        public double HorizontalForce { get; set; }

        public double HorizontalForce0 { get; set; }

        public double DrivingMomentActive { get; set; }

        public double DrivingMomentPassive { get; set; }

        public double ResistingMomentActive { get; set; }

        public double ResistingMomentPassive { get; set; }

        /// <summary>
        /// The slices left of the left centre form the left circle part, those right of the right centre the right one;
        /// the slices in between lie on the tangent line.
        /// </summary>
        public override void SetSliceIndices()
        {
            double leftCentreX = System.Math.Min(ActiveCircle.X, PassiveCircle.X);
            double rightCentreX = System.Math.Max(ActiveCircle.X, PassiveCircle.X);
            LeftNumber = Slices.FindLastIndex(s => s.XCenter < leftCentreX);
            RightNumber = Slices.FindIndex(s => s.XCenter > rightCentreX);
        }
    }
}
