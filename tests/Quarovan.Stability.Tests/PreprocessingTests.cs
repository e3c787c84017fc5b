using System;
using Quarovan.Geotechnics.Soils;
using Xunit;

namespace Quarovan.Stability.Tests
{
    /// <summary>
    /// The stresses, pore pressures and strengths that the preprocessing gives the slices of the example dike.
    /// At x = 60 (polder) the clay lies from 0 to -4 (unit weight 15), the phreatic level is -0.5 and the head in the
    /// sand is 4.5 - 0.025 x.
    /// </summary>
    public class PreprocessingTests
    {
        private const double GammaWater = 9.81;

        [Theory]
        [InlineData(-2.0, GammaWater * 1.5)]
        [InlineData(-6.0, GammaWater * (3.0 + 6))]
        [InlineData(-0.2, 0.0)]
        public void PorePressureComesFromPhreaticLineOrFromHeadOfWaternetLineAbove(double z, double expected)
        {
            var preProcess = Dike.Preprocess(Dike.Create());
            var area = preProcess.GetAreaAtXZ(60, z);
            area.DetermineParameters();

            Assert.Equal(expected, area.PnLinePore, 6);
        }

        [Fact]
        public void SuTableIsInterpolatedOverTheClayBody()
        {
            var model = Dike.Create();
            Soil clay = Dike.Soil(model, "Clay");
            clay.ShearStrengthModel = ShearStrengthModel.SuTable;
            clay.CuTop = 10;
            clay.CuBottom = 30;

            Slice slice = Dike.FilledSlice(model, 60, -2);

            Assert.Equal(20, slice.Cohesion, 6);
            Assert.Equal(0, slice.Phi);
        }

        [Fact]
        public void PopFromPreconsolidationStressGivesUndrainedStrength()
        {
            var model = Dike.Create();
            Soil clay = Dike.Soil(model, "Clay");
            clay.ShearStrengthModel = ShearStrengthModel.ConstantPreOverburdenPressure;
            clay.RatioCuPc = 0.25;
            clay.StrengthIncreaseExponent = 0.8;
            model.SoilProfile.PreconsolidationStresses.Add(new PreConsolidationStress { X = 60, Z = -2, StressValue = 100 });

            Slice slice = Dike.FilledSlice(model, 60, -2);

            double effective = 2 * 15 - 1.5 * GammaWater;
            double pop = 100 - effective;
            Assert.Equal(pop, slice.POP, 6);
            Assert.Equal(effective * 0.25 * Math.Pow(1 + pop / effective, 0.8), slice.Cohesion, 6);
        }

        [Fact]
        public void UnconsolidatedPartOfTemporaryLoadAddsPorePressureBelowPhreaticLine()
        {
            var model = Dike.Create();
            var load = new UniformLoad { XStart = 50, XEnd = 70, Magnitude = 20, LoadType = UniformLoad.LoadTypeEnum.Temporary };
            model.UniformLoads.Add(load);
            model.ConsolidationMatrix.Consolidators.Add(load);
            model.ConsolidationMatrix.GetConsolidationValue(load, Dike.Layer(model, "Clay")).Value = 40;

            Slice belowPhreatic = Dike.FilledSlice(model, 60, -2);
            Slice abovePhreatic = Dike.FilledSlice(model, 60, -0.2);
            Slice inSand = Dike.FilledSlice(model, 60, -6);

            Assert.Equal(0.6 * 20, belowPhreatic.PorePressureDueToDegreeOfConsolidationLoad, 6);
            Assert.Equal(0, abovePhreatic.PorePressureDueToDegreeOfConsolidationLoad, 6);
            Assert.Equal(20, inSand.PorePressureDueToDegreeOfConsolidationLoad, 6);
            Assert.Equal(2 * 15 + 20 - 1.5 * GammaWater - 12, belowPhreatic.EffectiveStress, 6);
        }

        [Fact]
        public void UpliftReducesCohesionAndFrictionOfTheCoverLayer()
        {
            var model = Dike.Create();
            model.MultiplicationFactorsCPhiForUpliftList.Add(new MultiplicationFactorOnCPhiForUplift { UpliftFactor = 1.1, MultiplicationFactor = 1.0 });
            model.MultiplicationFactorsCPhiForUpliftList.Add(new MultiplicationFactorOnCPhiForUplift { UpliftFactor = 0.8, MultiplicationFactor = 0.6 });

            Slice slice = Dike.FilledSlice(model, 60, -2);

            // The column runs from x = 46 to 100; the uplift factor is the weight of the cover over the aquifer pressure.
            Func<double, double> factorAt = x =>
            {
                double uplift = 4 * 15 / (GammaWater * (4.5 - 0.025 * x + 4));
                return 0.6 + 0.4 * (uplift - 0.8) / 0.3;
            };
            double expected = factorAt(46) + (factorAt(100) - factorAt(46)) * (60 - 46) / 54;
            Assert.Equal(4 * expected, slice.Cohesion, 6);
            Assert.Equal(20 * expected, slice.Phi, 6);
        }
    }
}
