/*
 * Finds the dual-circle slip surface with the lowest safety factor by brute force, scoring every
 * active-grid centre against every passive-grid centre and every tangent level. Initialize must
 * run first: it takes the grids, tangent line and move settings from the model and builds the
 * tangent levels. Calculate clears the stored minimum, copies the grid extents into mutable corner
 * points, derives the spacing and searches once. If grid moving is on, it then checks whether the
 * minimum sits on an edge of either grid or on an outer tangent level, shifts that grid or the
 * tangent range one step past it, and searches again, up to the move limit.
 */
using Quarovan.Mathematics;
using Quarovan.Geometry;
using System;

namespace Quarovan.Stability.Calculation2
{
    public class ControlUpliftcalculation : SlidingCurvesProcessor
    {
        private double bottomTangent;
        /// <summary>
        /// Where the current minimum lies: 1 left edge, 2 right edge, 3 bottom, 4 top, 6 to 9
        /// corners, 12 top tangent level, 13 bottom tangent level, 0 none; written by the boundary
        /// checks and read by ShiftBoundaries.
        /// </summary>
        private int boundaryIndicator;
        private double deltaTangent;
        private double deltaX;
        private double deltaXPassive;
        private double deltaZ;
        private double deltaZPassive;
        private bool gridMove;
        private double gridheight;
        private double gridwidth;
        private SlipCircleGrid leftGridActive;
        private int maxGridMoves = 50;
        /// <summary>
        /// These fields point at the corner points, spacing and size of whichever grid
        /// MinimumOnBoundary last examined, so the shift methods move that grid's corners through
        /// them.
        /// </summary>
        private GeometryPoint localBottomGridLeft;
        private GeometryPoint localBottomGridRight;
        private double localDeltaX;
        private double localDeltaZ;
        private double localNumberOfgridIntervalsX;
        private double localNumberOfgridIntervalsZ;
        private GeometryPoint localTopGridLeft;
        private GeometryPoint localTopGridRight;
        private SlidingDualCircle minimumSlidingCurve;
        private int numberOfMoves;
        private SlipCircleGrid rightGridPassive;
        private SlipCircleTangentLine slipCircleTangentLine;
        private SlipPlaneUpliftVan slipPlaneUpliftVan;
        /// <summary>
        /// Corner points of the active grid and, with the Passive suffix, of the passive grid;
        /// shifts change these points, not the grid objects, and putGridparametersIntoLocal refills
        /// them on each Calculate.
        /// </summary>
        private GeometryPoint bottomGridLeft = new GeometryPoint();
        private GeometryPoint bottomGridLeftPassive = new GeometryPoint();
        private GeometryPoint bottomGridRight = new GeometryPoint();
        private GeometryPoint bottomGridRightPassive = new GeometryPoint();
        private bool isAutomatic = true;
        private double tangentHeight;
        /// <summary>
        /// Tangent Z levels; each one is tried for every pair of circle centres.
        /// </summary>
        private System.Collections.Generic.List<double> tangentLevels = new System.Collections.Generic.List<double>();
        private double topTangent;
        private GeometryPoint topGridLeft = new GeometryPoint();
        private GeometryPoint topGridLeftPassive = new GeometryPoint();
        private GeometryPoint topGridRight = new GeometryPoint();
        private GeometryPoint topGridRightPassive = new GeometryPoint();

        public ControlUpliftcalculation()
        {
        }

