namespace Quarovan.Stability
{
    /// <summary>
    /// The definition of the Uplift-Van slip planes: a grid for each circle and the tangent lines of the horizontal part.
    /// </summary>
    public class SlipPlaneUpliftVan
    {
        public SlipCircleGrid SlipPlaneLeftGrid { get; } = new SlipCircleGrid();

        public SlipCircleGrid SlipPlaneRightGrid { get; } = new SlipCircleGrid();

        public SlipCircleTangentLine SlipPlaneTangentLine { get; } = new SlipCircleTangentLine();

        public ActiveSideType ActiveSide { get; set; }
    }
}
