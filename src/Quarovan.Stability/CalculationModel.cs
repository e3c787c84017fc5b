namespace Quarovan.Stability
{
    /// <summary>
    /// The calculation model of the stability calculation.
    /// </summary>
    public enum CalculationModel
    {
        Rigid
    }
}