        /// <summary>
        /// Scores every combination on the current grids and keeps the lowest in
        /// minimumSlidingCurve. The minimum is not cleared here, so results from earlier grid
        /// positions carry over, and a new curve replaces it only when strictly lower.
        /// </summary>
        public void DoGridCalculation()
        {
            // Each loop runs intervals + 1 times to cover both edges: 5 X intervals give columns i
            // = 0 to 5.
            for (int i = 0; i < leftGridActive.XIntervalNumber + 1; i++)
            {
                for (int j = 0; j < leftGridActive.ZIntervalNumber + 1; j++)
                {
                    for (int k = 0; k < rightGridPassive.XIntervalNumber + 1; k++)
                    {
                        for (int l = 0; l < rightGridPassive.ZIntervalNumber + 1; l++)
                        {
                            for (int m = 0; m < tangentLevels.Count; m++)
                            {
                                // For example left edge 10, deltaX 2 and i 3 give active X 16.
                                double activeX = bottomGridLeft.X + (i * deltaX);
                                double passiveX = bottomGridLeftPassive.X + (k * deltaXPassive);

                                // Only pairs whose active centre is not right of the passive
                                // centre are scored, with 0.001 tolerance: active 16 against
                                // passive 16 passes, against 15.99 it is skipped.
                                if ((activeX - 0.001) < passiveX)
                                {
                                    var testSlidingDualCircle = new SlidingDualCircle();
                                    testSlidingDualCircle.ActiveCircle = new Point2D(activeX, bottomGridRight.Z + (j * deltaZ));
                                    testSlidingDualCircle.PassiveCircle = new Point2D(passiveX,
                                                                      bottomGridRightPassive.Z + (l * deltaZPassive));
                                    testSlidingDualCircle.TangentLine = tangentLevels[m];

                                    // Both radii run from the centre down to the shared tangent
                                    // level: centre Z 5 with tangent -3 gives radius 8.
                                    testSlidingDualCircle.PassiveRadius = testSlidingDualCircle.PassiveCircle.Y -
                                                                           testSlidingDualCircle.TangentLine;
                                    testSlidingDualCircle.ActiveRadius = testSlidingDualCircle.ActiveCircle.Y -
                                                                          testSlidingDualCircle.TangentLine;
                                    // Which circle is on the left follows the model's active side,
                                    // not the grid positions.
                                    testSlidingDualCircle.LeftCircleIsActive = slipPlaneUpliftVan.ActiveSide == ActiveSideType.Left;

                                    double testSafetyFactor = GetSafetyFactor(testSlidingDualCircle);
                                    if (minimumSlidingCurve == null || testSafetyFactor < minimumSlidingCurve.SafetyFactor)
                                    {
                                        minimumSlidingCurve = testSlidingDualCircle;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void Initialize(StabilityModel stabilityModel)
        {
            gridMove = stabilityModel.MoveGrid;
            maxGridMoves = stabilityModel.NumberOfGridMoves;
            isAutomatic = stabilityModel.SlipCircle.Auto;

            slipPlaneUpliftVan = stabilityModel.SlipPlaneUpliftVan;
            leftGridActive = slipPlaneUpliftVan.SlipPlaneLeftGrid;

            rightGridPassive = slipPlaneUpliftVan.SlipPlaneRightGrid;

            // With automatic boundaries, each boundary height becomes one tangent level.
            if (stabilityModel.SlipPlaneUpliftVan.SlipPlaneTangentLine.IsAutomaticAtBoundaries())
            {
                for (int i = 0; i < slipPlaneUpliftVan.SlipPlaneTangentLine.BoundaryHeights.Count; i++)
                {
                    tangentLevels.Add(slipPlaneUpliftVan.SlipPlaneTangentLine.BoundaryHeights[i].Height);
                }
            }
            else
            {
                double tangentIntervalHeight;

                // One tangent line gives a zero interval, so its single level is the bottom value.
                if (slipPlaneUpliftVan.SlipPlaneTangentLine.TangentLineNumber == 1)
                {
                    tangentIntervalHeight = 0;
                }
                else
                {
                    // Levels are spread evenly, both ends included: bottom -10, top -4 and 4 lines
                    // give interval 2 and levels -10, -8, -6, -4.
                    tangentIntervalHeight = (slipPlaneUpliftVan.SlipPlaneTangentLine.TangentLineZTop - slipPlaneUpliftVan.SlipPlaneTangentLine.TangentLineZBottom) / (slipPlaneUpliftVan.SlipPlaneTangentLine.TangentLineNumber - 1);
                }

                for (int i = 0; i < slipPlaneUpliftVan.SlipPlaneTangentLine.TangentLineNumber; i++)
                {
                    tangentLevels.Add(slipPlaneUpliftVan.SlipPlaneTangentLine.TangentLineZBottom + i * tangentIntervalHeight);
                }
            }

            slipCircleTangentLine = slipPlaneUpliftVan.SlipPlaneTangentLine;
            
            base.Initialize(stabilityModel);
        }

        public override SlidingCurve Calculate()
        {
            // Needed because the search only replaces a strictly lower minimum; null is returned
            // when no pair passes the X filter.
            minimumSlidingCurve = null;

            GridCalculation();

            return minimumSlidingCurve;
        }

        /// <summary>
        /// tangentHeight is the span that a tangent shift keeps fixed.
        /// </summary>
        private void putGridparametersIntoLocal()
        {
            bottomGridLeft.X = leftGridActive.GridXLeft;
            bottomGridLeft.Z = leftGridActive.GridZBottom;
            bottomGridRight.X = leftGridActive.GridXRight;
            bottomGridRight.Z = leftGridActive.GridZBottom;

            topGridLeft.X = leftGridActive.GridXLeft;
            topGridLeft.Z = leftGridActive.GridZTop;
            topGridRight.X = leftGridActive.GridXRight;
            topGridRight.Z = leftGridActive.GridZTop;

            bottomGridLeftPassive.X = rightGridPassive.GridXLeft;
            bottomGridLeftPassive.Z = rightGridPassive.GridZBottom;
            bottomGridRightPassive.X = rightGridPassive.GridXRight;
            bottomGridRightPassive.Z = rightGridPassive.GridZBottom;

            topGridLeftPassive.X = rightGridPassive.GridXLeft;
            topGridLeftPassive.Z = rightGridPassive.GridZTop;
            topGridRightPassive.X = rightGridPassive.GridXRight;
            topGridRightPassive.Z = rightGridPassive.GridZTop;

            topTangent = slipCircleTangentLine.TangentLineZTop;
            bottomTangent = slipCircleTangentLine.TangentLineZBottom;
            tangentHeight = topTangent - bottomTangent;
        }

        /// <summary>
        /// Step is extent over interval count, e.g. X 0 to 10 with 5 intervals gives deltaX 2. With
        /// zero intervals the step is left unchanged, but the loops then visit only the left or
        /// bottom edge.
        /// </summary>
        private void determineLoopParameters()
        {
            if (leftGridActive.XIntervalNumber > 0)
            {
                deltaX = (leftGridActive.GridXRight - leftGridActive.GridXLeft) / leftGridActive.XIntervalNumber;
            }
            if (leftGridActive.ZIntervalNumber > 0)
            {
                deltaZ = (leftGridActive.GridZTop - leftGridActive.GridZBottom) / leftGridActive.ZIntervalNumber;
            }
            if (rightGridPassive.XIntervalNumber > 0)
            {
                deltaXPassive = (rightGridPassive.GridXRight - rightGridPassive.GridXLeft) / rightGridPassive.XIntervalNumber;
            }
            if (rightGridPassive.ZIntervalNumber > 0)
            {
                deltaZPassive = (rightGridPassive.GridZTop - rightGridPassive.GridZBottom) / rightGridPassive.ZIntervalNumber;
            }
            if (slipCircleTangentLine.TangentLineNumber > 1)
            {
                deltaTangent = (slipCircleTangentLine.TangentLineZTop - slipCircleTangentLine.TangentLineZBottom) / (slipCircleTangentLine.TangentLineNumber - 1);
            }
        }

        /// <summary>
        /// Checks the active grid, then the passive grid, shifting each whose edge holds the
        /// minimum, and returns true when another pass is wanted. Each shift resets
        /// boundaryIndicator to 0, which MinimumOnTangent needs to classify the tangent.
        /// </summary>
        private bool IsMinimumOnBoundary()
        {
            bool moveGrid = false;
            bool left = true;

            if (MinimumOnBoundary(left))
            {
                ShiftBoundaries();
                boundaryIndicator = 0;
                moveGrid = true;
            }
            left = false;

            if (MinimumOnBoundary(left))
            {
                ShiftBoundaries();
                boundaryIndicator = 0;
                moveGrid = true;
            }

            // In automatic mode a minimum on an outer tangent level cancels the move, even after a
            // grid shift above, which ends the loop in GridCalculation; in manual mode it shifts
            // the tangent range instead. The second MinimumOnTangent call gives the same answer,
            // since the first stored 12 or 13 or left 0.
            if (!MinimumOnTangent() || isAutomatic)
            {
                if (MinimumOnTangent())
                {
                    moveGrid = false;
                }
            }
            else
            {
                ShiftBoundaries();
                boundaryIndicator = 0;
                moveGrid = true;
            }

            return moveGrid;
        }

        /// <summary>
        /// Within 0.001 of the top level gives 12 and of the bottom 13, with 13 winning if both
        /// match; only ranges of more than two lines are classified, and a nonzero code already
        /// present counts as on the tangent.
        /// </summary>
        private bool MinimumOnTangent()
        {
            double minimumTangentLevel;
            double precision = 0.001;
            if (minimumSlidingCurve == null)
            {
                return false;
            }
            minimumTangentLevel = minimumSlidingCurve.TangentLine;
            if ((boundaryIndicator == 0) && (slipCircleTangentLine.TangentLineNumber > 2))
            {
                if (Math.Abs(minimumTangentLevel - topTangent) < precision)
                {
                    boundaryIndicator = 12;
                }
                if (Math.Abs(minimumTangentLevel - bottomTangent) < precision)
                {
                    boundaryIndicator = 13;
                }
            }
            if (boundaryIndicator == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Left selects the active grid, otherwise the passive one. Grids with fewer than two
        /// intervals in X or Z never report an edge, so they never move. X matches give 1 or 2; a
        /// bottom or top Z match then yields 3 or 4, or a corner code: a centre on the right edge
        /// and top row gives 2, then 9.
        /// </summary>
        private bool MinimumOnBoundary(bool Left)
        {
            var minimumIsOnBoundary = true; 

            double precision = 0.001;

            if (minimumSlidingCurve == null)
            {
                minimumIsOnBoundary = false;
                return minimumIsOnBoundary;
            }
            
            double minimumCircleCenterX;
            double minimumCircleCenterZ;

            if (Left)
            {
                minimumCircleCenterX = minimumSlidingCurve.ActiveCircle.X;
                minimumCircleCenterZ = minimumSlidingCurve.ActiveCircle.Y;
                localNumberOfgridIntervalsX = leftGridActive.XIntervalNumber;
                localNumberOfgridIntervalsZ = leftGridActive.ZIntervalNumber;
                localBottomGridLeft = bottomGridLeft;
                localBottomGridRight = bottomGridRight;
                localTopGridLeft = topGridLeft;
                localTopGridRight = topGridRight;
                localDeltaX = deltaX;
                localDeltaZ = deltaZ;
                gridwidth = leftGridActive.GridXRight - leftGridActive.GridXLeft;
                gridheight = leftGridActive.GridZTop - leftGridActive.GridZBottom;
            }
            else
            {
                minimumCircleCenterX = minimumSlidingCurve.PassiveCircle.X;
                minimumCircleCenterZ = minimumSlidingCurve.PassiveCircle.Y;
                localNumberOfgridIntervalsX = rightGridPassive.XIntervalNumber;
                localNumberOfgridIntervalsZ = rightGridPassive.ZIntervalNumber;
                localBottomGridLeft = bottomGridLeftPassive;
                localBottomGridRight = bottomGridRightPassive;
                localTopGridLeft = topGridLeftPassive;
                localTopGridRight = topGridRightPassive;
                localDeltaX = deltaXPassive;
                localDeltaZ = deltaZPassive;
                gridwidth = rightGridPassive.GridXRight - rightGridPassive.GridXLeft;
                gridheight = rightGridPassive.GridZTop - rightGridPassive.GridZBottom; 
            }
            boundaryIndicator = 0;

            if (localNumberOfgridIntervalsX < 2 || localNumberOfgridIntervalsZ < 2)
            {
                minimumIsOnBoundary = false;
            }

            if (minimumIsOnBoundary)
            {
                boundaryIndicator = 0;
                if (Math.Abs(minimumCircleCenterX - localBottomGridLeft.X) < precision)
                {
                    boundaryIndicator = 1;
                }
                if (Math.Abs(minimumCircleCenterX - localBottomGridRight.X) < precision)
                {
                    boundaryIndicator = 2;
                }

                if (Math.Abs(minimumCircleCenterZ - localBottomGridRight.Z) < precision)
                {
                    if (boundaryIndicator == 0)
                    {
                        boundaryIndicator = 3;
                    }
                    else if (boundaryIndicator == 1)
                    {
                        boundaryIndicator = 6;
                    }
                    else
                    {
                        boundaryIndicator = 7;
                    }
                }
                if (Math.Abs(minimumCircleCenterZ - localTopGridRight.Z) < precision)
                {
                    if (boundaryIndicator == 0)
                    {
                        boundaryIndicator = 4;
                    }
                    else if (boundaryIndicator == 1)
                    {
                        boundaryIndicator = 8;
                    }
                    else
                    {
                        boundaryIndicator = 9;
                    }
                }

                if (boundaryIndicator == 0)
                {
                    minimumIsOnBoundary = false;
                }
            }
            return minimumIsOnBoundary;
        }

        /// <summary>
        /// Keeps the width and puts the right edge one step right of the old left edge: left 0,
        /// right 10, step 2 gives -8 to 2, so the old edge column becomes second from the right.
        /// The right edge is set first because the left one is derived from it.
        /// </summary>
        private void ShiftGridLeft()
        {
            localTopGridRight.X = localTopGridLeft.X + localDeltaX;
            localBottomGridRight.X = localBottomGridLeft.X + localDeltaX;
            localTopGridLeft.X = localTopGridRight.X - gridwidth;
            localBottomGridLeft.X = localBottomGridRight.X - gridwidth;
        }

        /// <summary>
        /// Left edge lands one step left of the old right edge: 0 to 10 with step 2 becomes 8 to
        /// 18.
        /// </summary>
        private void ShiftGridRight()
        {
            localTopGridLeft.X = localTopGridRight.X - localDeltaX;
            localBottomGridLeft.X = localBottomGridRight.X - localDeltaX;
            localTopGridRight.X = localTopGridLeft.X + gridwidth;
            localBottomGridRight.X = localBottomGridLeft.X + gridwidth;
        }

        /// <summary>
        /// Bottom lands one step below the old top; height is kept.
        /// </summary>
        private void ShiftGridTop()
        {
            localBottomGridLeft.Z = localTopGridLeft.Z - localDeltaZ;
            localBottomGridRight.Z = localTopGridRight.Z - localDeltaZ;
            localTopGridLeft.Z = localBottomGridLeft.Z + gridheight;
            localTopGridRight.Z = localBottomGridRight.Z + gridheight;
        }

        /// <summary>
        /// Top lands one step above the old bottom; height is kept.
        /// </summary>
        private void ShiftGridBottom()
        {
            localTopGridLeft.Z = localBottomGridLeft.Z + localDeltaZ;
            localTopGridRight.Z = localBottomGridRight.Z + localDeltaZ;
            localBottomGridLeft.Z = localTopGridLeft.Z - gridheight;
            localBottomGridRight.Z = localTopGridRight.Z - gridheight;
        }

        /// <summary>
        /// Manual mode only: bottom -10, top -4, step 2, height 6 gives a range of -6 to 0, and
        /// every level rises by 4.
        /// </summary>
        private void ShiftTangentTop()
        {
            if (!isAutomatic)
            {
                bottomTangent = topTangent - deltaTangent;
                topTangent = bottomTangent + tangentHeight;
                tangentLevels = tangentLevels.ConvertAll(level => level + tangentHeight - deltaTangent);
            }
        }

        /// <summary>
        /// With the same numbers the range becomes -14 to -8 and every level drops by 4.
        /// </summary>
        private void ShiftTangentBottom()
        {
            if (!isAutomatic)
            {
                topTangent = bottomTangent + deltaTangent;
                bottomTangent = topTangent - tangentHeight;
                tangentLevels = tangentLevels.ConvertAll(level => level - tangentHeight + deltaTangent);
            }
        }

        /// <summary>
        /// Corner codes shift in two directions; 0 and any other code do nothing.
        /// </summary>
        private void ShiftBoundaries()
        {
            if (boundaryIndicator == 1)
            {
                ShiftGridLeft();
            }
            if (boundaryIndicator == 2)
            {
                ShiftGridRight();
            }
            if (boundaryIndicator == 3)
            {
                ShiftGridBottom();
            }
            if (boundaryIndicator == 4)
            {
                ShiftGridTop();
            }
            if (boundaryIndicator == 6)
            {
                ShiftGridLeft();
                ShiftGridBottom();
            }
            if (boundaryIndicator == 7)
            {
                ShiftGridRight();
                ShiftGridBottom();
            }
            if (boundaryIndicator == 8)
            {
                ShiftGridLeft();
                ShiftGridTop();
            }
            if (boundaryIndicator == 9)
            {
                ShiftGridRight();
                ShiftGridTop();
            }
            if (boundaryIndicator == 12)
            {
                ShiftTangentTop();
            }
            if (boundaryIndicator == 13)
            {
                ShiftTangentBottom();
            }
        }

        private void GridCalculation()
        {  
            putGridparametersIntoLocal();
            determineLoopParameters();
            DoGridCalculation();

            // Try moving grid around minimum
            numberOfMoves = 0;
            if (gridMove)
            {
                // The count is tested first, so no shift happens at the limit; IsMinimumOnBoundary
                // performs the shift before the next search.
                while (numberOfMoves < maxGridMoves && IsMinimumOnBoundary())
                {
                    DoGridCalculation();
                    numberOfMoves++;
                }
            }
        }
    }
}
