namespace Quarovan.Stability
{
    /// <summary>
    /// The method of the assessment of the inward stability of a dike location.
    /// </summary>
    public enum StabilityMethod
    {
        Bishop,
        Spencer,
        UpliftVan,
        SpencerUpliftVan
    }
}
