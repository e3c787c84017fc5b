// Stand-in for the maker's Quarovan.Geotechnics library: the uplift factor at the top of the highest aquifer,
// total vertical stress there over the pore pressure there.
using System;
using Quarovan.Geotechnics.Soils;

namespace Quarovan.Geotechnics
{
    public class UpliftCalculator
    {
        public SoilProfile2D SoilProfile2D { get; set; }

        public Waternet Waternet { get; set; }

        public double DetermineUpliftPotentialAtXAtTopOfHighestAquiferFromA2DProfile(double x)
        {
            SoilProfile1D profile = SoilProfile2D.GetSoilProfile1D(x);
            double aquiferTop = profile.GetTopLevelOfHighestAquifer();
            double phreatic = Waternet.PhreaticLine.GetZAtX(x);

            double stress = Math.Max(0, phreatic - profile.TopLevel) * Waternet.UnitWeight;
            foreach (var layer in profile.Layers)
            {
                double top = Math.Min(layer.TopLevel, profile.TopLevel);
                double bottom = Math.Max(layer.BottomLevel, aquiferTop);
                if (bottom >= top)
                {
                    continue;
                }
                double wetTop = Math.Min(top, Math.Max(bottom, phreatic));
                stress += (top - wetTop) * layer.Soil.AbovePhreaticLevel + (wetTop - bottom) * layer.Soil.BelowPhreaticLevel;
            }
            return stress / Waternet.GetPorePressure(x, aquiferTop, double.MaxValue, true);
        }
    }
}
