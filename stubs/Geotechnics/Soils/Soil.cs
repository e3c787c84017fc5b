// Stand-in for the maker's Quarovan.Geotechnics library: the parameters of a soil.
namespace Quarovan.Geotechnics.Soils
{
    public enum ShearStrengthModel
    {
        MohrCoulomb,
        SuTable,
        ConstantPreOverburdenPressure
    }

    public class Soil
    {
        public string Name { get; set; }

        public double AbovePhreaticLevel { get; set; }

        public double BelowPhreaticLevel { get; set; }

        public double Cohesion { get; set; }

        public double FrictionAngle { get; set; }

        public DilatancyType DilatancyType { get; set; }

        public ShearStrengthModel ShearStrengthModel { get; set; }

        public bool UsePop { get; set; }

        public double POP { get; set; }

        public double OCR { get; set; }

        public double CuTop { get; set; }

        public double CuBottom { get; set; }

        public double RatioCuPc { get; set; }

        public double StrengthIncreaseExponent { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
