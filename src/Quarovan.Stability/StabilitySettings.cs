namespace Quarovan.Stability
{
    /// <summary>
    /// The settings of the stability assessment.
    /// </summary>
    public class StabilitySettings
    {
        /// <summary>
        /// The factor of safety is divided by this model factor.
        /// </summary>
        public double ModelUncertaintyParameter { get; set; } = 1;
    }
}
