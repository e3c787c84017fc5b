/*
 * Builds the grid of vertical interpolation columns that the stability calculation reads soil,
 * water and stress data from. Setters store the profile, waternet, surface lines, loads,
 * preconsolidation stresses and uplift factor tables, and none of them does any work.
 * StartPreProcessing, or UpdatePreprocessing after clearing earlier results, then collects every
 * relevant x coordinate, sorts it, and turns each pair of neighbouring x values into a column
 * whose areas are filled in a fixed sequence of per-column steps. It then assigns POP values,
 * multiplication factors on cohesion and phi, and finally one extra column at each outer edge.
 * Lookups such as GetColumnAtX keep a cached column index between calls, so they assume the
 * columns are sorted by x.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Consolidation;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.Language;
using Quarovan.Standard.Logging;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Class for preprocessing in the calculation.
    /// </summary>
    public class PreProcesStabilityCalculation
    {
        /// <summary>
        /// Array that contains the POP's in a soil.
        /// </summary>
        internal List<CalculatePopSoil> popsInSoilArray = new List<CalculatePopSoil>();

        /// <summary>
        /// List of X-coördinates.
        /// </summary>
        internal List<double> xCoordList = new List<double>();

        /// <summary>
        /// Constraints of the slipplane.
        /// </summary>
        private SlipplaneConstraints constraints;

        /// <summary>
        /// List with changingPoints that are vertical.
        /// </summary>
        private List<GeometryPoint> changingPoints = new List<GeometryPoint>();

        /// <summary>
        /// Storage of degreeOfConsolidation loads for calculation purposes.
        /// </summary>
        private DegreeofConsolidationMatrix degreeOfConsolidationLoads = new DegreeofConsolidationMatrix();

        /// <summary>
        /// List of interpolation columns.
        /// </summary>
        private List<InterpolationColumn> interpolationColumns = new List<InterpolationColumn>();

        /// <summary>
        /// The last used column in searching.
        /// </summary>
        private int lastUsedColumn;

        /// <summary>
        /// Array of multiplicationFactors due to uplift.
        /// </summary>
        private List<MultiplicationFactorOnCPhiForUplift> multiplicationFactorsArray = new List<MultiplicationFactorOnCPhiForUplift>();

        /// <summary>
        /// Array of preconsolidationStress points.
        /// </summary>
        private List<PreConsolidationStress> preconStressArray = new List<PreConsolidationStress>();

        /// <summary>
        /// Model factor for preconsolidation pressure.
        /// </summary>
        private double preconsolidationStressModelFactor = 1;

        /// <summary>
        /// The preload surfaceline.
        /// </summary>
        private GeometryPointString preloadSurfaceLine = new GeometryPointString();

        /// <summary>
        /// Profile that is calculated.
        /// </summary>
        private SoilProfile2D profile2D;

        /// <summary>
        /// Surfaceline that is calculated.
        /// </summary>
        private SurfaceLine2 surfaceLine;

        /// <summary>
        /// Waternet that is calculated.
        /// </summary>
        private Waternet waternet;

        /// <summary>
        /// List of uniform loads.
        /// </summary>
        private List<UniformLoad> uniformLoads = new List<UniformLoad>();

        /// <summary>
        /// Gets the constraints.
        /// </summary>
        /// <value>The constraints.</value>
        public SlipplaneConstraints Constraints
        {
            get
            {
                return constraints;
            }
        }

        /// <summary>
        /// Gets the profile2 D.
        /// </summary>
        /// <value>The profile2 D.</value>
        public SoilProfile2D Profile2D
        {
            get
            {
                return profile2D;
            }
        }

        /// <summary>
        /// Gets the waternet.
        /// </summary>
        /// <value>The waternet.</value>
        public Waternet Waternet
        {
            get
            {
                return waternet;
            }
        }

        /// <summary>
        /// Gets the surface line.
        /// </summary>
        /// <value>The surface line.</value>
        public SurfaceLine2 SurfaceLine
        {
            get
            {
                return surfaceLine;
            }
        }

        /// <summary>
        /// Gets the uniform loads.
        /// </summary>
        /// <value>The uniform loads.</value>
        public List<UniformLoad> UniformLoads
        {
            get
            {
                return uniformLoads;
            }
        }

        /// <summary>
        /// Gets the interpolation columns.
        /// </summary>
        /// <value>The interpolation columns.</value>
        public List<InterpolationColumn> InterpolationColumns
        {
            get
            {
                // Returns the live list, so edits through it change the grid; UpdatePreprocessing
                // replaces the list instead of clearing it, so a reference obtained earlier keeps
                // the old columns.
                return interpolationColumns;
            }
        }

        /// <summary>
        /// Gets the changing points.
        /// </summary>
        /// <value>The changing points.</value>
        public List<GeometryPoint> ChangingPoints
        {
            get
            {
                return changingPoints;
            }
        }

        /// <summary>
        /// Gets the preload surface line.
        /// </summary>
        /// <value>The preload surface line.</value>
        public GeometryPointString PreloadSurfaceLine
        {
            get { return preloadSurfaceLine; }
        }

        /// <summary>
        /// Gets or sets the preconsolidation stress model factor.
        /// </summary>
        /// <value>The preconsolidation stress model factor.</value>
        public double PreconsolidationStressModelFactor
        {
            get { return preconsolidationStressModelFactor; }
            set { preconsolidationStressModelFactor = value; }
        }

        /// <summary>
        /// Sets the soil profile2 D.
        /// </summary>
        /// <param name="profile">The profile.</param>
        public void SetSoilProfile2D(SoilProfile2D profile)
        {
            // Only stores the reference; the grid is rebuilt from it only when StartPreProcessing
            // or UpdatePreprocessing runs next.
            profile2D = profile;
        }

        /// <summary>
        /// Sets the pre-consolidation stress.
        /// </summary>
        /// <param name="preConsolidationStressList">The pre-consolidation stress list.</param>
        public void SetPreConsolidationStress(List<PreConsolidationStress> preConsolidationStressList)
        {
            // The list is kept by reference, so later changes to it by the caller are seen on the
            // next preprocessing run.
            preconStressArray = preConsolidationStressList;
        }

        /// <summary>
        /// Sets the multiplication factor on C and Phi.
        /// </summary>
        /// <param name="multiplicationFactorOnCPhiList">The multiplication factor on C phi list.</param>
        public void SetMultiplicationFactorOnCPhi(List<MultiplicationFactorOnCPhiForUplift> multiplicationFactorOnCPhiList)
        {
            multiplicationFactorsArray = multiplicationFactorOnCPhiList;
        }

        /// <summary>
        /// Sets the waternet.
        /// </summary>
        /// <param name="waternetExt">The waternet ext.</param>
        public void SetWaternet(Waternet waternetExt)
        {
            waternet = waternetExt;
        }

        /// <summary>
        /// Sets the surface line.
        /// </summary>
        /// <param name="surfaceLine">The surface line.</param>
        public void SetSurfaceLine(SurfaceLine2 surfaceLine)
        {
            this.surfaceLine = surfaceLine;
        }

        /// <summary>
        /// Sets the uniform loads.
        /// </summary>
        /// <param name="uniformLoads">The uniform loads.</param>
        public void SetUniformLoads(List<UniformLoad> uniformLoads)
        {
            // Stored by reference; DeterminePointsAtXFromProfile2DSurfaces later sets SurfaceLine2
            // on each load in this list.
            this.uniformLoads = uniformLoads;
        }

        /// <summary>
        /// Sets the degreeOfConsolidation loads.
        /// </summary>
        /// <param name="consolidationMatrix">The construction StAge matrix.</param>
        public void SetDegreeOfConsolidationLoads(DegreeofConsolidationMatrix consolidationMatrix)
        {
            degreeOfConsolidationLoads = consolidationMatrix;
        }

        /// <summary>
        /// Sets the preload surface line.
        /// </summary>
        /// <param name="preloadSurfaceLine">The preload surface line.</param>
        public void SetPreloadSurfaceLine(GeometryPointString preloadSurfaceLine)
        {
            this.preloadSurfaceLine = preloadSurfaceLine;
        }

        /// <summary>
        /// Updates the preprocessing.
        /// </summary>
        public void UpdatePreprocessing()
        {
            // Each accumulating collection is reset first, because AddXcoordinate skips x values
            // already in xCoordList and the point and POP lists are only appended to, so a second
            // run would otherwise mix in old data.
            interpolationColumns = new List<InterpolationColumn>();
            xCoordList.Clear();
            changingPoints.Clear();
            popsInSoilArray.Clear();
            // The cached search index must be reset because it may be past the end of the new,
            // possibly shorter, column list.
            lastUsedColumn = 0;
            StartPreProcessing();
        }

        /// <summary>
        /// Sorts the points.
        /// </summary>
        public void SortPoints()
        {
            // Columns are built from consecutive entries, so the x values must be ascending before
            // CreateInterpolationColumns runs.
            xCoordList.Sort();
        }

        /// <summary>
        /// Creates the interpolation columns.
        /// </summary>
        public void CreateInterpolationColumns()
        {
            interpolationColumns.Clear();
            // With n sorted x values this gives n - 1 columns, one per neighbouring pair; for x =
            // [0, 3, 7] the columns are [0, 3] and [3, 7], and fewer than two x values give no
            // columns.
            for (int i = 0; i <= xCoordList.Count - 2; i++)
            {
                InterpolationColumn c = new InterpolationColumn();
                c.XLeft = xCoordList[i];
                c.XRight = xCoordList[i + 1];
                interpolationColumns.Add(c);
            }
        }

        /// <summary>
        /// Adds the extended interpolation columns.
        /// </summary>
        public void AddExtendedInterpolationColumns()
        {
            //left columns
            if (interpolationColumns.Count > 0)
            {
                // The left extension is built from the first real column, so it starts with that
                // column's areas and data.
                InterpolationColumn newExtendedColumnLeft = new InterpolationColumn(interpolationColumns[0]);
                newExtendedColumnLeft.XRight = interpolationColumns[0].XLeft;
                // The new column ends where the first column starts and reaches
                // Constants.CGeometryExtension further to the left.
                newExtendedColumnLeft.XLeft = newExtendedColumnLeft.XRight - Constants.CGeometryExtension;

                // The source column's areas are read with the new column's area index, so both
                // must hold the same number of areas in the same order.
                for (int j = 0; j < newExtendedColumnLeft.Areas.Count; j++)
                {
                    newExtendedColumnLeft.Areas[j].POP = interpolationColumns[0].Areas[j].POP;
                    newExtendedColumnLeft.Areas[j].OCR = interpolationColumns[0].Areas[j].OCR;

                    newExtendedColumnLeft.Areas[j].TopRightPoint.CopyStressdata(newExtendedColumnLeft.Areas[j].TopLeftPoint);
                    newExtendedColumnLeft.Areas[j].BottomRightPoint.CopyStressdata(newExtendedColumnLeft.Areas[j].BottomLeftPoint);
                }

                // Inserting at the front keeps the list sorted by x, which GetColumnAtX relies on.
                interpolationColumns.Insert(0, newExtendedColumnLeft);
            }


            //righthand columns
            if (interpolationColumns.Count > 0)
            {
                // Count - 1 still points at the original last column here, even after the left
                // insert, because that insert went to the front.
                InterpolationColumn newExtendedColumnRight = new InterpolationColumn(interpolationColumns[interpolationColumns.Count - 1]);
                newExtendedColumnRight.XRight = interpolationColumns[interpolationColumns.Count - 1].XRight + Constants.CGeometryExtension;
                // XLeft works out to the old last XRight, so the right extension spans from the
                // grid's right edge outward by Constants.CGeometryExtension.
                newExtendedColumnRight.XLeft = newExtendedColumnRight.XRight - Constants.CGeometryExtension;

                for (int j = 0; j < newExtendedColumnRight.Areas.Count; j++)
                {
                    newExtendedColumnRight.Areas[j].POP = interpolationColumns[interpolationColumns.Count - 1].Areas[j].POP;
                    newExtendedColumnRight.Areas[j].OCR = interpolationColumns[interpolationColumns.Count - 1].Areas[j].OCR;

                    newExtendedColumnRight.Areas[j].TopLeftPoint.CopyStressdata(newExtendedColumnRight.Areas[j].TopRightPoint);
                    newExtendedColumnRight.Areas[j].BottomLeftPoint.CopyStressdata(newExtendedColumnRight.Areas[j].BottomRightPoint);
                }
                // Appended last so the list stays in ascending x order.
                interpolationColumns.Add(newExtendedColumnRight);
            }
        }

        /// <summary>
        /// Removes the extended interpolation columns.
        /// </summary>
        public void RemoveExtendedInterpolationColumns()
        {
            if (interpolationColumns.Count > 0)
            {
                // The last column is removed before the first so that each call picks an end
                // column as it was added by AddExtendedInterpolationColumns.
                interpolationColumns.Remove(interpolationColumns[interpolationColumns.Count - 1]);
                interpolationColumns.Remove(interpolationColumns[0]);
            }
        }

        /// <summary>
        /// Creates the help verticals.
        /// </summary>
        public void CreateHelpVerticals()
        {
            // Each column receives the whole 2D profile and decides its own vertical subdivision;
            // no column depends on another here.
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                interpolationColumns[i].CreateHelpverticals(profile2D);
            }
        }

        /// <summary>
        /// Adds the column data.
        /// </summary>
        public void AddColumnData()
        {
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                // Every column gets the same waternet, preload line and uniform load list; the
                // column itself picks what falls within its x range.
                interpolationColumns[i].AddColumnData(waternet, preloadSurfaceLine, uniformLoads);
            }
        }

        /// <summary>
        /// Creates the areas.
        /// </summary>
        public void CreateAreas()
        {
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                // The degree-of-consolidation loads enter the grid only through this step.
                interpolationColumns[i].CreateAreas(profile2D, waternet, preloadSurfaceLine, degreeOfConsolidationLoads);
            }
        }

        /// <summary>
        /// Determines the column data.
        /// </summary>
        public void DetermineColumnData()
        {
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                interpolationColumns[i].DetermineColumnData();
            }
        }

        /// <summary>
        /// Fills the points with data.
        /// </summary>
        public void FillPointsWithData()
        {
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                interpolationColumns[i].FillPointsWithData(waternet);
            }
        }

        /// <summary>
        /// Gets the area at xz.
        /// </summary>
        /// <param name="xCoor">The x coor.</param>
        /// <param name="zCoor">The z coor.</param>
        /// <returns>Area at xz.</returns>
        public InterpolationArea GetAreaAtXZ(double xCoor, double zCoor)
        {
            InterpolationColumn searchcol = GetColumnAtX(xCoor);
            // A lookup in two stages: GetColumnAtX finds the column by x, then that column's
            // getArea finds the area containing z.
            return searchcol.getArea(zCoor);
        }

        /// <summary>
        /// Gets the interpolation column at given X.
        /// </summary>
        /// <param name="aXCoor">A Xcoor.</param>
        /// <returns>The column at given x.</returns>
        public InterpolationColumn GetColumnAtX(double aXCoor)
        {
            // If the query lies left of the cached column, the scan restarts from the first
            // column; otherwise it continues forward from the cache, which makes runs of
            // increasing x cheap.
            if (aXCoor < interpolationColumns[lastUsedColumn].XLeft)
            {
                lastUsedColumn = 0;
            }

            // The scan only moves right, so it depends on the columns being sorted by ascending x.
            for (int i = lastUsedColumn; i < interpolationColumns.Count; i++)
            {
                if (interpolationColumns[i].XIsInColumn(aXCoor))
                {
                    lastUsedColumn = i;
                    return interpolationColumns[i];
                }
            }
            // Null means no column from the starting index onward contains x, for example when x
            // lies outside the grid.
            return null;
        }

        /// <summary>
        /// Determines the z freaatic level at X.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <returns>The freatic level.</returns>
        public double DetermineZFreaAtX(double x)
        {
            return GetColumnAtX(x).ZFrea;
        }

        /// <summary>
        /// Determines the _pop.
        /// </summary>
        /// <param name="Xmid">The xmid.</param>
        /// <param name="xleft">The xleft.</param>
        /// <param name="xright">The xright.</param>
        /// <param name="popSoilsAr">The pop soils.</param>
        /// <returns>Returns the pop at given coordinates.</returns>
        private double DeterminePop(double Xmid, double xleft, double xright, List<CalculatePopSoil> popSoilsAr)
        {
            //if only one soil then return pop that soil
            if (popSoilsAr.Count == 1)
            {
                // With a single stress point for this soil, every column gets that point's POP
                // regardless of distance.
                return popSoilsAr[0].Pop;
            }

            double popmid = 0;
            double popsum = 0;
            double number = 0;
            // dx1 starts large so that the first point outside the column always becomes the
            // nearest candidate.
            double dx1 = 100000;
            bool found = false;
            for (int i = 0; i < popSoilsAr.Count; i++)
            {
                // Only points strictly inside the column count; a point exactly on XLeft or XRight
                // is treated as outside and competes on distance instead.
                if (popSoilsAr[i].XCoor > xleft && popSoilsAr[i].XCoor < xright)
                {
                    //point in middle of column
                    popsum += popSoilsAr[i].Pop;
                    found = true;
                    number++;
                }
                else
                {
                    // For points outside the column, the smallest distance to the column centre is
                    // tracked in dx1.
                    if (Math.Abs(Xmid - popSoilsAr[i].XCoor) < dx1)
                    {
                        popmid = popSoilsAr[i].Pop;
                        dx1 = Math.Abs(Xmid - popSoilsAr[i].XCoor);
                    }
                }
            }

            // Points inside the column take priority: their POPs are averaged and distance is
            // ignored.
            if (found)
            {
                return popsum / number;
            }
            else
            {
                for (int i = 0; i < popSoilsAr.Count; i++)
                {
                    // No point lies inside here, so popsum is still zero, and every point within
                    // 0.001 of the smallest distance is averaged; for Xmid 5 with points at x 2
                    // (POP 10), 8 (POP 20) and 12 (POP 30), the first two tie at distance 3 and
                    // give 15.
                    double dx2 = Math.Abs(Xmid - popSoilsAr[i].XCoor);
                    //point closest to middle of column 
                    if (Math.Abs(dx2 - dx1) < 0.001)
                    {
                        popsum += popSoilsAr[i].Pop;
                        number++;
                    }
                }
                // With an empty list, number stays zero and the method returns 0.
                if (number > 0)
                {
                    popmid = popsum / number;
                }
            }
            return popmid;
        }

        /// <summary>
        /// Fills the areas in columns with pop.
        /// </summary>
        /// <param name="interpolationCol">The interpolation col.</param>
        /// <param name="soil">The soil.</param>
        /// <param name="popSoilsAr">The pop soils.</param>
        private void FillAreasInColumnsWithPop(InterpolationColumn interpolationCol, Soil soil, List<CalculatePopSoil> popSoilsAr)
        {
            double xleft = interpolationCol.XLeft;
            double xright = interpolationCol.XRight;
            double Xmid = (xleft + xright) / 2;

            foreach (InterpolationArea ar in interpolationCol.Areas)
            {
                // Areas are matched to the soil by reference comparison with ==, and every
                // matching area in the column gets the same POP.
                if (ar.Soil == soil)
                {
                    // The column's centre and bounds decide which stress points count, so all
                    // areas of this soil in one column share one value.
                    ar.POP = DeterminePop(Xmid, xleft, xright, popSoilsAr);
                }
            }
        }

        /// <summary>
        /// Determines the pop for new soil name.
        /// </summary>
        /// <param name="soil">The aSoil.</param>
        public void DeterminePopForNewSoilName(Soil soil)
        {
            // Only stress points in this soil affect its areas; points in other soils are ignored
            // here.
            List<CalculatePopSoil> popSoils = new List<CalculatePopSoil>();

            for (int j = 0; j < popsInSoilArray.Count; j++)
            {
                if (soil == popsInSoilArray[j].Soil)
                {
                    popSoils.Add(popsInSoilArray[j]);
                }
            }

            // Columns where no area has this soil still pass through, but
            // FillAreasInColumnsWithPop changes nothing in them.
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                FillAreasInColumnsWithPop(interpolationColumns[i], soil, popSoils);
            }
        }

        /// <summary>
        /// Interpolates the pop between startIndex and endIndex.
        /// </summary>
        /// <param name="Col">The col.</param>
        /// <param name="StartIndex">The start index.</param>
        /// <param name="EndIndex">The end index.</param>
        /// <param name="searchindex">The searchindex.</param>
        /// <returns>Interpolated pop.</returns>
        public double InterpolatePop(InterpolationColumn Col, int StartIndex, int EndIndex, int searchindex)
        {
            // The mid z of each area serves as the abscissa, so POP is interpolated over depth
            // within one column.
            double x0 = Col.Areas[StartIndex].DetermineZCoorMid();
            double y0 = Col.Areas[StartIndex].POP;
            double x1 = Col.Areas[EndIndex].DetermineZCoorMid();
            double y1 = Col.Areas[EndIndex].POP;
            double xi = Col.Areas[searchindex].DetermineZCoorMid();

            // POP at searchindex comes from the two bracketing areas' mid-z and POP pairs passed
            // to MStabDatafunctions.LinInpolY.
            return MStabDatafunctions.LinInpolY(x0, y0, x1, y1, xi);
        }

        /// <summary>
        /// Fills the not used areas in columns with pop by interpolation.
        /// </summary>
        /// <param name="interpolationCol">The interpolation col.</param>
        public void FillNotUsedAreasInColumnsWithPopByInterpolation(InterpolationColumn interpolationCol)
        {
            // An area counts as used when its POP is not below -0.001, which separates real values
            // from the -1 set by SetPopInAreasAtminusValue.
            List<int> usedareas = new List<int>();
            for (int i = 0; i < interpolationCol.Areas.Count; i++)
            {
                // usedareas ends up in ascending index order, which the bracketing search below
                // depends on.
                if (interpolationCol.Areas[i].POP > -0.001)
                {
                    usedareas.Add(i);
                }
            }

            // A column without any used area is left unchanged here and is handled by
            // FillNotUsedColumnsWithPop.
            if (usedareas.Count > 0)
            {
                for (int i = 0; i < interpolationCol.Areas.Count; i++)
                {
                    if (interpolationCol.Areas[i].POP < -0.001)
                    {
                        if (i > usedareas[usedareas.Count - 1])
                        {
                            // Areas after the last used index copy its POP; areas before the first
                            // used index copy the first one's POP.
                            interpolationCol.Areas[i].POP = interpolationCol.Areas[usedareas[usedareas.Count - 1]].POP;
                        }
                        else if (i < usedareas[0])
                        {
                            interpolationCol.Areas[i].POP = interpolationCol.Areas[usedareas[0]].POP;
                        }
                        else
                        {
                            // An area between two used indices has exactly one pair with
                            // usedareas[j] < i < usedareas[j + 1]; for used indices 1 and 4, areas
                            // 2 and 3 are interpolated between them. When j reaches the last
                            // entry, the first test already fails, so usedareas[j + 1] is never
                            // read.
                            for (int j = 0; j < usedareas.Count; j++)
                            {
                                if (i > usedareas[j] && i < usedareas[j + 1])
                                {
                                    interpolationCol.Areas[i].POP = InterpolatePop(interpolationCol, usedareas[j], usedareas[j + 1], i);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start the preprocessing.
        /// </summary>
        public void StartPreProcessing()
        {
            // The order matters: x values must be collected and sorted before the columns exist,
            // and the columns must be filled before any POP or factor is assigned.
            DeterminePointsAtXFromProfile2DSurfaces();
            SortPoints();
            CreateInterpolationColumns();
            CreateHelpVerticals();
            AddColumnData();
            CreateAreas();
            DetermineColumnData();
            FillPointsWithData();
            // POP is set only when at least one preconsolidation stress point exists, both from
            // the stress points and from soils' own POP values. The user-defined POP runs second
            // so that it overwrites computed values.
            if (preconStressArray.Count > 0)
            {
                FillAreasWithPreconsolidationStressData();
                FillAreasInColumnsWithUserDefinedPop();
            }
            // Multiplication factors are reset and recomputed on every run, whether or not stress
            // points exist.
            FillAreasInColumnsWithMultiplicationFactor();
            // Extension columns are added last so that they copy POP and OCR values that are
            // already final.
            AddExtendedInterpolationColumns();
        }

        /// <summary>
        /// Sets the slip plane constraints.
        /// </summary>
        /// <param name="slipPlaneConstraints">The slip plane constraints.</param>
        public void SetSlipPlaneConstraints(SlipplaneConstraints slipPlaneConstraints)
        {
            constraints = slipPlaneConstraints;
        }

        /// <summary>
        /// Fills the areas in columns with multiplication factor.
        /// </summary>
        public void FillAreasInColumnsWithMultiplicationFactor()
        {
            // When there is no surface line, or no point is returned, dikeTopPolder is null and
            // every column qualifies for the uplift factors.
            GeometryPoint dikeTopPolder = SurfaceLine?.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeTopAtPolder);

            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                for (int j = 0; j < interpolationColumns[i].Areas.Count; j++)
                {
                    // Both factors are set to 1 first, so an area that meets none of the
                    // conditions below ends with no reduction.
                    interpolationColumns[i].Areas[j].MultiplicationFactorCPhiLeft = 1;
                    interpolationColumns[i].Areas[j].MultiplicationFactorCPhiRight = 1;

                    double xLeft = interpolationColumns[i].XLeft;
                    double xRight = interpolationColumns[i].XRight;
                    // Factors are computed only if an aquifer exists at either edge of the column.
                    if (profile2D.GetSoilProfile1D(xLeft).GetAquiferLayers().Count > 0 || profile2D.GetSoilProfile1D(xRight).GetAquiferLayers().Count > 0)
                    {
                        // Cover thickness is the profile top level minus the top of the highest
                        // aquifer, taken separately at each column edge.
                        double coverLeft = profile2D.GetSoilProfile1D(xLeft).TopLevel - profile2D.GetSoilProfile1D(xLeft).GetTopLevelOfHighestAquifer();
                        double coverRight = profile2D.GetSoilProfile1D(xRight).TopLevel - profile2D.GetSoilProfile1D(xRight).GetTopLevelOfHighestAquifer();
                        // Only columns whose right edge lies past the DikeTopAtPolder x are
                        // considered when that point is known.
                        if (dikeTopPolder == null || interpolationColumns[i].XRight > dikeTopPolder.X)
                        {
                            UpliftCalculator upliftCalculator = new UpliftCalculator();
                            upliftCalculator.SoilProfile2D = profile2D;
                            upliftCalculator.Waternet = waternet;
                            // Each edge needs a cover of at most 4 and an area bottom at or above
                            // the aquifer top; left and right are tested separately, so one area
                            // can get different factors on its two sides.
                            if (coverLeft <= 4 && interpolationColumns[i].Areas[j].BottomLeftPoint.ZCoordinate >= profile2D.GetSoilProfile1D(xLeft).GetTopLevelOfHighestAquifer())
                            {
                                double upliftFactorLeft = upliftCalculator.DetermineUpliftPotentialAtXAtTopOfHighestAquiferFromA2DProfile(xLeft);
                                interpolationColumns[i].Areas[j].MultiplicationFactorCPhiLeft = GetMultiplicationFactorOnCohAndPhiFromUpliftFactor(upliftFactorLeft);
                            }

                            if (coverRight <= 4 && interpolationColumns[i].Areas[j].BottomRightPoint.ZCoordinate >= profile2D.GetSoilProfile1D(xRight).GetTopLevelOfHighestAquifer())
                            {
                                double upliftFactorRight = upliftCalculator.DetermineUpliftPotentialAtXAtTopOfHighestAquiferFromA2DProfile(xRight);
                                interpolationColumns[i].Areas[j].MultiplicationFactorCPhiRight = GetMultiplicationFactorOnCohAndPhiFromUpliftFactor(upliftFactorRight);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the multiplication factor on coh and phi from uplift factor.
        /// </summary>
        /// <param name="upliftFactor">The uplift factor.</param>
        /// <returns>The multiplication factor on material parameters.</returns>
        public double GetMultiplicationFactorOnCohAndPhiFromUpliftFactor(double upliftFactor)
        {
            double multFactor = 1;
            int size = multiplicationFactorsArray.Count;

            // With no table entries there is no reduction, and the factor is 1.
            if (multiplicationFactorsArray.Count == 0)
            {
                return 1;
            }

            // A sorted copy is made on every call, so the stored list keeps its order and may be
            // given in any order.
            List<MultiplicationFactorOnCPhiForUplift> sortedMultiplicationList = multiplicationFactorsArray.OrderBy(m => m.UpliftFactor).ToList();

            // Values outside the table range are clamped to the factor of the nearest end entry.
            if (upliftFactor >= sortedMultiplicationList[size - 1].UpliftFactor)
            {
                return sortedMultiplicationList[size - 1].MultiplicationFactor;
            }
            else if (upliftFactor <= sortedMultiplicationList[0].UpliftFactor)
            {
                return sortedMultiplicationList[0].MultiplicationFactor;
            }
            else
            {
                // The loop finds the first entry above upliftFactor whose predecessor is at or
                // below it. Two entries with equal uplift factors can never bracket a value, so
                // the division below never has a zero denominator.
                for (int i = 1; i < size; i++)
                {
                    if (upliftFactor < sortedMultiplicationList[i].UpliftFactor)
                    {
                        if (upliftFactor >= sortedMultiplicationList[i - 1].UpliftFactor)
                        {
                            double UpliftFactor1 = sortedMultiplicationList[i - 1].UpliftFactor;
                            double UpliftFactor2 = sortedMultiplicationList[i].UpliftFactor;
                            double factor1 = sortedMultiplicationList[i - 1].MultiplicationFactor;
                            double factor2 = sortedMultiplicationList[i].MultiplicationFactor;
                            // Linear interpolation between the bracketing entries: for (1.0, 0.5)
                            // and (1.2, 1.0), uplift 1.1 gives (-0.5 / -0.2) * 0.1 + 0.5 = 0.75.
                            multFactor = ((factor1 - factor2) / (UpliftFactor1 - UpliftFactor2) * (upliftFactor - UpliftFactor1)) + factor1;
                            break;
                        }
                    }
                }
            }

            return multFactor;
        }

        /// <summary>
        /// Adds the x coordinate and checks if it is already in there.
        /// </summary>
        /// <param name="xCoord">The X coordinate.</param>
        internal void AddXcoordinate(double xCoord)
        {
            // The x value is compared with every stored x, so the first value within a group
            // closer than 0.01 is kept; with 5.000 stored, 5.008 is skipped and 5.02 is added.
            bool coordExists = false;
            foreach (double coord in xCoordList)
            {
                if (Math.Abs(coord - xCoord) <= 0.01)
                {
                    coordExists = true;
                    break;
                }
            }

            if (!coordExists)
            {
                // The list is not sorted here; SortPoints handles that afterward.
                xCoordList.Add(xCoord);
            }
        }

        /// <summary>
        /// Determines the x coordinates based on the profile.
        /// </summary>
        internal void DeterminePointsAtXFromProfile2DSurfaces()
        {
            // Profile2D must be set; every corner of every layer's outer loop becomes a column
            // boundary.
            foreach (SoilLayer2D geoLay in Profile2D.Surfaces)
            {
                foreach (GeometryPoint p in geoLay.GeometrySurface.OuterLoop.Points)
                {
                    AddXcoordinate(p.X);
                    changingPoints.Add(p);
                }
            }

            // Without a waternet, only the geometry, preload line, loads and traffic points supply
            // x values.
            if (Waternet != null)
            {
                foreach (WaternetLine wLi in Waternet.WaternetLineList)
                {
                    foreach (GeometryPoint p in wLi.Points)
                    {
                        AddXcoordinate(p.X);
                        changingPoints.Add(p);
                    }
                }

                if (Waternet.PhreaticLine != null)
                {
                    foreach (GeometryPoint p in Waternet.PhreaticLine.Points)
                    {
                        AddXcoordinate(p.X);
                        changingPoints.Add(p);
                    }
                }

                foreach (HeadLine hLi in Waternet.HeadLineList)
                {
                    foreach (GeometryPoint p in hLi.Points)
                    {
                        AddXcoordinate(p.X);
                        changingPoints.Add(p);
                    }
                }
            }

            // The preload line's points are added even when the line is empty; then the loop
            // simply does nothing.
            foreach (GeometryPoint p in preloadSurfaceLine.Points)
            {
                AddXcoordinate(p.X);
                changingPoints.Add(p);
            }

            // Load edges add x values but, unlike the other sources, no entries in changingPoints.
            foreach (UniformLoad uL in uniformLoads)
            {
                AddXcoordinate(uL.XStart);
                AddXcoordinate(uL.XEnd);
                // Each load is given the current surface line, which may be null.
                uL.SurfaceLine2 = SurfaceLine;
            }

            // The traffic load points of the surface line are used only when no uniform loads are
            // given and both points are defined.
            if (uniformLoads.Count == 0)
            {
                if (SurfaceLine != null)
                {
                    if (SurfaceLine.IsDefined(CharacteristicPointType.TrafficLoadInside) && SurfaceLine.IsDefined(CharacteristicPointType.TrafficLoadOutside))
                    {
                        GeometryPoint trafficLoadInside = SurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.TrafficLoadInside);
                        GeometryPoint trafficLoadOutside = SurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.TrafficLoadOutside);
                        AddXcoordinate(trafficLoadInside.X);
                        AddXcoordinate(trafficLoadOutside.X);
                        changingPoints.Add(trafficLoadInside);
                        changingPoints.Add(trafficLoadOutside);
                    }
                }
            }

            // Crossings of the phreatic line with each layer boundary are added so that a column
            // edge lies where the phreatic line enters or leaves a layer.
            foreach (SoilLayer2D geoLay in Profile2D.Surfaces)
            {
                if (Waternet != null && Waternet.PhreaticLine != null)
                {
                    IList<GeometryPoint> intersecPoints = geoLay.GeometrySurface.OuterLoop.ClosedGeometryIntersectionXzPointsWithGeometryPointList(Waternet.PhreaticLine.Points);
                    for (int k = 0; k < intersecPoints.Count; k++)
                    {
                        AddXcoordinate(intersecPoints[k].X);
                        changingPoints.Add(intersecPoints[k]);
                    }
                }
            }

            foreach (SoilLayer2D geoLay in Profile2D.Surfaces)
            {
                if (Waternet != null)
                {
                    foreach (WaternetLine waLi in Waternet.WaternetLineList)
                    {
                        // A waternet line named exactly "Surface line" is skipped; every other
                        // waternet line is crossed with every layer boundary.
                        if (waLi.Name != "Surface line")
                        {
                            IList<GeometryPoint> intersecPoints = geoLay.GeometrySurface.OuterLoop.ClosedGeometryIntersectionXzPointsWithGeometryPointList(waLi.Points);
                            for (int k = 0; k < intersecPoints.Count; k++)
                            {
                                AddXcoordinate(intersecPoints[k].X);
                                changingPoints.Add(intersecPoints[k]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the array of points with preconsolodation stress with pops corresponding to specified preconsolidation pressure.
        /// </summary>
        /// <param name="preconStress">The precon stress.</param>
        private void DeterminePopFromPreconsolidationStressInSoil(PreConsolidationStress preconStress)
        {
            // col is null when no column contains the x of the point, and the null-conditional
            // then makes ar null as well.
            InterpolationColumn col = GetColumnAtX(preconStress.X);
            InterpolationArea ar = col?.getArea(preconStress.Z);
            // The area's parameters must be determined before its stresses are read to compute the
            // effective stress.
            if (ar != null)
            {
                ar.DetermineParameters();
                // Effective stress is total stress minus the sum of three pore pressure parts: the
                // PN-line, the adjustment term and the degree-of-consolidation load.
                ar.EffectiveStress = ar.TotalStress - (ar.PnLinePore + ar.AanpasPore + ar.PorePressureDueToDegreeofConsolidationLoad);
                CalculatePopSoil p = new CalculatePopSoil();
                p.Soil = ar.Soil;
                p.XCoor = preconStress.X;
                p.ZCoor = preconStress.Z;
                // The stored POP belongs to the soil of the area found, together with the point's
                // own x and z, for the later distance-based spreading.
                p.Pop = ar.DeterminePopFromPreconsolidationStress(preconStress.StressValue);
                popsInSoilArray.Add(p);
            }
            else
            {
                // If no area contains the exact z, a search just below it is tried before giving
                // up.
                ar = col?.getArea(preconStress.Z - 0.0001);
                if (ar != null)
                {
                    ar.DetermineParameters();
                    ar.EffectiveStress = ar.TotalStress - (ar.PnLinePore + ar.AanpasPore + ar.PorePressureDueToDegreeofConsolidationLoad);
                    CalculatePopSoil p = new CalculatePopSoil();
                    p.Soil = ar.Soil;
                    p.XCoor = preconStress.X;
                    p.ZCoor = preconStress.Z;
                    p.Pop = ar.DeterminePopFromPreconsolidationStress(preconStress.StressValue);
                    popsInSoilArray.Add(p);
                }
                else
                {
                    // A point that cannot be placed is only logged and left out; POP filling goes
                    // on without it.
                    LogMessage message = new LogMessage(LogMessageType.Information, this, LocalizationManager.GetTranslatedText(typeof(PreProcesStabilityCalculation), "NotAbleToFindInWhichAreaTheFollowingPreconsolidationStressPointIsSituated") + ": X = " + preconStress.X + ", Z = " + preconStress.Z);
                    // The message is added only when no logged message has the same text, so the
                    // same point reported on repeated runs appears once.
                    if (LogManager.Messages.All(m => m.Message != message.Message))
                    {
                        LogManager.Add(message);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the not used columns with pop.
        /// </summary>
        private void FillNotUsedColumnsWithPop()
        {
            // Reached after the depth interpolation, so only columns with no used area at all
            // still have the -1 marker in their first area.
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                if (interpolationColumns[i].Areas.Count > 0)
                {
                    if (interpolationColumns[i].Areas[0].POP < -0.001)
                    {
                        double x = 0.5 * (interpolationColumns[i].XLeft + interpolationColumns[i].XRight);
                        if (Math.Abs(x - 41.77) < 0.1)
                        {
                            Console.WriteLine("slice");
                        }

                        // The scan keeps the smallest x distance to the column centre and averages
                        // all points at that distance, regardless of soil.
                        double mindx = 1000000;
                        double dxx;
                        double popmid = 0;
                        double np = 0;
                        for (int j = 0; j < popsInSoilArray.Count; j++)
                        {
                            dxx = Math.Abs(x - popsInSoilArray[j].XCoor);
                            // A strictly smaller distance restarts the sum; an equal distance adds
                            // to it, so with mid 10 and points at 7 (POP 5), 13 (POP 15) and 20
                            // (POP 30) the result is 10.
                            if (dxx <= mindx)
                            {
                                if (dxx < mindx)
                                {
                                    popmid = 0;
                                    np = 0;
                                }
                                popmid += popsInSoilArray[j].Pop;
                                mindx = dxx;
                                np++;
                            }
                        }

                        // Without any stress points np stays zero and the column gets POP 0.
                        popmid = np > 0 ? popmid / np : popmid;
                        // One value is given to every area of the column, since there is no depth
                        // information for it.
                        foreach (InterpolationArea ar in interpolationColumns[i].Areas)
                        {
                            ar.POP = popmid;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines the pop for not used soilnames.
        /// </summary>
        private void DeterminePopForNotUsedSoilnames()
        {
            // The depth interpolation runs first; it fills every area in any column that has at
            // least one used area.
            for (int k = 0; k < interpolationColumns.Count; k++)
            {
                FillNotUsedAreasInColumnsWithPopByInterpolation(interpolationColumns[k]);
            }

            // The remaining columns have no used area at all and take their value from the nearest
            // stress points instead.
            FillNotUsedColumnsWithPop();
        }

        /// <summary>
        /// Sets the pop in areas at minus value.
        /// </summary>
        private void SetPopInAreasAtminusValue()
        {
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                foreach (InterpolationArea ar in interpolationColumns[i].Areas)
                {
                    // -1 marks an area as not yet filled; any POP below -0.001 is treated this way
                    // by the filling steps.
                    ar.POP = -1;
                }
            }
        }

        /// <summary>
        /// Fills the areas as given in PreconStressArray with data.
        /// </summary>
        private void FillAreasWithPreconsolidationStressData()
        {
            // The marker must be set before computing, because areas that receive no value are
            // recognized by it afterward.
            SetPopInAreasAtminusValue();

            for (int i = 0; i < preconStressArray.Count; i++)
            {
                DeterminePopFromPreconsolidationStressInSoil(preconStressArray[i]);
            }

            // Each distinct soil among the stress points is filled once; List.Contains prevents
            // repeats when a soil has several points.
            List<Soil> usedsoilnames = new List<Soil>();
            for (int i = 0; i < popsInSoilArray.Count; i++)
            {
                Soil aSoil = popsInSoilArray[i].Soil;
                if (!usedsoilnames.Contains(aSoil))
                {
                    DeterminePopForNewSoilName(aSoil);
                    usedsoilnames.Add(aSoil);
                }
            }

            // Whatever the soil-based fill left marked is filled by interpolation within columns
            // or by the nearest points.
            DeterminePopForNotUsedSoilnames();
        }

        /// <summary>
        /// Fills the areas in columns with user defined pop.
        /// </summary>
        private void FillAreasInColumnsWithUserDefinedPop()
        {
            for (int i = 0; i < interpolationColumns.Count; i++)
            {
                for (int j = 0; j < interpolationColumns[i].Areas.Count; j++)
                {
                    // Soils with UsePop set override every computed POP in their areas with their
                    // own fixed POP.
                    if (interpolationColumns[i].Areas[j].Soil.UsePop)
                    {
                        interpolationColumns[i].Areas[j].POP = interpolationColumns[i].Areas[j].Soil.POP;
                    }
                }
            }
        }

        /// <summary>
        /// Class that contains the calculated pop in a soil.
        /// </summary>
        internal class CalculatePopSoil
        {
            /// <summary>
            /// The POP.
            /// </summary>
            public double Pop;

            /// <summary>
            /// The soil.
            /// </summary>
            public Soil Soil;

            /// <summary>
            /// The Xcoor.
            /// </summary>
            public double XCoor;

            /// <summary>
            /// The Zcoor.
            /// </summary>
            public double ZCoor;
        }
    }
}
