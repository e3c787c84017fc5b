namespace Quarovan.Stability
{
    /// <summary>
    /// The stability method; PiezometricLine is Uplift-Van.
    /// </summary>
    public enum ModelOptions
    {
        PiezometricLine,
        Bishop,
        BishopBeaufort,
        Spencer
    }
}
