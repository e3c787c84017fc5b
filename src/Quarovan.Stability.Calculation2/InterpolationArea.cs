/*
 * Holds one quadrilateral cell bounded by four corner interpolation points and turns the corner
 * values into values at a location inside it. DetermineParameters forms bilinear weights from
 * HorizontalInterpolationFactor and VerticalInterpolationFactor, blends the pore-pressure
 * components, stresses and preload stress, and derives effective stress. Depending on
 * ShearStrengthModel it then sets Su either from POP or by interpolating measured values between
 * the neighbouring areas above and below. The factors, corner points, POP and soil, and in table
 * mode ZCoordinate and both neighbour areas, must be set before that call. Edge pore pressure and
 * edge z are interpolated only horizontally; PorePressureAtZ then interpolates linearly in z
 * between the two edges.
 */
using System;
using System.IO;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Soils;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Area - area containing 4 interpolation points and covering an area with a certain soil
    /// </summary>
    public class InterpolationArea
    {
        #region Fields

        /// <summary>
        /// interTopLeft, interTopRight, interBottomLeft and interBottomRight are the bilinear
        /// corner weights. They are cached by DetermineParameters and always sum to 1.
        /// </summary>
        private double interBottomLeft;
        private double interBottomRight;
        private double degreeOfConsolidationDueToLoad;
        private double aanpasPore;
        private double totalPorePressure;
        private InterpolationArea bottomLayerArea;
        private InterpolationPoint bottomLeftPoint;
        private InterpolationPoint bottomRightPoint;
        private double cohesion;
        private double dilatancy;
        private DilatancyType dilatancyType = DilatancyType.Normal;
        private double effectiveStress;
        private double helpZBottomLeft;
        private double helpZBottomRight;
        private double helpZTopLeft;
        private double helpZTopRight;
        private double horizontalInterpolationFactor;
        private double interTopLeft;
        private double interTopRight;
        private double multiplicationFactorCPhiLeft;
        private double multiplicationFactorCPhiRight;
        /// <summary>
        /// ocr and pGrens are written as side effects of CalculatesSu, so they hold meaningful
        /// values only after a POP-based Su has been computed.
        /// </summary>
        private double ocr;
        private double pGrens;
        private double pop;
        private double phi;
        private double pnLinePore;

        private double porePressureDueToDegreeofConsolidationLoad;
        private double waterPressureOnSurface;
        private TPreStressType preStressType;
        private double preloadStress;
        private double tempLoadMagnitudeColumn;
        private double permLoadMagnitudeColumn;
        private double zPhreaticLeftColumn;
        private double zPhreaticRightColumn;
        private Soil soil;
        private SoilLayer2D soilLayer;
        private double soilStress;
        private double su;
        private InterpolationArea topLayerArea;
        private InterpolationPoint topLeftPoint;
        private InterpolationPoint topRightPoint;
        private double totalStress;
        private double verticalInterpolationFactor;
        /// <summary>
        /// Level read by the SuTable branch of DetermineParameters to place this area between the
        /// measured levels of its neighbours.
        /// </summary>
        private double zCoordinate;
        #endregion

        #region Constructors

        public InterpolationArea()
        { }

        /// <summary>
        /// Copies only the corner points, POP, soil and soil layer. The corners are new
        /// InterpolationPoint objects built from the originals, while Soil and SoilLayer are the
        /// same references. Factors, stresses, Su and the neighbour links start at their defaults,
        /// so DetermineParameters must run again on the copy.
        /// </summary>
        public InterpolationArea(InterpolationArea aArea)
        {
            topLeftPoint = new InterpolationPoint(aArea.TopLeftPoint);
            topRightPoint = new InterpolationPoint(aArea.TopRightPoint);
            bottomLeftPoint = new InterpolationPoint(aArea.BottomLeftPoint);
            bottomRightPoint = new InterpolationPoint(aArea.BottomRightPoint);
            POP = aArea.POP;
            Soil = aArea.Soil;
            SoilLayer = aArea.SoilLayer;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Must be set before DetermineParameters when ShearStrengthModel is SuTable.
        /// </summary>
        public double ZCoordinate
        {
            get { return zCoordinate; } 
            set { zCoordinate = value; }
        }

        public double HelpZTopLeft
        {
            get { return helpZTopLeft; } 
            set { helpZTopLeft = value; }
        }

        public double HelpZBottomLeft
        {
            get { return helpZBottomLeft; }
            set { helpZBottomLeft = value; }
        }
        public double HelpZTopRight
        {
            get { return helpZTopRight; }
            set { helpZTopRight = value; }
        }

        public double HelpZBottomRight
        {
            get { return helpZBottomRight; }
            set { helpZBottomRight = value; }
        }

        public InterpolationPoint TopLeftPoint
        {
            get { return topLeftPoint; } 
            set { topLeftPoint = value; }
        }

        public InterpolationPoint TopRightPoint
        {
            get { return topRightPoint; } 
            set { topRightPoint = value; }
        }

        /// <summary>
        /// The left point of the bottom layer. (ZBottomLeft)
        /// </summary>
        public InterpolationPoint BottomLeftPoint
        {
            get { return bottomLeftPoint; } 
            set { bottomLeftPoint = value; }
        }

        /// <summary>
        /// The right point of the bottom layer. (ZBottomRight)
        /// </summary>
        public InterpolationPoint BottomRightPoint
        {
            get { return bottomRightPoint; } 
            set { bottomRightPoint = value; }
        }

        /// <summary>
        /// HorizontalInterpolationFactor.
        /// </summary>
        public double HorizontalInterpolationFactor
        {
            // Used everywhere as the fraction from the left corners (0) to the right corners (1).
            get { return horizontalInterpolationFactor; } 
            set { horizontalInterpolationFactor = value; }
        }

        /// <summary>
        /// VerticalInterpolationFactor.
        /// </summary>
        public double VerticalInterpolationFactor
        {
            // Used in the bilinear weights as the fraction from the top corners (0) to the bottom
            // corners (1).
            get { return verticalInterpolationFactor; } 
            set { verticalInterpolationFactor = value; }
        }

        /// <summary>
        /// The Soil for this Area.
        /// </summary>
        public Soil Soil
        {
            get { return soil; } 
            set { soil = value; }
        }

        /// <summary>
        /// The soil layer for this area.
        /// </summary>
        public SoilLayer2D SoilLayer
        {
            get { return soilLayer; }
            set { soilLayer = value; }
        }

        /// <summary>
        /// Gets or sets the phi angle
        /// </summary>
        public double Phi
        {
            get { return phi; }
            set { phi = value; }
        }

        /// <summary>
        /// The cohesion for this Area.
        /// </summary>
        public double Cohesion
        {
            get { return cohesion; } 
            set { cohesion = value; }
        }

        /// <summary>
        /// The Dilatancy for this Area.
        /// </summary>
        public double Dilatancy
        {
            get { return dilatancy; } 
            set { dilatancy = value; }
        }

        /// <summary>
        /// The shear strenght according to an undrained shear strength model
        /// </summary>
        public double Su
        {
            get { return su; } 
            set { su = value; }
        }

        /// <summary>
        /// PnLinePore.
        /// </summary>
        public double PnLinePore
        {
            get { return pnLinePore; }  
            set { pnLinePore = value; }
        }

        /// <summary>
        /// PorePressureDueToDegreeofConsolidationLoad for this Area.
        /// </summary>
        public double PorePressureDueToDegreeofConsolidationLoad
        {
            get { return porePressureDueToDegreeofConsolidationLoad; } 
            set { porePressureDueToDegreeofConsolidationLoad = value; }
        }

        /// <summary>
        /// WaterPressureOnSurface.
        /// </summary>
        public double WaterPressureOnSurface
        {
            get { return waterPressureOnSurface; } 
            set { waterPressureOnSurface = value; }
        }

        /// <summary>
        /// AanpasPore of this Area.
        /// </summary>
        public double AanpasPore
        {
            get { return aanpasPore; } 
            set { aanpasPore = value; }
        }

        /// <summary>
        /// DegreeOfConsolidationDueToLoad for this Area.
        /// </summary>
        public double DegreeOfConsolidationDueToLoad
        {
            get { return degreeOfConsolidationDueToLoad; } 
            set { degreeOfConsolidationDueToLoad = value; }
        }

        /// <summary>
        /// TotalPorePressure for this Area.
        /// </summary>
        public double TotalPorePressure
        {
            // Written by DetermineParameters as the sum of the PN-line, AanpasPore and
            // consolidation-load components.
            get 
            {
                return totalPorePressure; 
            }
            set 
            {
                totalPorePressure = value;
            }
        }

        /// <summary>
        /// TotalStress for this Area.
        /// </summary>
        public double TotalStress
        {
            get { return totalStress; }
            set { totalStress = value; }
        }

        /// <summary>
        /// SoilStress for this Area.
        /// </summary>
        public double SoilStress
        {
            get { return soilStress; }
            set { soilStress = value; }
        }

        /// <summary>
        /// EffectiveStress for this Area.
        /// </summary>
        public double EffectiveStress
        {
            // Written by DetermineParameters as TotalStress minus TotalPorePressure. It is the
            // base for the POP-based Su and for DeterminePopFromPreconsolidationStress.
            get { return effectiveStress; }
            set { effectiveStress = value; }
        }

        /// <summary>
        /// PreloadStress for this Area.
        /// </summary>
        public double PreloadStress
        {
            get { return preloadStress; }
            set { preloadStress = value; }
        }

        /// <summary>
        /// TempLoadMagnitudeColumn for this Area.
        /// </summary>
        public double TempLoadMagnitudeColumn
        {
            get { return tempLoadMagnitudeColumn; } 
            set { tempLoadMagnitudeColumn = value; }
        }

        /// <summary>
        /// PermLoadMagnitudeColumn for this Area.
        /// </summary>
        private double PermLoadMagnitudeColumn
        {
            get { return permLoadMagnitudeColumn; }  
            set { permLoadMagnitudeColumn = value; }
        }

        /// <summary>
        /// ZPhreaticLeftColumn for this Area.
        /// </summary>
        private double ZPhreaticLeftColumn
        {
            get { return zPhreaticLeftColumn; } 
            set { zPhreaticLeftColumn = value; }
        }

        /// <summary>
        /// ZPhreaticRightColumn for this Area.
        /// </summary>
        private double ZPhreaticRightColumn
        {
            get { return zPhreaticRightColumn; } 
            set { zPhreaticRightColumn = value; }
        }

        public double MultiplicationFactorCPhiLeft { 
            get { return multiplicationFactorCPhiLeft; } 
            set { multiplicationFactorCPhiLeft = value; } 
        }
        
        public double MultiplicationFactorCPhiRight { 
            get { return multiplicationFactorCPhiRight; } 
            set { multiplicationFactorCPhiRight = value; } 
        }

        /// <summary>
        /// Gets or sets the grens pressure
        /// </summary>
        public double PGrens
        {
            // Written by CalculatesSu as the clamped effective stress times OCR, which with the
            // POP route equals effective stress plus POP.
            get { return pGrens; }
            set { pGrens = value; }
        }

        /// <summary>
        /// Gets or sets the dilatancy type.
        /// </summary>
        /// <value>The dilatancy type.</value>
        public DilatancyType DilatancyType
        {
            get { return dilatancyType; }
            set { dilatancyType = value; }
        }

        /// <summary>
        /// The pre-overburden pressure for this Area.
        /// </summary>
        public double POP
        {
            get { return pop; }
            set { pop = value; }
        }

        /// <summary>
        /// Over consolidation ratio
        /// </summary>
        public double OCR
        {
            get { return ocr; }
            set { ocr = value; }
        }


        public TPreStressType PreStressType
        {
            get { return preStressType; }
            set { preStressType = value; }
        }
        public ShearStrengthModel ShearStrengthModel { get; set; }

        /// <summary>
        /// Area above
        /// </summary>
        public InterpolationArea TopLayerArea
        {
            // In SuTable mode both TopLayerArea and BottomLayerArea must be non-null, and their
            // corner points must carry SuMeasured values.
            get { return topLayerArea; }
            set { topLayerArea = value; }
        }

        /// <summary>
        /// Area below
        /// </summary>
        public InterpolationArea BottomLayerArea
        {
            get { return bottomLayerArea; }
            set { bottomLayerArea = value; }
        }

        #endregion

        /// <summary>
        /// Plain average of the four corner levels; tops at 0 and -1 with bottoms at -4 and -5 give
        /// -2.5.
        /// </summary>
        public double DetermineZCoorMid()
        {
            return 0.5 * (0.5 * (topLeftPoint.ZCoordinate + topRightPoint.ZCoordinate)
                          + 0.5 * (bottomLeftPoint.ZCoordinate + bottomRightPoint.ZCoordinate));
        }

        /// <summary>
        /// DetermineParameters.
        /// </summary>
        public void DetermineParameters()
        {
            // Standard bilinear weights with h = HorizontalInterpolationFactor and v =
            // VerticalInterpolationFactor. For h = 0.25 and v = 0.5 the weights are top-left
            // 0.375, top-right 0.125, bottom-left 0.375 and bottom-right 0.125, which sum to 1.
            // With h = v = 0 the top-left corner gets the full weight.
            interTopLeft = 1 - horizontalInterpolationFactor - verticalInterpolationFactor +
                           horizontalInterpolationFactor * verticalInterpolationFactor;
            interTopRight = horizontalInterpolationFactor - horizontalInterpolationFactor * verticalInterpolationFactor;
            interBottomLeft = verticalInterpolationFactor - horizontalInterpolationFactor * verticalInterpolationFactor;
            interBottomRight = horizontalInterpolationFactor * verticalInterpolationFactor;

            PnLinePore = interTopLeft * topLeftPoint.PnLinePore + interTopRight * topRightPoint.PnLinePore +
                         interBottomLeft * bottomLeftPoint.PnLinePore + interBottomRight * bottomRightPoint.PnLinePore;
            AanpasPore = interTopLeft * topLeftPoint.AanpasPore + interTopRight * topRightPoint.AanpasPore +
                         interBottomLeft * bottomLeftPoint.AanpasPore + interBottomRight * bottomRightPoint.AanpasPore;
            PorePressureDueToDegreeofConsolidationLoad = interTopLeft * topLeftPoint.PorePressureDueToDegreeofConsolidationLoad +
                                                         interTopRight * topRightPoint.PorePressureDueToDegreeofConsolidationLoad +
                                                         interBottomLeft * bottomLeftPoint.PorePressureDueToDegreeofConsolidationLoad +
                                                         interBottomRight * bottomRightPoint.PorePressureDueToDegreeofConsolidationLoad;
            // Each pore component is blended separately before summing, which gives the same total
            // as blending the corner totals.
            TotalPorePressure = PnLinePore + AanpasPore + PorePressureDueToDegreeofConsolidationLoad;

            SoilStress = interTopLeft * topLeftPoint.SoilStress + interTopRight * topRightPoint.SoilStress +
                         interBottomLeft * bottomLeftPoint.SoilStress + interBottomRight * bottomRightPoint.SoilStress;

            TotalStress = interTopLeft * topLeftPoint.TotalStress + interTopRight * topRightPoint.TotalStress +
                          interBottomLeft * bottomLeftPoint.TotalStress + interBottomRight * bottomRightPoint.TotalStress;

            // EffectiveStress has to be set here before the Su branches, because the POP route
            // reads it.
            EffectiveStress = TotalStress - TotalPorePressure;

            PreloadStress = interTopLeft * topLeftPoint.PreLoadStress + interTopRight * topRightPoint.PreLoadStress +
                            interBottomLeft * bottomLeftPoint.PreLoadStress + interBottomRight * bottomRightPoint.PreLoadStress;
            // A model that matches neither branch leaves Su at its previous value.
            if (ShearStrengthModel == ShearStrengthModel.ConstantPreOverburdenPressure)
                Su = DetermineUndrainedShearStrengthValueFromPop();
            if (ShearStrengthModel == ShearStrengthModel.SuTable)
            {
                // The lower anchor is taken on the bottom edge of the area below and the upper
                // anchor on the top edge of the area above. At each anchor the measured Su and its
                // level are blended horizontally with the same factor as this area.
                double value1 = BottomLayerArea.BottomRightPoint.SuMeasured * horizontalInterpolationFactor + BottomLayerArea.BottomLeftPoint.SuMeasured * (1 - horizontalInterpolationFactor);
                double coord1 = BottomLayerArea.BottomRightPoint.ZCoordinate * horizontalInterpolationFactor + BottomLayerArea.BottomLeftPoint.ZCoordinate* (1 - horizontalInterpolationFactor);
                double value2 = TopLayerArea.TopRightPoint.SuMeasured * horizontalInterpolationFactor + TopLayerArea.TopLeftPoint.SuMeasured * (1 - horizontalInterpolationFactor);
                double coord2 = TopLayerArea.TopRightPoint.ZCoordinate * horizontalInterpolationFactor + TopLayerArea.TopLeftPoint.ZCoordinate * (1 - horizontalInterpolationFactor);
                // interpolate the su
                double xi = (zCoordinate - coord1)/(coord2 - coord1);
                // Linear in z between the two anchors. For coord1 = -10, coord2 = 0 and
                // zCoordinate = -4, xi is 0.6, so Su = 0.6·value2 + 0.4·value1. Outside the
                // anchors the line is extrapolated, since xi is not clamped.
                Su = xi*value2 + (1 - xi)*value1;
            }
        }

        /// <summary>
        /// POP is the excess of preconsolidation stress over effective stress, floored at zero.
        /// With effective stress 80, an input of 120 gives 40 and an input of 60 gives 0.
        /// </summary>
        public double DeterminePopFromPreconsolidationStress(double preconsolidationStress)
        {
            return Math.Max(0.0, preconsolidationStress - EffectiveStress);
        }

        /// <summary>
        /// Pore pressure on the top edge at the horizontal factor, summing the three components
        /// each interpolated between the top corners. The vertical factor plays no part here.
        /// </summary>
        public double PorePressureTop()
        {
            double deltaP_TL_PN = TopLeftPoint.AanpasPore +
                                  horizontalInterpolationFactor *
                                  (TopRightPoint.AanpasPore - TopLeftPoint.AanpasPore);
            double PN_lijn_TL = TopLeftPoint.PnLinePore +
                                horizontalInterpolationFactor *
                                (TopRightPoint.PnLinePore - TopLeftPoint.PnLinePore);

            double deltaP_TL_DegreeOfConsolidationDueToLoad =
                TopLeftPoint.PorePressureDueToDegreeofConsolidationLoad +
                horizontalInterpolationFactor *
                (TopRightPoint.PorePressureDueToDegreeofConsolidationLoad -
                 TopLeftPoint.PorePressureDueToDegreeofConsolidationLoad);


            return deltaP_TL_PN + PN_lijn_TL + deltaP_TL_DegreeOfConsolidationDueToLoad;
        }
        /// <summary>
        /// Same as PorePressureTop, but between the two bottom corners.
        /// </summary>
        public double PorePressureBottom()
        {
            double deltaP_BL_PN = BottomLeftPoint.AanpasPore +
                                  horizontalInterpolationFactor *
                                  (BottomRightPoint.AanpasPore - BottomLeftPoint.AanpasPore);
            double PN_lijn_BL = BottomLeftPoint.PnLinePore +
                                horizontalInterpolationFactor *
                                (BottomRightPoint.PnLinePore - BottomLeftPoint.PnLinePore);

            double deltaP_BL_DegreeOfConsolidationDueToLoad =
                BottomLeftPoint.PorePressureDueToDegreeofConsolidationLoad +
                horizontalInterpolationFactor *
                (BottomRightPoint.PorePressureDueToDegreeofConsolidationLoad -
                 BottomLeftPoint.PorePressureDueToDegreeofConsolidationLoad);

            return deltaP_BL_PN + PN_lijn_BL + deltaP_BL_DegreeOfConsolidationDueToLoad;
        }
        /// <summary>
        /// PorePressureAtZ.
        /// </summary>
        /// <param name="aZ"></param>
        /// <returns>The Pore Pressure at the specified z level (interpolated between top and bottom z-cordinates) </returns>
        public double PorePressureAtZ(double aZ)
        {
            double porePressureTop = PorePressureTop();
            double porePressureBottom = PorePressureBottom();

            double zTop = ZCoordinateTop();
            double zBottom = ZCoordinateBottom();
            // A zero-height column would give a zero denominator, so the top value is returned
            // instead.
            if (zTop == zBottom)
            {
                return porePressureTop;
            }
            // With zTop = 0, zBottom = -2 and aZ = -0.5 the fraction is 0.25, so the result is a
            // quarter of the way from the top pressure to the bottom pressure. A level outside the
            // edges is extrapolated.
            return porePressureTop + (aZ - zTop)/(zBottom - zTop)*(porePressureBottom - porePressureTop);
        }
        public double ZCoordinateTop()
        {
            // Level of the top edge at the horizontal factor. With corners at 0 and -2 and a
            // factor of 0.25 this gives -0.5.
            return TopLeftPoint.ZCoordinate + horizontalInterpolationFactor * (TopRightPoint.ZCoordinate - TopLeftPoint.ZCoordinate);
        }
        public double ZCoordinateBottom()
        {
            return BottomLeftPoint.ZCoordinate + horizontalInterpolationFactor * (BottomRightPoint.ZCoordinate - BottomLeftPoint.ZCoordinate);
        }

        /// <summary>
        /// WriteData.
        /// </summary>
        /// <param name ="writer"></param>
        public void WriteData(StreamWriter writer)
        {
            writer.WriteLine("      " );
            writer.WriteLine("                                                 A r e a       ");
            writer.WriteLine("      " );
            writer.WriteLine("    POP             :        {0,7:0.000}                      ", pop);
            writer.WriteLine("    SoilName        :                                    " + soil.Name );
            writer.WriteLine("      " );

            writer.WriteLine("                                      top Left                        top right   ");
            writer.WriteLine("    z Coordinate         :        {0,7:0.000}                    {1,7:0.000}", topLeftPoint.ZCoordinate, topRightPoint.ZCoordinate );
            writer.WriteLine("    x Coordinate         :        {0,7:0.000}                    {1,7:0.000}", topLeftPoint.XCoordinate, topRightPoint.XCoordinate );
            writer.WriteLine("    total Stress        :        {0,7:0.000}                    {1,7:0.000}", topLeftPoint.SoilStress, topRightPoint.SoilStress);
            writer.WriteLine("    PN line pore        :        {0,7:0.000}                    {1,7:0.000}", topLeftPoint.PnLinePore, topRightPoint.PnLinePore);
            writer.WriteLine("      " );
            writer.WriteLine("      " );
            writer.WriteLine("                                     Bottom Left                    Bottom right   ");
            writer.WriteLine("    z Coordinate        :        {0,7:0.000}                    {1,7:0.000}", bottomLeftPoint.ZCoordinate, bottomRightPoint.ZCoordinate);
            writer.WriteLine("    x Coordinate        :        {0,7:0.000}                    {1,7:0.000}", bottomLeftPoint.XCoordinate, bottomRightPoint.XCoordinate);
            writer.WriteLine("    total Stress        :        {0,7:0.000}                    {1,7:0.000}", bottomLeftPoint.SoilStress, bottomRightPoint.SoilStress);
            writer.WriteLine("    PN line pore        :        {0,7:0.000}                    {1,7:0.000}", bottomLeftPoint.PnLinePore, bottomRightPoint.PnLinePore);
            writer.WriteLine("      " );
            writer.WriteLine("   End of area   ");
        }

        /// <summary>
        /// CalculatesSu.
        /// </summary>
        /// <param name="AOCR"></param>
        /// <returns>The Su.</returns>
        private double CalculatesSu(double AOCR)
        {
            ocr = AOCR;
            double effectiveStress = EffectiveStress;
            effectiveStress = Math.Max(0.000001, effectiveStress);
            pGrens = effectiveStress * AOCR;
            return effectiveStress*soil.RatioCuPc*Math.Pow(AOCR, soil.StrengthIncreaseExponent);
        }

        /// <summary>
        /// DetermineUndrainedShearStrengthValueFromPop.
        /// </summary>
        /// <returns> The undrained shear strength value.</returns>
        private double DetermineUndrainedShearStrengthValueFromPop()
        {
            // The same 1e-6 floor as in CalculatesSu keeps the division finite.
            var effectiveStress = Math.Max(0.000001, EffectiveStress);
            // OCR = (σ' + POP)/σ'. For example σ' = 50 and POP 50 give an OCR of 2.
            double aOCR = 1 + pop/effectiveStress;

            return CalculatesSu(aOCR);
        }


        /// <summary>
        /// Overridden. ToString.
        /// </summary>
        /// <returns>The soil as string.</returns>
        public override string ToString()
        {
            // Requires Soil to be set; the area prints as its soil.
            return Soil.ToString();
        }   
    }
}
