using Quarovan.Mathematics;

namespace Quarovan.Stability
{
    /// <summary>
    /// A circular slip surface (Bishop) with the moments of its calculation.
    /// </summary>
    public class SlidingCircle : SlidingCurve
    {
        public Point2D Center { get; set; }

        public double Radius { get; set; }

        public double CircleCenterX
        {
            get { return Center.X; }
        }

        public double SoilMoment { get; set; }

        public double WaterMoment { get; set; }

        public double LoadMoment { get; set; }

        public double DrivingMoment { get; set; }

        public double ResistingMoment { get; set; }

        /// <summary>
        /// The resisting moment of the first iteration.
        /// </summary>
        public double ResistingMomentUniterated { get; set; }
    }
}
