using System;
using Quarovan.Geotechnics.SurfaceLines;

namespace Quarovan.Stability
{
    /// <summary>
    /// A uniform load on the surface between XStart and XEnd.
    /// </summary>
    public class UniformLoad
    {
        public enum LoadTypeEnum
        {
            Permanent,
            Temporary
        }

        public double XStart { get; set; }

        public double XEnd { get; set; }

        /// <summary>
        /// The load per m2.
        /// </summary>
        public double Magnitude { get; set; }

        public LoadTypeEnum LoadType { get; set; }

        public SurfaceLine2 SurfaceLine2 { get; set; }

        /// <summary>
        /// The driving moment about xCenter of the part of the load between xStart and xEnd
        /// (positive for load left of xCenter).
        /// </summary>
        public double GetMomentRoundX(double xCenter, double xStart, double xEnd)
        {
            double left = Math.Max(XStart, xStart);
            double right = Math.Min(XEnd, xEnd);
            if (right <= left)
            {
                return 0;
            }
            return Magnitude * (right - left) * (xCenter - 0.5 * (left + right));
        }
    }
}
