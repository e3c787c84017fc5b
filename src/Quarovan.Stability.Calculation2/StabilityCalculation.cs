/*
 * RunCalculation turns a stability model into a safety result. It first builds a sliding-curve
 * calculation from the model option and fills a preprocessing object with soil, stress, waternet,
 * surface line, load and constraint data. It then takes a search processor chosen by search
 * algorithm and model option, attaches validators and the calculation, and either evaluates a
 * given minimum curve or searches for a new one. The found curve is written back to the model's
 * MinimumSafetyCurve. Failures are logged and reported as CalculationResult.Error rather than
 * thrown. A separate helper writes the slice data of a curve to a text file as fixed-width tables.
 */
using System;
using System.IO;
using System.Linq;

using Quarovan.Standard.Calculate;
using Quarovan.Standard;
using Quarovan.Standard.Language;
using Quarovan.Standard.Logging;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Geotechnics.Soils;


namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Runs a stability calculation for a stability model.
    /// </summary>
    public class StabilityCalculation : Calculation
    {
       /// <summary>
       /// Because this is a const, changing it takes effect only after a rebuild.
       /// </summary>
       private const bool dump = false; // Dump more information of the minimum circle in a txt-file.
                                       // Only for developers.

        /// <summary>
        /// Run a calculation.
        /// The various calculation types (bishop, uplift van) are selected
        /// by the model option of the stability model.
        /// </summary>
        /// <param name="stabilityModel">Contains all information</param>
        public CalculationResult RunCalculation(StabilityModel stabilityModel)
        {
            // Any exception raised during setup, search or validation is caught below and turned
            // into a logged Error result, so callers get a result value instead of an exception
            // from this method.
            try
            {
                // The calculation is chosen before any preprocessing. An unsupported model option
                // throws NotImplementedException here, and that exception's message is the option
                // name that gets logged.
                SlidingCurveCalculation stabilityCalculation = GetStabilityCalculation(stabilityModel.ModelOption);

                PreProcesStabilityCalculation preProcessStabilityCalculation = new PreProcesStabilityCalculation();

                preProcessStabilityCalculation.SetSoilProfile2D(stabilityModel.SoilProfile);
                preProcessStabilityCalculation.SetPreConsolidationStress(stabilityModel.SoilProfile.PreconsolidationStresses);
                preProcessStabilityCalculation.SetMultiplicationFactorOnCPhi(stabilityModel.MultiplicationFactorsCPhiForUpliftList);
                preProcessStabilityCalculation.PreconsolidationStressModelFactor = stabilityModel.PreconsolidationStressModelFactor;
                // This call sits just before CurrentWaternet is read. Keep that order so the
                // waternet passed on is read after the model's automatic definitions are updated.
                stabilityModel.UpdateAutomaticDefinitions();
                preProcessStabilityCalculation.SetWaternet(stabilityModel.GeotechnicsData.CurrentWaternet);
            
                preProcessStabilityCalculation.SetSurfaceLine(stabilityModel.SurfaceLine2);
                preProcessStabilityCalculation.SetDegreeOfConsolidationLoads(stabilityModel.ConsolidationMatrix);         
                preProcessStabilityCalculation.SetUniformLoads(stabilityModel.UniformLoads);
                // When the model supplies no uniform loads, a default permanent load spanning the
                // dike crest is added. If either crest point is undefined, GetUniformLoad returns
                // null and no load is added.
                if (preProcessStabilityCalculation.UniformLoads.Count == 0)
                {
                    var uniformLoad = GetUniformLoad(stabilityModel.SurfaceLine2);
                    if (uniformLoad != null)
                    {
                        preProcessStabilityCalculation.UniformLoads.Add(uniformLoad);
                    }
                }

                preProcessStabilityCalculation.SetSlipPlaneConstraints(stabilityModel.SlipPlaneConstraints);
                // This runs only after every setter above, so preprocessing sees the full set of
                // inputs before the calculation receives it on the next line.
                preProcessStabilityCalculation.StartPreProcessing();

                stabilityCalculation.PreProcessCalculation = preProcessStabilityCalculation;
                // Surface, phreatic line and water unit weight are all taken from the same surface
                // line and current waternet that were given to preprocessing, so the calculation
                // and preprocessing work on matching data.
                stabilityCalculation.Surface = stabilityModel.SurfaceLine2.Geometry;
                stabilityCalculation.Freaticline = stabilityModel.GeotechnicsData.CurrentWaternet.PhreaticLine;
                stabilityCalculation.GammaWater = stabilityModel.GeotechnicsData.CurrentWaternet.UnitWeight;
                
                // Initialize calculator with model options
                SlidingCurvesProcessor slidingCurveProcessor = GetSlidingCurvesCalculator(stabilityModel);
                // The processor is initialized from the model before validators and the
                // calculation are attached to it.
                slidingCurveProcessor.Initialize(stabilityModel);

                // Seven validators are registered. They cover slip-plane constraints, model
                // checks, geometry, forbidden lines, ascending shape, smoothness between slices,
                // and staying below the surface line; candidate curves are checked against them.
                slidingCurveProcessor.SlidingCurveValidators.Add(new SlidingCurveValidator(stabilityModel.SlipPlaneConstraints));
                slidingCurveProcessor.SlidingCurveValidators.Add(new StabilityModelSlidingCurveValidator(stabilityModel));
                slidingCurveProcessor.SlidingCurveValidators.Add(new SlidingCurveWithGeometryValidator(stabilityModel.SurfaceLine2.Geometry));
                slidingCurveProcessor.SlidingCurveValidators.Add(new IntersectsForbiddenLineValidation(stabilityModel.ForbiddenLinesList));
                slidingCurveProcessor.SlidingCurveValidators.Add(new AscendingSlidingPlaneValidator());
                slidingCurveProcessor.SlidingCurveValidators.Add(new SmoothSlidingPlaneValidator(stabilityModel.MaxAllowedAngleBetweenSlices, stabilityModel.RequiredForcePointsInSlices));
                slidingCurveProcessor.SlidingCurveValidators.Add(new SlidingPlaneBelowSurfaceLineValidator(stabilityModel.SurfaceLine2.Geometry ));

                // The processor uses this calculation, which already holds the finished
                // preprocessing, to compute safety factors for candidate curves.
                slidingCurveProcessor.Calculation = stabilityCalculation;

                // With OnlyMinimumSafetyCurve set and a curve present, the search is skipped and
                // only that curve is evaluated, leaving MinimumSafetyCurve as it was. In every
                // other case the search result replaces it, and that result may be null.
                if (stabilityModel.OnlyMinimumSafetyCurve && stabilityModel.MinimumSafetyCurve != null)
                {
                    slidingCurveProcessor.GetSafetyFactor(stabilityModel.MinimumSafetyCurve);
                }
                else
                {
                    stabilityModel.MinimumSafetyCurve = slidingCurveProcessor.Calculate();
                }
               
                // When no curve was obtained, the smoothness validator logs its evaluations, which
                // helps show why candidates were rejected.
                if (stabilityModel.MinimumSafetyCurve == null)
                {
                    foreach (var item in slidingCurveProcessor.SlidingCurveValidators)
                    {
                        if (item is SmoothSlidingPlaneValidator)
                            ((SmoothSlidingPlaneValidator)item).LogEvaluations();

                    }
                }


                // Error is returned only when both conditions hold: no minimum curve and a
                // ResultSlidingCurve safety factor still at Double.MaxValue. For example, a null
                // curve with a result factor of 1.2 still counts as Success.
                if (stabilityModel.MinimumSafetyCurve == null && stabilityModel.ResultSlidingCurve.SafetyFactor == Double.MaxValue)
                {
                    LogMessage logMessage = new LogMessage(LogMessageType.Error, this, LocalizationManager.GetTranslatedText(this, "NoValidSlipCircles"));
                    LogManager.Add(logMessage);
                    return CalculationResult.Error;
                }
                else
                {
                    return CalculationResult.Success;
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged; the stack trace and exception type are not
                // kept.
                LogManager.Add(new LogMessage(LogMessageType.Error, this, exception.Message));
                return CalculationResult.Error;
            }


        }

        #region private methods

        /// <summary>
        /// Maps the model option to a calculation: PiezometricLine gives UpliftVan, both Bishop
        /// variants share BishopCalculation, Spencer gives SpencerCalculation. Any other option
        /// throws NotImplementedException with the option name.
        /// </summary>
        internal SlidingCurveCalculation GetStabilityCalculation(ModelOptions option)
        {
            switch (option)
            {
                case ModelOptions.PiezometricLine:
                    return new UpliftVanCalculation();
                case ModelOptions.Bishop:
                case ModelOptions.BishopBeaufort:
                    return new BishopCalculation();
                case ModelOptions.Spencer:
                    return new SpencerCalculation();

                default:
                    throw new NotImplementedException(option.ToString());
            }
        }

        /// <summary>
        /// Builds a default load between the two dike-top points, or returns null unless both are
        /// defined. Min and Max make the span independent of which side lies left: river top at x =
        /// 12 and polder top at x = 8 give XStart 8 and XEnd 12. The magnitude is the fixed value
        /// shown, and the load type is permanent.
        /// </summary>
        private UniformLoad GetUniformLoad(SurfaceLine2 surfaceLine)
        {
            if (surfaceLine.IsDefined(CharacteristicPointType.DikeTopAtRiver) && surfaceLine.IsDefined(CharacteristicPointType.DikeTopAtPolder))
            {
                var pointLeft = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeTopAtRiver);
                var pointRight = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeTopAtPolder);
                var uniformLoad = new UniformLoad
                {
                    XStart = Math.Min(pointLeft.X, pointRight.X),
                    XEnd = Math.Max(pointLeft.X, pointRight.X),
                    Magnitude = 13.3,
                    LoadType = UniformLoad.LoadTypeEnum.Permanent
                };

                return uniformLoad;
            }
            return null;
        }

        /// <summary>
        /// Writes four fixed-width tables about the slices of the given curve to testSpencer.txt:
        /// geometry and strength, pore pressures and stresses, excess and shear stresses, then left
        /// and right interslice forces. Slice numbers are printed 1-based.
        /// </summary>
        private void DoDumpMinimumSlidingCurve(SlidingCurve MinimumSafetyCurve)
        {
            int SliceIndex = 0;
            int SliceCount = 0;
            // Converts radians to degrees. For example, 0.5 rad times about 57.2958 gives 28.65
            // degrees. Only the bottom and top angles are multiplied by it.
            const double RadToDeg = 180.0 / Math.PI;

            SliceCount = MinimumSafetyCurve.Slices.Count;

            // The relative path resolves against the current working directory, and an existing
            // file of that name is overwritten.
            StreamWriter tWriter = new StreamWriter("testSpencer.txt");

            tWriter.WriteLine("Slice| X-coor |  Y-bot |  Y-top |  Width | Angle  | Angle  |Arc.len.|Cohesion|");
            tWriter.WriteLine("     |   [m]  |   [m]  |   [m]  |   [m]  | bottom |  top   |   [m]  | [kN/m2]|");
            tWriter.WriteLine("-----|--------|--------|--------|--------|--------|--------|--------|--------|");
            for (SliceIndex = 0; SliceIndex < SliceCount; SliceIndex++)
            {
                Slice s = MinimumSafetyCurve.Slices[SliceIndex];
                // Each field is right-aligned in seven characters with two decimals, so 3.456 is
                // printed as "   3.46", which keeps the columns under the header bars.
                tWriter.WriteLine("{0,4:0} |{1,7:0.00} |{2,7:0.00} |{3,7:0.00} |{4,7:0.00} |{5,7:0.00} |{6,7:0.00} |{7,7:0.00} |{8,7:0.00} |",
                                    SliceIndex + 1, s.XCenter, s.ZCenterBottom, s.ZCenterTop, s.Width,
                                    s.BottomAngle * RadToDeg, s.TopAngle * RadToDeg, s.ArcLength, s.Cohesion);
            }
            // Blank lines separate the tables.
            tWriter.WriteLine("      ");
            tWriter.WriteLine("      ");
            tWriter.WriteLine("      ");

            tWriter.WriteLine("Slice|  Phi   | Sw surf| Fw hor.| Fw ver.| Weight | S-tot. | S-eff. |Sw-hydro|");
            tWriter.WriteLine("     | degree | [kN/m2]|  [kN]  |  [kN]  |   [kN] | [kN/m2]| [kN/m2]| [kN/m2]|");
            tWriter.WriteLine("-----|--------|--------|--------|--------|--------|--------|--------|--------|");
            for (SliceIndex = 0; SliceIndex < SliceCount; SliceIndex++)
            {
                Slice s = MinimumSafetyCurve.Slices[SliceIndex];
                // The values are printed exactly as the slice holds them, with no unit conversion.
                tWriter.WriteLine("{0,4:0} |{1,7:0.00} |{2,7:0.00} |{3,7:0.00} |{4,7:0.00} |{5,7:0.00} |{6,7:0.00} |{7,7:0.00} |{8,7:0.00} |",
                                    SliceIndex + 1, s.Phi, s.PoreOnSurface, s.HPoreOnSurface, s.VPoreOnSurface, s.Weight,
                                    s.TotalStress, s.EffectiveStress, s.HydrostaticPorePressure);
            }
            tWriter.WriteLine("      ");
            tWriter.WriteLine("      ");
            tWriter.WriteLine("      ");
            tWriter.WriteLine("Slice| Sw-extr| Sw tot.|S shear |");
            tWriter.WriteLine("     | [kN/m2]| [kN/m2]| [kN/m2]|");
            tWriter.WriteLine("-----|--------|--------|--------|");
            for (SliceIndex = 0; SliceIndex < SliceCount; SliceIndex++)
            {
                Slice s = MinimumSafetyCurve.Slices[SliceIndex];
                tWriter.WriteLine("{0,4:0} |{1,7:0.00} |{2,7:0.00} |{3,7:0.00} |",
                                   SliceIndex + 1, s.ExcessPorePressure, s.TotalPorePressure, s.ShearStress);
            }
            tWriter.WriteLine("      ");
            tWriter.WriteLine("      ");
            tWriter.WriteLine("      ");
            // The left and right interslice force angles are printed as stored, unlike the bottom
            // and top angles in the first table.
            tWriter.WriteLine("     | Interslice force  LEFT   | Interslice force  RIGHT  |");
            tWriter.WriteLine("Slice|  Force |  Angle |ap.point|  Force |  Angle |ap.point|");
            tWriter.WriteLine("     |  [kN]  |  [deg] |  [m]   |  [kN]  |  [deg] |  [m]   |");
            tWriter.WriteLine("-----|--------|--------|--------|--------|--------|--------|");
            for (SliceIndex = 0; SliceIndex < SliceCount; SliceIndex++)
            {
                Slice s = MinimumSafetyCurve.Slices[SliceIndex];
                tWriter.WriteLine("{0,4:0} |{1,7:0.00} |{2,7:0.00} |{3,7:0.00} |{4,7:0.00} |{5,7:0.00} |{6,7:0.00} |",
                                    SliceIndex + 1, s.LeftForce, s.LeftForceAngle, s.LeftForceY,
                                    s.RightForce, s.RightForceAngle, s.RightForceY);
            }
            // Close the dump file  
            tWriter.Close();
        }

        /// <summary>
        /// Picks the search processor first by search algorithm, then by model option. The grid is
        /// created before any choice is made, so it is built even when an unsupported combination
        /// throws afterwards.
        /// </summary>
        private SlidingCurvesProcessor GetSlidingCurvesCalculator(StabilityModel stabilityModel)
        {
            var grid = new RTOCalculationgrid(stabilityModel);
            grid.CreateGrid(stabilityModel);

            if (stabilityModel.SearchAlgorithm == SearchAlgorithm.GeneticAlgorithm)
            {
                switch (stabilityModel.ModelOption)
                {
                    case ModelOptions.PiezometricLine:
                        // Uplift uses a dual-circle genetic search built from the whole model,
                        // while Bishop uses a single-circle search that starts from the model's
                        // slip circle.
                        return new GeneticAlgorithmDualCircleCalculation(stabilityModel);
                    case ModelOptions.Bishop:
                    case ModelOptions.BishopBeaufort:
                        return new GeneticAlgorithmSingleCircleCalculation(stabilityModel.SlipCircle);
                    // Spencer always uses the free-plane processor. Its CalculationSequence is
                    // cleared and refilled so that only the listed stages run, here one genetic
                    // stage.
                    case ModelOptions.Spencer:  //GA
                        var circleCalculatorSpencerGA = new GeneticAlgorithmFreePlaneCalculation(stabilityModel);
                        circleCalculatorSpencerGA.CalculationSequence.Clear();
                        circleCalculatorSpencerGA.CalculationSequence.Add(SearchAlgorithm.GeneticAlgorithm);
                        circleCalculatorSpencerGA.IsLMCalculation = false;
                        return circleCalculatorSpencerGA;
                    default:
                        throw new NotImplementedException("SlidingCurvesCalculator " + stabilityModel.ModelOption.ToString());
                }
            }

            if (stabilityModel.SearchAlgorithm == SearchAlgorithm.ControlRoom)
            {
                switch (stabilityModel.ModelOption)
                {
                    case ModelOptions.PiezometricLine:
                        // The control-room uplift processor is constructed without the model and
                        // gets it only through the Initialize call in RunCalculation.
                        return new ControlUpliftcalculation();
                    case ModelOptions.Bishop:
                    case ModelOptions.BishopBeaufort:
                        return new ControlBishopCalculation(stabilityModel.SlipCircle);
                    // Under control room, Spencer is set up exactly like the genetic case, with
                    // one genetic stage and IsLMCalculation false.
                    case ModelOptions.Spencer:  //CR
                        var circleCalculatorSpencerCR = new GeneticAlgorithmFreePlaneCalculation(stabilityModel);
                        circleCalculatorSpencerCR.CalculationSequence.Clear();
                        circleCalculatorSpencerCR.CalculationSequence.Add(SearchAlgorithm.GeneticAlgorithm);
                        circleCalculatorSpencerCR.IsLMCalculation = false;
                        return circleCalculatorSpencerCR;
                    default:
                        throw new NotImplementedException("SlidingCurvesCalculator " + stabilityModel.ModelOption.ToString());
                }
            }

            if (stabilityModel.SearchAlgorithm == SearchAlgorithm.LocalMinimization)
            {
                switch (stabilityModel.ModelOption)
                {
                    case ModelOptions.PiezometricLine:
                        return new LevenbergMarquardtDualCircleCalculation(stabilityModel);
                    case ModelOptions.Bishop:
                    case ModelOptions.BishopBeaufort:
                        return new LevenbergMarquardtSingleCircleCalculation(stabilityModel.SlipCircle);
                    // This is the only branch that sets IsLMCalculation to true: a single
                    // local-minimization stage.
                    case ModelOptions.Spencer:  // LM
                        var circleCalculatorSpencerLM = new GeneticAlgorithmFreePlaneCalculation(stabilityModel);
                        circleCalculatorSpencerLM.CalculationSequence.Clear();
                        circleCalculatorSpencerLM.CalculationSequence.Add(SearchAlgorithm.LocalMinimization);
                        circleCalculatorSpencerLM.IsLMCalculation = true;
                        return circleCalculatorSpencerLM;
                    default:
                        throw new NotImplementedException("SlidingCurvesCalculator " + stabilityModel.ModelOption.ToString());
                }
            }
            if ( stabilityModel.SearchAlgorithm == SearchAlgorithm.ControlAndLocalMinimization)
            {
                switch (stabilityModel.ModelOption)
                {
                    // For uplift and both Bishop options, the combined mode returns the same
                    // Levenberg-Marquardt processors as pure local minimization.
                    case ModelOptions.PiezometricLine:
                        return new LevenbergMarquardtDualCircleCalculation(stabilityModel);
                    case ModelOptions.Bishop:
                    case ModelOptions.BishopBeaufort:
                        return new LevenbergMarquardtSingleCircleCalculation(stabilityModel.SlipCircle);
                    // Spencer here runs a genetic stage followed by a local-minimization stage.
                    // IsLMCalculation stays false even though a local-minimization stage is
                    // included.
                    case ModelOptions.Spencer:  // GA & LM
                        var circleCalculatorSpencerLM = new GeneticAlgorithmFreePlaneCalculation(stabilityModel);
                        circleCalculatorSpencerLM.CalculationSequence.Clear();
                        circleCalculatorSpencerLM.CalculationSequence.Add(SearchAlgorithm.GeneticAlgorithm);
                        circleCalculatorSpencerLM.CalculationSequence.Add(SearchAlgorithm.LocalMinimization);
                        circleCalculatorSpencerLM.IsLMCalculation = false;
                        return circleCalculatorSpencerLM;
                    default:
                        throw new NotImplementedException("SlidingCurvesCalculator " + stabilityModel.ModelOption.ToString());
                }
            }

            // Any other search algorithm throws; RunCalculation catches the exception and logs it
            // as an error.
            throw new NotImplementedException("SlidingCurvesCalculator " + stabilityModel.SearchAlgorithm.ToString());
        }
        #endregion
    }

}
