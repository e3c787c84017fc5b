namespace Quarovan.Stability.Calculation2.Levenberg
{
    /// <summary>
    /// The settings of the Levenberg-Marquardt search.
    /// </summary>
    public class LevenbergMarquardtOptions
    {
        public int IterationCount { get; set; } = 100;

        /// <summary>
        /// The step of the finite differences, as a part of each parameter's range.
        /// </summary>
        public double Shift { get; set; } = 0.01;

        /// <summary>
        /// The search stops when a step gains less than this.
        /// </summary>
        public double DriftGrant { get; set; } = 0.01;

        public double LambdaLower { get; set; } = 1.0;

        public double LambdaUpper { get; set; } = 4096.0;

        public double LambdaBoost { get; set; } = 4;
    }
}
