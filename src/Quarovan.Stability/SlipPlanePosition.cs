namespace Quarovan.Stability
{
    /// <summary>
    /// The level of the automatic Spencer slip plane: the top or the bottom tangent line.
    /// </summary>
    public enum SlipPlanePosition
    {
        High,
        Low
    }
}
