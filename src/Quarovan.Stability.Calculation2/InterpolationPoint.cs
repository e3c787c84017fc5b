namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// A corner point of an interpolation area with the stresses and pore pressures there.
    /// </summary>
    public class InterpolationPoint
    {
        public InterpolationPoint()
        {
        }

        public InterpolationPoint(InterpolationPoint source)
        {
            XCoordinate = source.XCoordinate;
            CopyStressdata(source);
        }

        public double XCoordinate { get; set; }

        public double ZCoordinate { get; set; }

        public double SoilStress { get; set; }

        public double TotalStress { get; set; }

        public double EffectiveStress { get; set; }

        public double PreLoadStress { get; set; }

        /// <summary>
        /// Pore pressure from the phreatic line and the waternet lines.
        /// </summary>
        public double PnLinePore { get; set; }

        public double AanpasPore { get; set; }

        public double PorePressureDueToDegreeofConsolidationLoad { get; set; }

        public double TotalPore { get; set; }

        public double SuMeasured { get; set; }

        /// <summary>
        /// Copies everything but the x coordinate from the source point.
        /// </summary>
        public void CopyStressdata(InterpolationPoint source)
        {
            ZCoordinate = source.ZCoordinate;
            SoilStress = source.SoilStress;
            TotalStress = source.TotalStress;
            EffectiveStress = source.EffectiveStress;
            PreLoadStress = source.PreLoadStress;
            PnLinePore = source.PnLinePore;
            AanpasPore = source.AanpasPore;
            PorePressureDueToDegreeofConsolidationLoad = source.PorePressureDueToDegreeofConsolidationLoad;
            TotalPore = source.TotalPore;
            SuMeasured = source.SuMeasured;
        }
    }
}
