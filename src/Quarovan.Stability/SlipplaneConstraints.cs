namespace Quarovan.Stability
{
    /// <summary>
    /// Constraints a slip plane must meet: minimal depth and length, and the range of its entry point.
    /// </summary>
    public class SlipplaneConstraints
    {
        public double SlipPlaneMinDepth { get; set; }

        public double SlipPlaneMinLength { get; set; }

        public double XEntryMin { get; set; } = double.NaN;

        public double XEntryMax { get; set; } = double.NaN;
    }
}
