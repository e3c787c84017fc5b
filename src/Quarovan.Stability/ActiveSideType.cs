namespace Quarovan.Stability
{
    /// <summary>
    /// The side of the active circle of an Uplift-Van slip plane.
    /// </summary>
    public enum ActiveSideType
    {
        Left
    }
}
