using System.Collections.Generic;
using Quarovan.Mathematics;

namespace Quarovan.Stability
{
    /// <summary>
    /// A free polyline slip surface (Spencer).
    /// </summary>
    public class SlidingPlane : SlidingCurve
    {
        public List<Point2D> SpencerSlipPlane { get; } = new List<Point2D>();
    }
}
