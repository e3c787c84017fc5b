namespace Quarovan.Stability
{
    /// <summary>
    /// The factor on cohesion and friction that goes with an uplift factor.
    /// </summary>
    public class MultiplicationFactorOnCPhiForUplift
    {
        public double UpliftFactor { get; set; }

        public double MultiplicationFactor { get; set; }
    }
}
