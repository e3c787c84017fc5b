namespace Quarovan.Stability
{
    /// <summary>
    /// The definition of the Bishop slip circles: the grid of centres and the tangent lines.
    /// </summary>
    public class SlipCircle
    {
        public SlipCircleGrid SlipCircleGrid { get; } = new SlipCircleGrid();

        public SlipCircleTangentLine SlipCircleTangentLine { get; } = new SlipCircleTangentLine();

        public SlipCircleFixedPoint SlipCircleFixedPoint { get; } = new SlipCircleFixedPoint();

        /// <summary>
        /// Whether the tangent lines are fixed (automatic): the Uplift-Van grid moves do not shift them.
        /// </summary>
        public bool Auto { get; set; }
    }
}
