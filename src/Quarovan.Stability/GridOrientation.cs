namespace Quarovan.Stability
{
    /// <summary>
    /// The orientation of the grid of circle centres.
    /// </summary>
    public enum GridOrientation
    {
        ParallelToSlope
    }
}
