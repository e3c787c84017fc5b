/*
 * Models one vertical strip of a 2D soil geometry between XLeft and XRight as a stack of
 * InterpolationAreas ordered from top to bottom, whose four corner points carry total, soil, pore,
 * effective and preload stresses. Depths, phreatic levels, pore pressures and stresses are sampled
 * at two help verticals at one third and two thirds of the width, then extrapolated linearly to
 * the column edges. The calls depend on each other in order: CreateHelpverticals sets the help x
 * values and the 1D profiles, AddColumnData sets the edge levels and top loads, and CreateAreas
 * builds the areas. After that, XIsInColumn sets HorInpolFactor, FillPointsWithData fills the
 * corner points, and getArea locates the area for a z. All of these steps share the private help
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Soils;
using Quarovan.Standard.Language;
using Quarovan.Geotechnics.Consolidation;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// An interpolationcolumn is a verticale slice over the whole geometry. At each side x location, a soil column is available.
    /// </summary>
    public class InterpolationColumn
    {
        ///<summary>
        /// delta to avoid roundoff problems when z coordinate coincides topLayerLevel
        /// </summary>
        private const double delta = 0.00001;

        #region private
        /// <summary>
        /// See Dia37, page31
        /// </summary>
        private const double CDegreeToRad = Math.PI / 180;

        /// <summary>
        /// See Dia37, page31
        /// </summary>
        private const double CRadToDegree = 180.0 / Math.PI;

        /// <summary>
        /// X of the left help vertical, set by CreateHelpverticals to one third of the width
        /// rounded to three decimals; every extrapolation to the edges is measured from it and
        /// helpRightX.
        /// </summary>
        private double helpLeftX;
        /// <summary>
        /// Boundary depths at the left help vertical, sorted top-down by CreateAreas; each index
        /// pairs with the same index in helpRightpoints.
        /// </summary>
        private List<double> helpLeftpoints;

        /// <summary>
        /// Pore pressure of water standing above the top layer at the left help vertical; it is
        /// only assigned when the phreatic level is above that top, so otherwise it keeps its
        /// previous value (zero on a new column).
        /// </summary>
        private double helpPoreLeft;

        private double helpPoreRight;

        /// <summary>
        /// 1D profile at helpLeftX; AddColumnData and CreateAreas index its Layers[0], so
        /// CreateHelpverticals must run before them.
        /// </summary>
        private SoilProfile1D helpProfileLeft;

        private SoilProfile1D helpProfileRight;

        private double helpRightX;
        private List<double> helpRightpoints;
        /// <summary>
        /// NaN until AddColumnData finds a phreatic line; every comparison with NaN is false, so
        /// without one no phreatic boundary is added and all areas use the above-phreatic unit
        /// weight.
        /// </summary>
        private double helpZFreaLeft = double.NaN;
        private double helpZFreaRight = double.NaN;

        /// <summary>
        /// Last x accepted by XIsInColumn.
        /// </summary>
        private double xCoordinate;
       /// <summary>
       /// Last z passed to getArea.
       /// </summary>
       private double zCoordinate;
        #endregion private

       #region public
        /// <summary>
        /// Areas from the surface downwards; index 0 is the top area and the last is the extension
        /// below the profile bottom.
        /// </summary>
        private List<InterpolationArea> areas = new List<InterpolationArea>();

        /// <summary>
        /// NaN means no preload surface line; getZcoordinates then adds no boundary and the preload
        /// stress pass is skipped.
        /// </summary>
        private double helpZPreconBounLeft = double.NaN;

        private double helpZPreconBounRight = double.NaN;

        /// <summary>
        /// Creates an empty column.
        /// </summary>
        public InterpolationColumn()
        {
        }

        /// <summary>
        /// Creates a column with copies of the areas of the given column.
        /// </summary>
        /// <param name="aColumn">The column to copy the areas from.</param>
        public InterpolationColumn(InterpolationColumn aColumn)
        {
            // Only the areas are copied, each through the InterpolationArea copy constructor;
            // coordinates, loads and help fields of the new column stay at their defaults.
            for (int i = 0; i < aColumn.areas.Count; i++)
            {
                InterpolationArea copiedArea = new InterpolationArea(aColumn.areas[i]);
                areas.Add(copiedArea);
            }
        }

        /// <summary>
        /// Left  magnitude surface load permanent
        /// </summary>
        public double TopLoadPermLeft { get; set; }

        /// <summary>
        /// Right  magnitude surface load permanent
        /// </summary>
        public double TopLoadPermRight { get; set; }

        /// <summary>
        /// Left  magnitude surface load temporary
        /// </summary>
        public double TopLoadTempLeft { get; set; }

        /// <summary>
        /// Right  magnitude surface load temporary
        /// </summary>
        public double TopLoadTempRight { get; set; }

        /// <summary>
        /// Pore water pressure op surface left (for flows)
        /// </summary>
        public double PoreOnSurfaceLeft { get; set; }

        /// <summary>
        /// Pore water pressure op surface right (for flows)
        /// </summary>
        public double PoreOnSurfaceRight { get; set; }

        /// <summary>
        /// Freatic level left side
        /// </summary>
        public double ZFreaLeft { get; set; }

        /// <summary>
        /// Freatic level right side
        /// </summary>
        public double ZFreaRight { get; set; }

        /// <summary>
        /// Preconsolidatie boundary left side
        /// </summary>
        public double ZPreConBoundaryLeft { get; set; }

        /// <summary>
        /// Preconsolidatie line right side
        /// </summary>
        public double ZPreConBoundaryRight { get; set; }

        /// <summary>
        /// x coordinate (start of column)
        /// </summary>
        public double XLeft { get; set; }

        /// <summary>
        /// x coordinate right (end of column)
        /// </summary>
        public double XRight { get; set; }

        /// <summary>
        /// Soortelijk gewicht van water
        /// </summary>
        public double GammaWater { get; set; }

        /// <summary>
        /// Horizontale interpolatiefactor
        /// </summary>
        public double HorInpolFactor { get; set; }

        /// <summary>
        /// Grootte belasting permanent
        /// </summary>
        public double UniformLoadPermMagnitude { get; set; }

        /// <summary>
        /// Grootte belasting tijdelijk
        /// </summary>
        public double UniformLoadTempMagnitude { get; set; }

        /// <summary>
        /// Freatisch niveau in die kolom
        /// </summary>
        public double ZFrea { get; set; }

        /// <summary>
        /// Hellingshoek van het maaiveld
        /// </summary>
        public double TopAngle { get; set; }

        /// <summary>
        /// Poriënwaterdruk in kolom in maaiveld punt
        /// </summary>
        public double PoreOnSurface { get; set; }

        /// <summary>
        /// Property to get e set Areas
        /// </summary>
        /// <value>List of areas.</value>
        public List<InterpolationArea> Areas
        {
            // Returns the live list, so changes by callers change the column itself.
            get
            {
                return areas;
            }
            set
            {
                // Replaces the list; internal code uses both the field and the property, so both
                // see the new list.
                areas = value;
            }
        }

        /// <summary>
        /// Checks if the x coordinate is inside the column
        /// </summary>
        /// <param name="AXCoor">X coordinate</param>
        /// <returns></returns>
        public bool XIsInColumn(double AXCoor)
        {
            // Both bounds are inclusive, so an x equal to XLeft or XRight counts as inside.
            if (AXCoor >= XLeft && AXCoor <= XRight)
            {
                xCoordinate = AXCoor;
                // Fraction of the width, 0 at XLeft and 1 at XRight; e.g. XLeft 10, XRight 14, x
                // 11 gives 0.25.
                HorInpolFactor = (xCoordinate - XLeft) / (XRight - XLeft);
                return true;
            }

            // On false, HorInpolFactor keeps the value from the last accepted x.
            return false;
        }

        /// <summary>
        /// Initialises column data.
        /// </summary>
        public void DetermineColumnData()
        {
            // computes angle of the top of the first area
            if (Areas.Count > 0)
            {
                double dZLeft = Areas[0].TopLeftPoint.ZCoordinate;
                double dZRight = Areas[0].TopRightPoint.ZCoordinate;
                // Slope of the first area's top edge in radians; e.g. top z 2 at left and 3 at
                // right over width 4 gives atan2(1, 4) ≈ 0.245. With no areas, TopAngle keeps its
                // previous value.
                TopAngle = Math.Atan2(dZRight - dZLeft, XRight - XLeft);
            }
        }

        /// <summary>
        /// Interpolates the edge values linearly at HorInpolFactor, so XIsInColumn and
        /// AddColumnData must run first; e.g. PoreOnSurfaceLeft 10, Right 20, factor 0.25 gives
        /// 12.5.
        /// </summary>
        public void RetrieveColumnData()
        {
            this.PoreOnSurface = PoreOnSurfaceLeft + HorInpolFactor * (PoreOnSurfaceRight - PoreOnSurfaceLeft);
            this.ZFrea = ZFreaLeft + HorInpolFactor * (ZFreaRight - ZFreaLeft);
            this.UniformLoadPermMagnitude = TopLoadPermLeft + HorInpolFactor * (TopLoadPermRight - TopLoadPermLeft);
            this.UniformLoadTempMagnitude = TopLoadTempLeft + HorInpolFactor * (TopLoadTempRight - TopLoadTempLeft);
        }

        /// <summary>
        /// Zoekt in deze kolomlaag op bepaalde z op, return null als z buiten interpolatie gebied.
        /// </summary>
        /// <param name="aZCoordinate">Z-coordinate.</param>
        /// <returns></returns>
        public InterpolationArea getArea(double aZCoordinate)
        {
            zCoordinate = aZCoordinate;

            double helpZTopLeft;
            double helpZBottomLeft;

            // Areas are scanned top-down and the first match wins, so a z on a shared boundary
            // returns the upper area.
            foreach (InterpolationArea helpArea in Areas)
            {
                // Top and bottom z are interpolated at the current x through HorInpolFactor, not
                // taken at the left edge.
                helpZTopLeft = helpArea.TopLeftPoint.ZCoordinate + HorInpolFactor *
                    (helpArea.TopRightPoint.ZCoordinate - helpArea.TopLeftPoint.ZCoordinate);

                helpZBottomLeft = helpArea.BottomLeftPoint.ZCoordinate + HorInpolFactor *
                    (helpArea.BottomRightPoint.ZCoordinate - helpArea.BottomLeftPoint.ZCoordinate);

                // The 0.00001 tolerance on both sides lets a z that coincides with a level within
                // roundoff still find an area.
                if (zCoordinate <= (helpZTopLeft + delta) && zCoordinate >= (helpZBottomLeft - delta))
                {
                    // The factors are written into the shared area object, so a later query on the
                    // same area overwrites them.
                    helpArea.HorizontalInterpolationFactor = HorInpolFactor;
                    // 0 at the top and 1 at the bottom; e.g. top -1, bottom -3, z -1.5 gives
                    // (-0.5)/(-2) = 0.25.
                    helpArea.VerticalInterpolationFactor
                        = (zCoordinate - helpZTopLeft) / (helpZBottomLeft - helpZTopLeft);
                    helpArea.ZCoordinate = zCoordinate;
                    return helpArea;
                }
            }
            // Null when there are no areas or z lies above the top or below the last bottom beyond
            // the tolerance.
            return null;
        }

        /// <summary>
        /// Determines index number of the area in a column.
        /// </summary>
        /// <param name="aZCoordinate">Z-coordinate.</param>
        /// <returns> </returns>
        public int DetermineAreaNumber(double aZCoordinate)
        {
            double helpZTopLeft;
            double helpZBottomLeft;
            for (int i = 0; i < Areas.Count; i++)
            {
                helpZTopLeft = Areas[i].TopLeftPoint.ZCoordinate + HorInpolFactor *
                    (Areas[i].TopRightPoint.ZCoordinate - Areas[i].TopLeftPoint.ZCoordinate);

                helpZBottomLeft = Areas[i].BottomLeftPoint.ZCoordinate + HorInpolFactor *
                    (Areas[i].BottomRightPoint.ZCoordinate - Areas[i].BottomLeftPoint.ZCoordinate);

                // Same test as getArea but with no tolerance.
                if (aZCoordinate <= helpZTopLeft && aZCoordinate >= helpZBottomLeft)
                {
                    return i;
                }
            }
            // A z outside every area gives 0, the same result as a z in the top area.
            return 0;
        }

        /// <summary>
        /// Seek layering at the xoneThird and xtwoThird
        /// </summary>
        /// <param name="profile2D">The data structure with the soil profiles.</param>
        public void CreateHelpverticals(SoilProfile2D profile2D)
        {
            // E.g. XLeft 0, XRight 10 gives help verticals at 3.333 and 6.667.
            helpLeftX = RoundThreeDigits(this.GetXAtOneThird());
            helpRightX = RoundThreeDigits(this.GetXAtTwoThird());
            // The profiles are fetched at the rounded x values, the same ones later used for the
            // phreatic line, waterlines and preload line.
            helpProfileLeft = profile2D.GetSoilProfile1D(helpLeftX);
            helpProfileRight = profile2D.GetSoilProfile1D(helpRightX);
        }

        /// <summary>
        /// Fills the points with data.
        /// </summary>
        /// <param name="waternet">The waternet.</param>
        public void FillPointsWithData(Waternet waternet)
        {
            // vul eerst heel de kolom met waterspanningen, en wel op deze volgorde:
            // vul eerst de eenheid totaalspanningslijn suiv Bishop, Morgenstern, Bland, Lowe, Skempton e.a.
            // vul nu de eenheid waterspanning uit de opgegeven omhullende grafiek en het grondwaterniveau
            // vul nu de eenheid waterspanning uit de bijdrage t.g.v. de DegreeOfConsoliation
            // vul dan delta U uit consolidatie en de kw
            // vul dan p' = p - u - KW
            // vul dan de preconsolidatielast.

            // we vullen nu ook alles wat nodig is voor het kleikrachtenmodel
            // abovepL, belowPl, bepaal isBelowPl bovenaan kolom en gebruik ook cid cod
            // en voor de fase met maximaal beschikbare cu deze per laag bepalen.
            RetrieveColumnData();
            // Starts the fixed chain of passes: total stress first, then pore pressures, then
            // effective stress, because each pass reads values written by the ones before it.
            FillPointsWithTotalStressData();
            // Without a waternet or phreatic line, PnLinePore is not written here and keeps its
            // prior value.
            if (waternet != null && waternet.PhreaticLine != null)
            {
                FillPointsWithWaternetPressures(waternet);
            }

            FillPointsWithPorePressuresDueToDegreeOfConsolidationLoad();
            // Sums waternet pore pressure and the consolidation excess per corner; it must run
            // after both.
            FillPointsWithTotalPorePressures();
            // Subtracts TotalPore from TotalStress, so it must follow the two passes above.
            FillPointsWithEffectiveStresses();
            // Uses only unit weights and the preconsolidation boundary, independent of the pore
            // pressures.
            FillPointsWithPreLoadStressData();
        }

        /// <summary>
        /// Stel help x-coordinaten vast om bij het lezen van de kolom punten (e.g.) freatische lijn te vinden
        /// Zie MDia37Lib, MTparam, documentatie CTParameterSearchScan
        /// </summary>
        public void AddColumnData(Waternet waternet, GeometryPointString preloadSurfaceLine, List<UniformLoad> uniformLoads)
        {
            // stel bepaalde eigenschappen van de kolom vast: schuifsterkte, kleistootgewicht, phreatisch vlak etc.
            if (waternet != null && waternet.PhreaticLine != null)
            {
                // GammaWater is only set here, so without a phreatic line it keeps its earlier
                // value.
                this.GammaWater = waternet.UnitWeight;

                // Phreatic z is sampled at the help verticals and extrapolated to the column
                // edges.
                helpZFreaLeft = waternet.PhreaticLine.GetZAtX(helpLeftX);
                helpZFreaRight = waternet.PhreaticLine.GetZAtX(helpRightX);

                AreaBoundary extrapolation = GetAreaBoundaryValuesByExtrapolation(helpZFreaLeft, helpZFreaRight);
                ZFreaLeft = extrapolation.LeftValue;
                ZFreaRight = extrapolation.RightValue;

                // Water standing above the top layer adds surface pore pressure; e.g. phreatic
                // 1.5, top 1.0, GammaWater 9.81 gives 4.905.
                if (helpZFreaLeft > helpProfileLeft.Layers[0].TopLevel)
                {
                    helpPoreLeft = (helpZFreaLeft - helpProfileLeft.Layers[0].TopLevel) * GammaWater;
                }

                if (helpZFreaRight > helpProfileRight.Layers[0].TopLevel)
                {
                    helpPoreRight = (helpZFreaRight - helpProfileRight.Layers[0].TopLevel) * GammaWater;
                }

                // Surface pore pressures are extrapolated to the edges in the same way as depths.
                AreaBoundary extrapolationPore = GetAreaBoundaryValuesByExtrapolation(helpPoreLeft, helpPoreRight);

                PoreOnSurfaceLeft = extrapolationPore.LeftValue;
                PoreOnSurfaceRight = extrapolationPore.RightValue;
            }
            else
            {
                // Without a phreatic line, surface pore pressure is zero while ZFreaLeft and
                // ZFreaRight keep their previous values.
                PoreOnSurfaceLeft = 0;
                PoreOnSurfaceRight = 0;
            }

            if (preloadSurfaceLine != null)
            {
                // Preload line z is sampled at the help verticals and extrapolated to the edges.
                helpZPreconBounLeft = preloadSurfaceLine.GetZAtX(helpLeftX);
                helpZPreconBounRight = preloadSurfaceLine.GetZAtX(helpRightX);

                AreaBoundary extrapolation = GetAreaBoundaryValuesByExtrapolation(helpZPreconBounLeft, helpZPreconBounRight);

                ZPreConBoundaryLeft = extrapolation.LeftValue;
                ZPreConBoundaryRight = extrapolation.RightValue;
            }
            else
            {
                // NaN marks the absence of a preload line for getZcoordinates and
                // FillPointsWithPreLoadStressData.
                ZPreConBoundaryLeft = double.NaN;
                ZPreConBoundaryRight = double.NaN;
                helpZPreconBounLeft = double.NaN;
                helpZPreconBounRight = double.NaN;
            }

            if (uniformLoads != null)
            {
                // Loads are tested only at the column centre with strict inequalities, so a load
                // either counts in full or not at all, and a load edge exactly at the centre is
                // excluded.
                double xCenter = 0.5 * (XLeft + XRight);

                // Reset only when a list is given; with a null list the previous top loads stay.
                this.TopLoadTempLeft = 0.0;
                this.TopLoadTempRight = 0.0;
                this.TopLoadPermLeft = 0.0;
                this.TopLoadPermRight = 0.0;

                foreach (UniformLoad currentUniformLoad in uniformLoads)
                {
                    // Any load type other than Permanent is summed as temporary.
                    if (currentUniformLoad.LoadType == UniformLoad.LoadTypeEnum.Permanent)
                    {
                        if ((currentUniformLoad.XStart < xCenter) && (currentUniformLoad.XEnd > xCenter))
                        {
                            // Left and right receive the same sum, so the load is uniform across
                            // the column.
                            this.TopLoadPermLeft += currentUniformLoad.Magnitude;
                            this.TopLoadPermRight += currentUniformLoad.Magnitude;
                        }
                    }
                    else
                    {
                        if ((currentUniformLoad.XStart < xCenter) && (currentUniformLoad.XEnd > xCenter))
                        {
                            this.TopLoadTempLeft += currentUniformLoad.Magnitude;
                            this.TopLoadTempRight += currentUniformLoad.Magnitude;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maakt de grondlagen van een kolom.
        /// </summary>
        /// <param name="profile2D">Data structuur met grondprofielen.</param>
        /// <param name="waternet">Waternet.</param>
        /// <param name="preloadSurfaceLine">Preloadsurfaceline.</param>
        /// <param name="consolidationMatrix">Consolidation matrix.</param>
        public void CreateAreas(SoilProfile2D profile2D, Waternet waternet, GeometryPointString preloadSurfaceLine,
            DegreeofConsolidationMatrix consolidationMatrix)
        {
            #region Create topvertical points

            // Yellow points
            List<Waternet.IntersectWaterLine> helpWaterlinesLeft;
            // Waterline crossings at each help vertical add extra boundaries, so areas break where
            // the pore pressure changes.
            List<Waternet.IntersectWaterLine> helpWaterlinesRight;
            if (waternet != null && waternet.PhreaticLine != null)
            {
                helpWaterlinesLeft = waternet.IntersectListOnlyWaterlines(helpLeftX);
                helpWaterlinesRight = waternet.IntersectListOnlyWaterlines(helpRightX);
            }
            else
            {
                helpWaterlinesLeft = null;
                helpWaterlinesRight = null;
            }
            // Re-reads the preload levels; without a line the values from AddColumnData (NaN)
            // stay.
            if (preloadSurfaceLine != null)
            {
                helpZPreconBounLeft = preloadSurfaceLine.GetZAtX(helpLeftX);
                helpZPreconBounRight = preloadSurfaceLine.GetZAtX(helpRightX);
            }

            // Each list holds deduplicated boundaries in descending z, ending below the profile
            // bottom.
            helpLeftpoints = getZcoordinates(helpProfileLeft, helpZFreaLeft, helpWaterlinesLeft, helpZPreconBounLeft);
            helpRightpoints = getZcoordinates(helpProfileRight, helpZFreaRight, helpWaterlinesRight, helpZPreconBounRight);

            // kan nu nog zijn dat de lengte niet gelijk is, als punt juist op de grens ligt, dit kan natuurlijk niet ...
            if (helpLeftpoints.Count != helpRightpoints.Count)
            {
                // h1 is the longer list and h2 the shorter; the equal case cannot reach here.
                List<double> h1 = (helpLeftpoints.Count > (helpRightpoints.Count)) ? helpLeftpoints : helpRightpoints;
                List<double> h2 = (helpLeftpoints.Count < (helpRightpoints.Count)) ? helpLeftpoints : helpRightpoints;

                // Repeatedly removes the lower point of the closest pair in the longer list; e.g.
                // left [0, -2, -2.002, -5] against right [0, -2, -5] drops -2.002.
                while (h1.Count > h2.Count)
                {
                    double smallestInterval = double.MaxValue;
                    int itoBeRemoved = -1;
                    for (int i = 0; i < (h1.Count - 1); i++)
                    {
                        if (Math.Abs(h1[i + 1] - h1[i]) < smallestInterval)
                        {
                            itoBeRemoved = i + 1;
                            smallestInterval = Math.Abs(h1[i + 1] - h1[i]);
                        }
                    }
                    // Stops once the closest pair is at least 0.003 apart, leaving the counts
                    // unequal.
                    if (smallestInterval >= 0.003)
                    {
                        // tenslotte is bijzonder onderscheid tussen links en rechts ook maar een bijzonder geval !
                        break;
                    }
                    else
                    {
                        h1.RemoveAt(itoBeRemoved);
                    }
                }
            }

            // Unequal counts cannot be paired into areas, so the column is rejected with a message
            // naming XLeft and XRight.
            if (helpLeftpoints.Count != helpRightpoints.Count)
            {
                string aTranslation = TranslateHelper.Translate(this,"NumberOfAreasAtLeftAndRightSidesOfColumnIsDifferent{0}{1}");
                string message = string.Format(aTranslation, XLeft, XRight);
                throw new Exception(message);
            }

            #endregion

            #region Create areas based on top vertical points
            // Each consecutive pair of boundaries forms one area, pairing left and right by the
            // same index.
            for (int i = 0; i <= (helpLeftpoints.Count - 2); i++)
            {
                // Only boundaries at or below the top of the left profile's top layer start an
                // area, so phreatic or waterline points above the surface create no area.
                if (helpLeftpoints[i] <= helpProfileLeft.Layers[0].TopLevel + 0.000000001)
                {
                    InterpolationArea helpArea = new InterpolationArea();

                    // extra zcoordinate toegevoegd (match met zcoordinaat lijn 2D);
                    helpArea.HelpZTopLeft = helpLeftpoints[i];
                    helpArea.HelpZTopRight = helpRightpoints[i];
                    helpArea.HelpZBottomLeft = helpLeftpoints[i + 1];
                    helpArea.HelpZBottomRight = helpRightpoints[i + 1];
                    // The last pair is the extension below the profile bottom; it reuses the soil
                    // of the previously added area, which therefore must exist, and gets no
                    // SoilLayer.
                    if (i == (helpLeftpoints.Count - 2))
                    {
                        helpArea.Soil = areas[Areas.Count - 1].Soil;
                        helpArea.SoilLayer = null;
                    }
                    else
                    {
                        // Soil and layer are looked up at mid-depth on the left help vertical.
                        helpArea.Soil = getSoilAtZ(helpProfileLeft, 0.5 * (helpArea.HelpZTopLeft + helpArea.HelpZBottomLeft));
                        GeometryPoint point = new GeometryPoint(helpLeftX, 0.0, 0.5 * (helpArea.HelpZTopLeft +
                            helpArea.HelpZBottomLeft));
                        helpArea.SoilLayer = profile2D.GetSoilLayer(point);
                    }

                    object degreeOfConsolidationConsolidator = null;
                    // Uses the first consolidator that is a UniformLoad; with none, the degree of
                    // consolidation stays 0.
                    foreach (object consolidationItem in consolidationMatrix.Consolidators)
                    {
                        if (consolidationItem is UniformLoad)
                        {
                            degreeOfConsolidationConsolidator = consolidationItem;
                            break;
                        }
                    }

                    helpArea.DegreeOfConsolidationDueToLoad = 0.0;
                    // The extension area has no SoilLayer, so it always keeps 0.
                    if (degreeOfConsolidationConsolidator != null && helpArea.SoilLayer != null)
                    {
                        helpArea.DegreeOfConsolidationDueToLoad = consolidationMatrix.GetConsolidationValue(degreeOfConsolidationConsolidator, helpArea.SoilLayer).Value;
                    }

                    // FillPointsWithTotalStressData later overwrites POP from the soil regardless
                    // of UsePop.
                    if (helpArea.Soil.UsePop)
                    {
                        helpArea.POP = helpArea.Soil.POP;
                    }

                    // These raw values are converted for dilatancy in
                    // FillPointsWithTotalStressData.
                    helpArea.Phi = helpArea.Soil.FrictionAngle;
                    helpArea.Cohesion = helpArea.Soil.Cohesion;
                    helpArea.ShearStrengthModel = helpArea.Soil.ShearStrengthModel;
                    // Help-vertical depths are extrapolated to the edges to give the corner z
                    // values.
                    AreaBoundary helpTopBoundary = this.GetAreaBoundaryValuesByExtrapolation(helpArea.HelpZTopLeft, helpArea.HelpZTopRight);
                    AreaBoundary helpBottomBoundary = this.GetAreaBoundaryValuesByExtrapolation(helpArea.HelpZBottomLeft, helpArea.HelpZBottomRight);

                    // Corners lie on XLeft and XRight, while the HelpZ values stay at the help
                    // verticals for the stress passes.
                    helpArea.TopLeftPoint = new InterpolationPoint { XCoordinate = XLeft, ZCoordinate = helpTopBoundary.LeftValue };
                    helpArea.TopRightPoint = new InterpolationPoint { XCoordinate = XRight, ZCoordinate = helpTopBoundary.RightValue };
                    helpArea.BottomLeftPoint = new InterpolationPoint { XCoordinate = XLeft, ZCoordinate = helpBottomBoundary.LeftValue };
                    helpArea.BottomRightPoint = new InterpolationPoint { XCoordinate = XRight, ZCoordinate = helpBottomBoundary.RightValue };
                    areas.Add(helpArea);
                }
            }
            #endregion
        }
        #endregion public


        #region Internal
        /// <summary>
        /// Extends the line through the values at helpLeftX and helpRightX to XLeft and XRight;
        /// e.g. help x 3.333 and 6.667, edges 0 and 10, values 1 and 2 give slope ≈ 0.300, left ≈
        /// 0.0003, right ≈ 2.9997. It needs CreateHelpverticals to have set distinct help x values,
        /// and a NaN input gives NaN results.
        /// </summary>
        internal AreaBoundary GetAreaBoundaryValuesByExtrapolation(double valueOneThird, double valueTwoThird)
        {
            // function for extrapolation of 2 areaboundary z-coordinates (of 2nd level) to front and back verticals of the column
            double valueLeft, valueRight;
            double helpAtanAngle = 0.0;
            AreaBoundary result;
            // Values that are nearly equal are returned as they are, with angle 0.
            if (Math.Abs(valueOneThird - valueTwoThird) < 0.000001)
            {
                valueLeft = valueOneThird;
                valueRight = valueTwoThird;
                result = new AreaBoundary { LeftValue = valueLeft, RightValue = valueRight, AtanAngle = helpAtanAngle };
                return result;
            }

            helpAtanAngle = Math.Atan2(valueTwoThird - valueOneThird, helpRightX - helpLeftX);
            valueLeft = valueOneThird - (Math.Tan(helpAtanAngle) * (helpLeftX - XLeft));
            valueRight = valueTwoThird + (Math.Tan(helpAtanAngle) * (XRight - helpRightX));
            result = new AreaBoundary { LeftValue = valueLeft, RightValue = valueRight, AtanAngle = helpAtanAngle };
            return result;
        }

        /// <summary>
        /// Setter for internal helpLeftX.
        /// </summary>
        /// <param name="leftX">Internal helpLeftX.</param>
        internal void SetHelpLeftX(int leftX)
        {
            // Sets the help x directly without rounding or refetching the profiles.
            helpLeftX = leftX;
        }

        /// <summary>
        /// Setter for internal helpRightX.
        /// </summary>
        /// <param name="rightX">Internal helpRightX.</param>
        internal void SetHelpRightX(int rightX)
        {
            helpRightX = rightX;
        }

        #endregion Internal

        #region Private
        /// <summary>
        /// Tests if point z coordinate is present in a list.
        /// </summary>
        /// <param name="result">The list with points.</param>
        /// <param name="aZCoor">The z Coordinate.</param>
        /// <returns> </returns>
        private bool isNotPresent(List<double> result, double aZCoor)
        {
            // Returns true when no entry lies within 0.001 (inclusive) of aZCoor; a NaN aZCoor
            // always counts as not present.
            bool present = true;
            foreach (double help in result)
            {
                if (Math.Abs(aZCoor - help) <= 0.001)
                {
                    present = false;
                    break;
                }
            }

            return present;
        }

        /// <summary>
        /// Randpunten bepalen alvorens kolom in te delen.
        /// </summary>
        /// <param name="profile1d">Profile1 d.</param>
        /// <param name="aZFrea">Z phreatisch vlak.</param>
        /// <param name="waterLines">List of Phreatic points.</param>
        /// <param name="helpZPreconBoun"> </param>
        /// <returns></returns>
        private List<double> getZcoordinates(SoilProfile1D profile1d, double aZFrea,
            List<Waternet.IntersectWaterLine> waterLines, double helpZPreconBoun)
        {
            // Requires at least one layer, since the last layer is indexed by LayerCount - 1.
            List<double> result = new List<double>();
            for (int i = 0; i < profile1d.LayerCount; i++)
            {
                // Layer tops within 0.001 of an existing boundary are merged.
                if (isNotPresent(result, profile1d.Layers[i].TopLevel))
                {
                    result.Add(profile1d.Layers[i].TopLevel);
                }
            }

            if (isNotPresent(result, profile1d.Layers[profile1d.LayerCount - 1].BottomLevel))
            {
                result.Add(profile1d.Layers[profile1d.LayerCount - 1].BottomLevel);
            }

            // The preload level is added only when it is set.
            if (!Double.IsNaN(helpZPreconBoun) && isNotPresent(result, helpZPreconBoun))
            {
                result.Add(helpZPreconBoun);
            }

            // The phreatic level is added only below the top of the top layer; NaN fails the test
            // and is skipped.
            if (isNotPresent(result, aZFrea) && aZFrea < profile1d.Layers[0].TopLevel)
            {
                result.Add(aZFrea);
            }

            // Waterline levels are not limited to the soil, so points above the surface are
            // dropped later by CreateAreas.
            if (waterLines != null && waterLines.Count > 0)
            {
                for (int i = 0; i < waterLines.Count; i++)
                {
                    if (isNotPresent(result, waterLines[i].Z))
                    {
                        result.Add(waterLines[i].Z);
                    }
                }
            }

            // An extra boundary below the profile bottom, added without the duplicate check,
            // creates the last area.
            result.Add(profile1d.Layers[profile1d.LayerCount - 1].BottomLevel - Constants.CGeometryExtension);
            // Sorting then reversing gives descending z; e.g. {-5, 0, -2, -5.x} becomes {0, -2,
            // -5, -5.x}.
            result.Sort();
            result.Reverse();
            return result;
        }

        /// <summary>
        /// Hulproutine helpprocedure die de grondeigenschappen van de laag bepaalt.
        /// </summary>
        /// <param name="aSoilProfile">De grondeigenschappen.</param>
        /// <param name="aZCoor">De z-coordinaat.</param>
        /// <returns> </returns>
        private Soil getSoilAtZ(SoilProfile1D aSoilProfile, double aZCoor)
        {
            // First layer containing z (bounds inclusive), so a z on a shared boundary returns the
            // upper layer; otherwise the bottom layer.
            for (int i = 0; i < aSoilProfile.LayerCount; i++)
            {
                if (aZCoor <= aSoilProfile.Layers[i].TopLevel && aZCoor >= aSoilProfile.Layers[i].BottomLevel)
                {
                    return aSoilProfile.Layers[i].Soil;
                }
            }

            return aSoilProfile.Layers[aSoilProfile.LayerCount - 1].Soil;
        }

        /// <summary>
        /// Total stress on the column points.
        /// </summary>
        private void FillPointsWithTotalStressData()
        {
            
            double helpZSoilLeft, helpZSoilRight;
            double helpPorePressBelowFreaLeft = 0;
            double helpPorePressBelowFreaRight = 0;
            double helpPorePressBelowFreaMeanLeft = 0;
            double helpPorePressBelowFreaMeanRight = 0;
            double helpPorePressAboveFreaMeanLeft = 0;
            double helpPorePressAboveFreaMeanRight = 0;
            AreaBoundary extrapolationPore;
            AreaBoundary extrapolationTotal;

            if (Areas.Count > 0)
            {
                // Water standing above the top area adds its weight to the total stress at the
                // surface.
                if (helpZFreaLeft > areas[0].HelpZTopLeft)
                {
                    helpPorePressAboveFreaMeanLeft = (helpZFreaLeft - areas[0].HelpZTopLeft) * GammaWater;
                }

                if (helpZFreaRight > areas[0].HelpZTopRight)
                {
                    helpPorePressAboveFreaMeanRight = (helpZFreaRight - areas[0].HelpZTopRight) * GammaWater;
                }

                extrapolationPore = this.GetAreaBoundaryValuesByExtrapolation(helpPorePressAboveFreaMeanLeft, helpPorePressAboveFreaMeanRight);
                // Soil stress starts at zero at the surface; total stress starts with the water
                // and the interpolated loads.
                areas[0].TopLeftPoint.SoilStress = 0;
                areas[0].TopRightPoint.SoilStress = 0;
                areas[0].TopLeftPoint.TotalStress = extrapolationPore.LeftValue + UniformLoadPermMagnitude + UniformLoadTempMagnitude;
                areas[0].TopRightPoint.TotalStress = extrapolationPore.RightValue + UniformLoadPermMagnitude + UniformLoadTempMagnitude;

            }
            for (int j = 0; j < Areas.Count; j++)
            {

                // Reloads the raw soil values on each call so the conversion below is not applied
                // twice.
                areas[j].Phi = areas[j].Soil.FrictionAngle;
                areas[j].Cohesion = areas[j].Soil.Cohesion;
                areas[j].DilatancyType = areas[j].Soil.DilatancyType;
                areas[j].POP = areas[j].Soil.POP;
                areas[j].OCR = areas[j].Soil.OCR;

                // for non-associated situations, Bishop conversion!
                switch (areas[j].DilatancyType)
                {
                    // Normal makes dilatancy equal to phi, Zero sets 0 and Inverse sets -phi; any
                    // other value leaves Dilatancy unchanged.
                    case Quarovan.Geotechnics.DilatancyType.Normal:
                        areas[j].Dilatancy = areas[j].Soil.FrictionAngle;
                        break;
                    case Quarovan.Geotechnics.DilatancyType.Zero:
                        areas[j].Dilatancy = 0.0;
                        break;
                    case Quarovan.Geotechnics.DilatancyType.Inverse:
                        areas[j].Dilatancy = -areas[j].Soil.FrictionAngle;
                        break;
                }

                // see Dia37, page 31 for explanation of eqns;
                double helpSinPhi = Math.Sin(areas[j].Phi * CDegreeToRad);
                double helpCosPhi = Math.Cos(areas[j].Phi * CDegreeToRad);
                double helpCosDilatancy = Math.Cos(areas[j].Dilatancy * CDegreeToRad);
                double helpSinDilatancy = Math.Sin(areas[j].Dilatancy * CDegreeToRad);
                // Factors are cos(psi)sin(phi)/(1-sin(psi)sin(phi)) and
                // cos(psi)cos(phi)/(1-sin(psi)sin(phi)). For Normal they give phi unchanged and
                // factor 1; for Zero with phi 30 they give atan(0.5) ≈ 26.57 degrees and cohesion
                // × 0.866.
                double helpCosCosDilSinPhi = (helpCosDilatancy * helpSinPhi) / (1.0 - helpSinDilatancy * helpSinPhi);
                double helpCosCosDilCosPhi = (helpCosDilatancy * helpCosPhi) / (1.0 - helpSinDilatancy * helpSinPhi);
                areas[j].Phi = Math.Atan(helpCosCosDilSinPhi) * CRadToDegree;
                areas[j].Cohesion = areas[j].Cohesion * helpCosCosDilCosPhi;

                // begin gegevens berekenen van de totaal en waterspanningen
                // top of area = bottom of previous area
                if (j > 0)
                {
                    // Each area's top stresses continue from the bottom of the area above.
                    areas[j].TopLeftPoint.SoilStress = areas[j - 1].BottomLeftPoint.SoilStress;
                    areas[j].TopRightPoint.SoilStress = areas[j - 1].BottomRightPoint.SoilStress;
                    areas[j].TopLeftPoint.TotalStress = areas[j - 1].BottomLeftPoint.TotalStress;
                    areas[j].TopRightPoint.TotalStress = areas[j - 1].BottomRightPoint.TotalStress;
                }

                // below or above phreatic level, eerst poriepsh van bovenliggende laag bepalen
                if (0.5 * (areas[j].HelpZTopLeft + areas[j].HelpZBottomLeft) < helpZFreaLeft)
                {
                    // Unit weight is chosen by the mid-depth at the left help vertical against
                    // helpZFreaLeft and applied to both sides; e.g. thickness 2 with weight 18
                    // adds 36.
                    helpZSoilLeft = (areas[j].HelpZTopLeft - areas[j].HelpZBottomLeft) * areas[j].Soil.BelowPhreaticLevel;
                    helpZSoilRight = (areas[j].HelpZTopRight - areas[j].HelpZBottomRight) * areas[j].Soil.BelowPhreaticLevel;
                }
                else
                {
                    helpZSoilLeft = (areas[j].HelpZTopLeft - areas[j].HelpZBottomLeft) * areas[j].Soil.AbovePhreaticLevel;
                    helpZSoilRight = (areas[j].HelpZTopRight - areas[j].HelpZBottomRight) * areas[j].Soil.AbovePhreaticLevel;
                }

                // Soil weight is accumulated at the help verticals and then extrapolated to the
                // edges.
                helpPorePressBelowFreaLeft += helpZSoilLeft;
                helpPorePressBelowFreaRight += helpZSoilRight;
                extrapolationPore = this.GetAreaBoundaryValuesByExtrapolation
                    (helpPorePressBelowFreaLeft, helpPorePressBelowFreaRight);

                areas[j].BottomLeftPoint.SoilStress = extrapolationPore.LeftValue;
                areas[j].BottomRightPoint.SoilStress = extrapolationPore.RightValue;
                // Bottom total stress is the accumulated soil weight plus surface water plus both
                // loads.
                helpPorePressBelowFreaMeanLeft =
                     helpPorePressBelowFreaLeft + helpPorePressAboveFreaMeanLeft + UniformLoadTempMagnitude + UniformLoadPermMagnitude;
                helpPorePressBelowFreaMeanRight =
                    helpPorePressBelowFreaRight + helpPorePressAboveFreaMeanRight + UniformLoadTempMagnitude + UniformLoadPermMagnitude;

                extrapolationTotal = this.GetAreaBoundaryValuesByExtrapolation(
                    helpPorePressBelowFreaMeanLeft, helpPorePressBelowFreaMeanRight);
                areas[j].BottomLeftPoint.TotalStress = extrapolationTotal.LeftValue;
                areas[j].BottomRightPoint.TotalStress = extrapolationTotal.RightValue;
            }

            // For SuTable soil, finds the run of consecutive areas with the same Soil (compared
            // with ==), never including the last area. Su is then interpolated linearly from CuTop
            // at the run's top to CuBottom at its bottom; e.g. top -1 with cu 10 and bottom -5
            // with cu 30 gives 15 at -2.
            for (int i = 0; i < Areas.Count - 1; i++)
            {
                if (areas[i].Soil.ShearStrengthModel == ShearStrengthModel.SuTable)
                {
                    // clay and has table
                    int topLayerArea = i;
                    int bottomLayerArea = i;
                    while (bottomLayerArea < Areas.Count - 2
                        && areas[bottomLayerArea + 1].Soil == areas[topLayerArea].Soil)
                    {
                        // go to bottom of 'body of clay'
                        bottomLayerArea++;
                    }

                    double zTopLeft = areas[topLayerArea].TopLeftPoint.ZCoordinate;
                    double zBottomLeft = areas[bottomLayerArea].BottomLeftPoint.ZCoordinate;
                    double cuTop = areas[topLayerArea].Soil.CuTop;
                    double cuBottom = areas[topLayerArea].Soil.CuBottom;
                    double zTopRight = areas[topLayerArea].TopRightPoint.ZCoordinate;
                    double zBottomRight = areas[bottomLayerArea].BottomRightPoint.ZCoordinate;
                    for (int j = topLayerArea; j < bottomLayerArea + 1; j++)
                    {
                        areas[j].TopLeftPoint.SuMeasured
                            = MStabDatafunctions.LinInpolY(zTopLeft, cuTop, zBottomLeft,
                                                        cuBottom, areas[j].TopLeftPoint.ZCoordinate);
                        areas[j].BottomLeftPoint.SuMeasured
                            = MStabDatafunctions.LinInpolY(zTopLeft, cuTop, zBottomLeft,
                                                        cuBottom, areas[j].BottomLeftPoint.ZCoordinate);
                        areas[j].TopRightPoint.SuMeasured
                            = MStabDatafunctions.LinInpolY(zTopRight, cuTop, zBottomRight,
                                                        cuBottom, areas[j].TopRightPoint.ZCoordinate);
                        areas[j].BottomRightPoint.SuMeasured
                            = MStabDatafunctions.LinInpolY(zTopRight, cuTop, zBottomRight,
                                                        cuBottom, areas[j].BottomRightPoint.ZCoordinate);
                        areas[j].TopLayerArea = areas[topLayerArea];
                        areas[j].BottomLayerArea = areas[bottomLayerArea];
                    }

                    // Skips past the run; the loop's increment moves to the first area after it.
                    i = bottomLayerArea;
                }
            }

            // laatste kolom, na laatste polygoon
            if (Areas.Count == 0)
            {
               return;
            }

            // The extension area's su continues from the area above: its top takes the su at the
            // bottom of that area, and its bottom adds that area's su difference per unit height
            // times this area's thickness. A zero-height area above gives gradient 0, and at least
            // two areas are needed.
            if (areas[Areas.Count - 1].Soil.ShearStrengthModel == ShearStrengthModel.SuTable)
            {
                // clay and has table
                double hoogteVerschil = areas[Areas.Count - 2].TopLeftPoint.ZCoordinate
                    - areas[Areas.Count - 2].BottomLeftPoint.ZCoordinate;
                double gradient = 0.0;
                if (hoogteVerschil > 0.0)
                {
                    gradient = (areas[Areas.Count - 2].TopLeftPoint.SuMeasured -
                    areas[Areas.Count - 2].BottomLeftPoint.SuMeasured)
                    / hoogteVerschil;
                }

                areas[Areas.Count - 1].TopLeftPoint.SuMeasured
                    = areas[Areas.Count - 2].BottomLeftPoint.SuMeasured;
                areas[Areas.Count - 1].BottomLeftPoint.SuMeasured
                    = areas[Areas.Count - 1].TopLeftPoint.SuMeasured + gradient
                    * (areas[Areas.Count - 1].TopLeftPoint.ZCoordinate
                    - areas[Areas.Count - 1].BottomLeftPoint.ZCoordinate);

                hoogteVerschil = areas[Areas.Count - 2].TopRightPoint.ZCoordinate
                    - areas[Areas.Count - 2].BottomRightPoint.ZCoordinate;
                gradient = 0.0;
                if (hoogteVerschil > 0.0)
                {
                    gradient = (areas[Areas.Count - 2].TopRightPoint.SuMeasured -
                   areas[Areas.Count - 2].BottomRightPoint.SuMeasured)
                   / hoogteVerschil;
                }

                areas[Areas.Count - 1].TopRightPoint.SuMeasured
                    = areas[Areas.Count - 2].BottomRightPoint.SuMeasured;
                areas[Areas.Count - 1].BottomRightPoint.SuMeasured
                    = areas[Areas.Count - 1].TopRightPoint.SuMeasured + gradient
                    * (areas[Areas.Count - 1].TopRightPoint.ZCoordinate
                    - areas[Areas.Count - 1].BottomRightPoint.ZCoordinate);
            }
        }

        /// <summary>
        /// Fill with waternetpressures.
        /// </summary>
        /// <param name="waternet">The waternet.</param>
        private void FillPointsWithWaternetPressures(Waternet waternet)
        {
            for (int j = 0; j < Areas.Count; j++)
            {
                // Waternet pore pressure is taken at the help verticals for each area's top and
                // bottom and extrapolated to the edges.
                double helppntLinePressLeftTop = waternet.GetPorePressure(helpLeftX, areas[j].HelpZTopLeft, double.MaxValue, true);
                double helppntLinePressRightTop = waternet.GetPorePressure(helpRightX, areas[j].HelpZTopRight, double.MaxValue, true);
                AreaBoundary extrapolation = this.GetAreaBoundaryValuesByExtrapolation(helppntLinePressLeftTop, helppntLinePressRightTop);
                areas[j].TopLeftPoint.PnLinePore = extrapolation.LeftValue;
                areas[j].TopRightPoint.PnLinePore = extrapolation.RightValue;

                double helppntLinePressLeftBottom = waternet.GetPorePressure(helpLeftX, areas[j].HelpZBottomLeft, double.MaxValue, false);
                double helppntLinePressRightBottom = waternet.GetPorePressure(helpRightX, areas[j].HelpZBottomRight, double.MaxValue, false);
                AreaBoundary extrapolationBottom = this.GetAreaBoundaryValuesByExtrapolation(helppntLinePressLeftBottom, helppntLinePressRightBottom);
                areas[j].BottomLeftPoint.PnLinePore = extrapolationBottom.LeftValue;
                areas[j].BottomRightPoint.PnLinePore = extrapolationBottom.RightValue;
            }
        }

        /// <summary>
        /// Fills the points with pore pressures due to DegreeofConsolidation load.
        /// </summary>
        private void FillPointsWithPorePressuresDueToDegreeOfConsolidationLoad()
        {
            for (int k = 0; k < Areas.Count; k++)
            {
                double meanNonVacuumPorePressure;

                // An area counts as above the phreatic line only when both edge mid-depths lie
                // above the edge phreatic levels.
                double zLeftMean = 0.5 * (areas[k].TopLeftPoint.ZCoordinate + areas[k].BottomLeftPoint.ZCoordinate);
                double zRightMean = 0.5 * (areas[k].TopRightPoint.ZCoordinate + areas[k].BottomRightPoint.ZCoordinate);
                if (zLeftMean > ZFreaLeft && zRightMean > ZFreaRight)
                {
                    // above phreatic line
                    meanNonVacuumPorePressure = 0;
                }
                else
                {
                    // below phreatic line
                    meanNonVacuumPorePressure = UniformLoadTempMagnitude;
                }

                // Excess equals the unconsolidated share of the temporary load, with the degree in
                // percent; e.g. degree 60 with load 10 gives 4 on all four corners.
                double degreeOfConsolidationPoreWaterPressure =
                    (1 - areas[k].DegreeOfConsolidationDueToLoad / 100.0) * meanNonVacuumPorePressure;
                areas[k].TopLeftPoint.PorePressureDueToDegreeofConsolidationLoad = degreeOfConsolidationPoreWaterPressure;
                areas[k].TopRightPoint.PorePressureDueToDegreeofConsolidationLoad = degreeOfConsolidationPoreWaterPressure;
                areas[k].BottomLeftPoint.PorePressureDueToDegreeofConsolidationLoad = degreeOfConsolidationPoreWaterPressure;
                areas[k].BottomRightPoint.PorePressureDueToDegreeofConsolidationLoad = degreeOfConsolidationPoreWaterPressure;
            }
        }

        /// <summary>
        /// Total overlying pore pressures.
        /// </summary>
        private void FillPointsWithTotalPorePressures()
        {
            for (int k = 0; k < Areas.Count; k++)
            {
                areas[k].TopLeftPoint.TotalPore
                    = areas[k].TopLeftPoint.PnLinePore + areas[k].TopLeftPoint.PorePressureDueToDegreeofConsolidationLoad;
                areas[k].TopRightPoint.TotalPore
                    = areas[k].TopRightPoint.PnLinePore + areas[k].TopRightPoint.PorePressureDueToDegreeofConsolidationLoad;
                areas[k].BottomLeftPoint.TotalPore
                    = areas[k].BottomLeftPoint.PnLinePore + areas[k].BottomLeftPoint.PorePressureDueToDegreeofConsolidationLoad;
                areas[k].BottomRightPoint.TotalPore
                    = areas[k].BottomRightPoint.PnLinePore + areas[k].BottomRightPoint.PorePressureDueToDegreeofConsolidationLoad;
            }
        }

        private void FillPointsWithEffectiveStresses()
        {
            for (int k = 0; k < Areas.Count; k++)
            {
                areas[k].TopLeftPoint.EffectiveStress
                    = areas[k].TopLeftPoint.TotalStress - areas[k].TopLeftPoint.TotalPore;
                areas[k].TopRightPoint.EffectiveStress
                    = areas[k].TopRightPoint.TotalStress - areas[k].TopRightPoint.TotalPore;
                areas[k].BottomLeftPoint.EffectiveStress
                    = areas[k].BottomLeftPoint.TotalStress - areas[k].BottomLeftPoint.TotalPore;
                areas[k].BottomRightPoint.EffectiveStress
                    = areas[k].BottomRightPoint.TotalStress - areas[k].BottomRightPoint.TotalPore;
            }
        }

        /// <summary>
        /// Fills the points with preload stress data.
        /// </summary>
        private void FillPointsWithPreLoadStressData()
        {
            double helpZSoilLeft, helpZSoilRight;
            double helpPorePressBelowFreaLeft = 0;
            double helpPorePressBelowFreaRight = 0;
            AreaBoundary extrapolation;

            if (Areas.Count > 0)
            {
                // Preload stress is zero at the surface.
                areas[0].TopLeftPoint.PreLoadStress = 0;
                areas[0].TopRightPoint.PreLoadStress = 0;
            }
            for (int j = 0; j < Areas.Count; j++)
            {
                if (j > 0)
                {
                    // Tops are chained from the bottoms of the area above, even when the boundary
                    // is unset and no bottoms were written in this pass.
                    areas[j].TopLeftPoint.PreLoadStress = areas[j - 1].BottomLeftPoint.PreLoadStress;
                    areas[j].TopRightPoint.PreLoadStress = areas[j - 1].BottomRightPoint.PreLoadStress;
                }

                // preconsolidatietoestand alleen zolang binnen preconsolidatiegrens
                if (!Double.IsNaN(ZPreConBoundaryLeft))
                {
                    // An area counts while its top at the left help vertical is at or below the
                    // edge boundary plus 0.001. It accumulates soil weight like the total stress
                    // pass, but without water or loads.
                    if (areas[j].HelpZTopLeft <= (ZPreConBoundaryLeft + 0.001))
                    {
                        // preconsolidatietoestand alleen zolang binnen preconsolidatiegrens
                        if (0.5 * (areas[j].HelpZTopLeft + areas[j].HelpZBottomLeft) < helpZFreaLeft)
                        {
                            helpZSoilLeft = (areas[j].HelpZTopLeft - areas[j].HelpZBottomLeft) * areas[j].Soil.BelowPhreaticLevel;
                            helpZSoilRight = (areas[j].HelpZTopRight - areas[j].HelpZBottomRight) *
                                areas[j].Soil.BelowPhreaticLevel;
                        }
                        else
                        {
                            helpZSoilLeft = (areas[j].HelpZTopLeft - areas[j].HelpZBottomLeft) * areas[j].Soil.AbovePhreaticLevel;
                            helpZSoilRight = (areas[j].HelpZTopRight - areas[j].HelpZBottomRight) *
                                areas[j].Soil.AbovePhreaticLevel;
                        }

                        helpPorePressBelowFreaLeft += helpZSoilLeft;
                        helpPorePressBelowFreaRight += helpZSoilRight;
                        extrapolation = this.GetAreaBoundaryValuesByExtrapolation(
                            helpPorePressBelowFreaLeft, helpPorePressBelowFreaRight);
                        areas[j].BottomLeftPoint.PreLoadStress = extrapolation.LeftValue;
                        areas[j].BottomRightPoint.PreLoadStress = extrapolation.RightValue;
                    }
                    else
                    {
                        // binnen preconsolidatiezone
                        areas[j].BottomLeftPoint.PreLoadStress = 0;
                        // Areas above the boundary get zero preload stress at the bottom, while
                        // the running sum keeps the totals already gathered.
                        areas[j].BottomRightPoint.PreLoadStress = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Rounds the value at three digits.
        /// </summary>
        /// <param name="valueLeft">The value left.</param>
        /// <returns> </returns>
        private static double RoundThreeDigits(double valueLeft)
        {
            // A midpoint rounds away from zero instead of to the even digit.
            return Math.Round(valueLeft, 3, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Returns value at two third
        /// </summary>
        /// <returns> </returns>
        private double GetXAtTwoThird()
        {
            // E.g. XLeft 3, XRight 9 gives 7.
            return XLeft + ((XRight - XLeft) * 2 / 3);
        }

        /// <summary>
        /// Returns value as one third.
        /// </summary>
        /// <returns> </returns>
        private double GetXAtOneThird()
        {
            // E.g. XLeft 3, XRight 9 gives 5.
            return XLeft + (XRight - XLeft) / 3;
        }

        /// <summary>
        /// Shows min en max values as a tekstsstring.
        /// </summary>
        /// <returns> </returns>
        public override string ToString()
        {
            // E.g. XLeft 3 and XRight 9 give "3.00 - 9.00", using the current culture's decimal
            // separator.
            return String.Format("{0:F2} - {1:F2}", this.XLeft, this.XRight);
        }

        #endregion Private
    }
}
