namespace Quarovan.Stability
{
    /// <summary>
    /// A point that all slip circles pass through.
    /// </summary>
    public class SlipCircleFixedPoint
    {
    }
}
