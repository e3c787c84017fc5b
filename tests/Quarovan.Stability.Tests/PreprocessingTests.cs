/*
 * Runs the preprocessing on the example dike, with each test changing one soil, stress or load
 * setting of a fresh model. It checks the pore pressure, POP, effective stress, cohesion and
 * friction it gives at x = 60 against values worked by hand from the layer data in the class
 * summary. Dike.Preprocess gives the preprocessing itself, and Dike.FilledSlice gives a 0.2 m
 * slice filled by interpolation from it. AddUpliftTable fills the table of uplift factor and
 * multiplication factor pairs that the uplift tests use.
 */
using System;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Mathematics;
using Quarovan.Stability.Example;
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
        /// <summary>
        /// The unit weight of water that every expected value is worked with.
        /// </summary>
        private const double GammaWater = 9.81;

        /// <summary>
        /// At -2 the phreatic level of -0.5 lies 1.5 above; at -6 in the sand the head is 4.5 -
        /// 0.025 * 60 = 3.0, so there are 9 m of water; at -0.2, above the phreatic level, there is
        /// no pore pressure.
        /// </summary>
        [Theory]
        [InlineData(-2.0, GammaWater * 1.5)]
        [InlineData(-6.0, GammaWater * (3.0 + 6))]
        [InlineData(-0.2, 0.0)]
        public void PorePressureComesFromPhreaticLineOrFromHeadOfWaternetLineAbove(double z, double expected)
        {
            var preProcess = Dike.Preprocess(Dike.Create());
            var area = preProcess.GetAreaAtXZ(60, z);
            // DetermineParameters fills the area before PnLinePore is read.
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

            // z = -2 lies halfway down the clay from 0 to -4, so Su lies halfway between 10 and
            // 30.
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
            // a point outside the profile is reported and left out
            model.SoilProfile.PreconsolidationStresses.Add(new PreConsolidationStress { X = 150, Z = -2, StressValue = 300 });

            Slice slice = Dike.FilledSlice(model, 60, -2);

            // Two metres of clay at 15 weigh 30; minus 1.5 m of water (14.715) that gives 15.285,
            // so POP = 84.715 and cohesion = 15.285 * 0.25 * (1 + 84.715 / 15.285)^0.8.
            double effective = 2 * 15 - 1.5 * GammaWater;
            double pop = 100 - effective;
            Assert.Equal(pop, slice.POP, 6);
            Assert.Equal(effective * 0.25 * Math.Pow(1 + pop / effective, 0.8), slice.Cohesion, 6);
        }

        [Fact]
        public void ColumnWithoutPopOfItsOwnTakesThatOfTheNearestPreconsolidationStress()
        {
            // The point at x = 40 is nearer to the slice at x = 60; putting the farther point at x
            // = 28 before it in the list must leave the cohesion unchanged.
            Func<bool, double> cohesion = farPointFirst =>
            {
                var model = Dike.Create();
                Soil clay = Dike.Soil(model, "Clay");
                clay.ShearStrengthModel = ShearStrengthModel.ConstantPreOverburdenPressure;
                clay.RatioCuPc = 0.25;
                clay.StrengthIncreaseExponent = 0.8;
                // both points lie in the dike clay, which the polder columns do not hold
                if (farPointFirst)
                {
                    model.SoilProfile.PreconsolidationStresses.Add(new PreConsolidationStress { X = 28, Z = 2, StressValue = 200 });
                }
                model.SoilProfile.PreconsolidationStresses.Add(new PreConsolidationStress { X = 40, Z = 1, StressValue = 100 });
                return Dike.FilledSlice(model, 60, -2).Cohesion;
            };

            Assert.Equal(cohesion(false), cohesion(true), 6);
        }

        [Fact]
        public void UpdatedPreprocessingStartsAfresh()
        {
            var model = Dike.Create();
            var stress = new PreConsolidationStress { X = 60, Z = -2, StressValue = 100 };
            model.SoilProfile.PreconsolidationStresses.Add(stress);
            var preProcess = Dike.Preprocess(model);

            stress.StressValue = 150;
            // After the change, UpdatePreprocessing must match a preprocessing built anew from the
            // model in changing points, columns and POP; points or columns kept from the first run
            // would change the counts.
            preProcess.UpdatePreprocessing();

            var fresh = Dike.Preprocess(model);
            Assert.Equal(fresh.ChangingPoints.Count, preProcess.ChangingPoints.Count);
            Assert.Equal(fresh.InterpolationColumns.Count, preProcess.InterpolationColumns.Count);
            Assert.Equal(fresh.GetAreaAtXZ(60, -2).POP, preProcess.GetAreaAtXZ(60, -2).POP, 6);
        }

        [Fact]
        public void UnconsolidatedPartOfTemporaryLoadAddsPorePressureBelowPhreaticLine()
        {
            var model = Dike.Create();
            var load = new UniformLoad { XStart = 50, XEnd = 70, Magnitude = 20, LoadType = UniformLoad.LoadTypeEnum.Temporary };
            model.UniformLoads.Add(load);
            model.ConsolidationMatrix.Consolidators.Add(load);
            // 40 percent of the load is consolidated in the clay, so 60 percent of it, 12, remains
            // as pore pressure there.
            model.ConsolidationMatrix.GetConsolidationValue(load, Dike.Layer(model, "Clay")).Value = 40;

            Slice belowPhreatic = Dike.FilledSlice(model, 60, -2);
            Slice abovePhreatic = Dike.FilledSlice(model, 60, -0.2);
            Slice inSand = Dike.FilledSlice(model, 60, -6);

            Assert.Equal(0.6 * 20, belowPhreatic.PorePressureDueToDegreeOfConsolidationLoad, 6);
            Assert.Equal(0, abovePhreatic.PorePressureDueToDegreeOfConsolidationLoad, 6);
            // No consolidation value is set for the sand, and the whole load of 20 is expected
            // there.
            Assert.Equal(20, inSand.PorePressureDueToDegreeOfConsolidationLoad, 6);
            // 30 of clay plus 20 of load, minus 14.715 of water and 12 of load pore pressure,
            // gives 23.285.
            Assert.Equal(2 * 15 + 20 - 1.5 * GammaWater - 12, belowPhreatic.EffectiveStress, 6);
        }

        [Fact]
        public void UpliftReducesCohesionAndFrictionOfTheCoverLayer()
        {
            var model = Dike.Create();
            // Uplift factor 1.1 maps to multiplication factor 1.0, and 0.8 maps to 0.6.
            AddUpliftTable(model, 1.1, 1.0, 0.8, 0.6);

            Slice slice = Dike.FilledSlice(model, 60, -2);

            // The column runs from x = 46 to 100; the uplift factor is the weight of the cover over the aquifer pressure.
            Func<double, double> factorAt = x =>
            {
                // The cover weighs 4 * 15 = 60; at x = 46 the head is 3.35, so the uplift factor
                // is 60 / (9.81 * 7.35) ≈ 0.832 and the factor ≈ 0.643; at x = 100 these are about
                // 1.019 and 0.893.
                double uplift = 4 * 15 / (GammaWater * (4.5 - 0.025 * x + 4));
                return 0.6 + 0.4 * (uplift - 0.8) / 0.3;
            };
            // At x = 60 this interpolates to 0.643 + 0.249 * 14 / 54 ≈ 0.708, which multiplies the
            // clay's cohesion of 4 and friction of 20.
            double expected = factorAt(46) + (factorAt(100) - factorAt(46)) * (60 - 46) / 54;
            Assert.Equal(4 * expected, slice.Cohesion, 6);
            Assert.Equal(20 * expected, slice.Phi, 6);

            // without the dike top at the polder side every column is reduced where the cover is thin
            model.SurfaceLine2.CharacteristicPoints.SetGeometryPoint(CharacteristicPointType.DikeTopAtPolder, null);
            Assert.Equal(4 * expected, Dike.FilledSlice(model, 60, -2).Cohesion, 6);
        }

        [Fact]
        public void SplittingALayerAlongAVerticalKeepsTheUpliftReductionAndTheFactorOfSafety()
        {
            Func<bool, StabilityModel> create = split =>
            {
                var model = Dike.Create();
                // These are the same pairs as in the uplift test, given in the other order.
                AddUpliftTable(model, 0.8, 0.6, 1.1, 1.0);
                if (split)
                {
                    SoilLayer2D clay = Dike.Layer(model, "Clay");
                    clay.GeometrySurface.OuterLoop.Points.Clear();
                    // The clay outline is redrawn to end at x = 70, and a second layer of the same
                    // soil covers 70 to 100.
                    ExampleDike.AddPoints(clay.GeometrySurface.OuterLoop, 0, 0, 20, 0, 46, 0, 70, 0, 70, -4, 0, -4);
                    var polderClay = new SoilLayer2D { Soil = clay.Soil };
                    ExampleDike.AddPoints(polderClay.GeometrySurface.OuterLoop, 70, 0, 100, 0, 100, -4, 70, -4);
                    model.SoilProfile.Surfaces.Add(polderClay);
                }
                // PiezometricLine makes Dike.Factor calculate the dual circle below as Uplift-Van.
                model.ModelOption = ModelOptions.PiezometricLine;
                return model;
            };
            Func<StabilityModel, double> factor = model => Dike.Factor(model, new SlidingDualCircle
                {
                    ActiveCircle = new Point2D(44, 10), PassiveCircle = new Point2D(74, 4), TangentLine = -3.5, LeftCircleIsActive = true
                });

            // The same soil on both sides: only the linear interpolation over a column, which the new edge at x = 70
            // shortens, may differ a little; counting the clay twice at the edge doubles the uplift factor there.
            Assert.Equal(Dike.FilledSlice(create(false), 69, -2).Cohesion, Dike.FilledSlice(create(true), 69, -2).Cohesion, 0.1);
            Assert.Equal(Dike.FilledSlice(create(false), 71, -2).Cohesion, Dike.FilledSlice(create(true), 71, -2).Cohesion, 0.1);
            Assert.Equal(factor(create(false)), factor(create(true)), 0.02);
        }

        [Fact]
        public void UpliftFactorOnAnInnerTableValueTakesItsMultiplicationFactor()
        {
            var model = Dike.Create();
            var upliftCalculator = new UpliftCalculator { SoilProfile2D = model.SoilProfile, Waternet = model.GeotechnicsData.CurrentWaternet };
            // The polder column runs from x = 46 to 100; the table holds the uplift factors at both its edges.
            AddUpliftTable(model, 0.5, 0.5, upliftCalculator.DetermineUpliftPotentialAtXAtTopOfHighestAquiferFromA2DProfile(46), 0.7,
                           upliftCalculator.DetermineUpliftPotentialAtXAtTopOfHighestAquiferFromA2DProfile(100), 0.9, 1.5, 1.0);

            // The table gives 0.7 at the column's left edge and 0.9 at its right, with the pairs
            // at 0.5 and 1.5 beyond both, so x = 60 gets 0.7 + 0.2 * 14 / 54 ≈ 0.752 and a
            // cohesion ≈ 3.007.
            Slice slice = Dike.FilledSlice(model, 60, -2);

            Assert.Equal(4 * (0.7 + 0.2 * (60 - 46) / 54), slice.Cohesion, 6);
        }

        /// <summary>
        /// Adds uplift factor, multiplication factor pairs to the model's table.
        /// </summary>
        private static void AddUpliftTable(StabilityModel model, params double[] pairs)
        {
            // Pairs are read two at a time in the given order; an odd count makes the last read
            // throw IndexOutOfRangeException.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                model.MultiplicationFactorsCPhiForUpliftList.Add(new MultiplicationFactorOnCPhiForUplift { UpliftFactor = pairs[i], MultiplicationFactor = pairs[i + 1] });
            }
        }
    }
}
