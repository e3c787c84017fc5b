/*
 * Searches for the slip circle with the lowest safety factor over a rectangular grid of centres
 * combined with a set of horizontal tangent levels, and can move that grid when the best circle
 * lands on its edge. Calculate clears the minimum and runs GridCalculation, which copies the input
 * grid into working corners, derives the step sizes and scores each centre and tangent combination
 * through the base GetSafetyFactor. With grid moving on, MinimumOnBoundary records which edge
 * holds the minimum, ShiftBoundaries moves the corners or tangents and the search repeats.
 * Initialize must run first, as it sets the moving options and the base slice settings.
 */
using System;
using Quarovan.Mathematics;
using Quarovan.Geometry;

namespace Quarovan.Stability.Calculation2
{
    public class ControlBishopCalculation:SlidingCurvesProcessor
    {
        /// <summary>
        /// Working grid corners in X–Z with Y fixed at 0; replaced from the input grid at each
        /// Calculate, then moved by the Shift methods.
        /// </summary>
        GeometryPoint bottomGridLeft = new GeometryPoint();
        GeometryPoint bottomGridRight = new GeometryPoint();
        /// <summary>
        /// Edge code set by MinimumOnBoundary and read by ShiftBoundaries: 1 left, 2 right, 3
        /// bottom, 4 top, 6 left-bottom, 7 right-bottom, 8 left-top, 9 right-top, 12 top tangent,
        /// 13 bottom tangent, 0 none.
        /// </summary>
        private int boundaryIndicator;
        private SlipCircleGrid calculationgrid;
        private double bottomTangent;
        private double deltaTangent;
        private double deltaX;
        private double deltaZ;
        /// <summary>
        /// Initialize overwrites this switch and maxGridMoves from the model, so their defaults
        /// only hold before that call.
        /// </summary>
        private bool gridMove = false;
        private double gridheight;
        private double gridwidth;
        /// <summary>
        /// Best curve so far; cleared only in Calculate, so over several grid moves it keeps the
        /// lowest factor across every grid tried.
        /// </summary>
        private SlidingCircle minimumSlidingCurve;
        private int maxGridMoves = 50;
        private SlipCircleFixedPoint slipCircleFixedPoint;
        private SlipCircleTangentLine slipCircleTangentLine;
        private double topTangent;
        GeometryPoint topGridLeft = new GeometryPoint();
        GeometryPoint topGridRight = new GeometryPoint();

        /// <summary>
        /// Keeps references to the grid and tangent-line settings; their values are read afresh at
        /// every Calculate.
        /// </summary>
        public ControlBishopCalculation(SlipCircle slipCircle)
        {
            this.calculationgrid = slipCircle.SlipCircleGrid;
            this.slipCircleTangentLine = slipCircle.SlipCircleTangentLine;
            this.slipCircleFixedPoint = slipCircle.SlipCircleFixedPoint;
        }

        /// <summary>
        /// Scores (XIntervalNumber+1) centre columns times (ZIntervalNumber+1) rows times one
        /// radius per BoundaryHeights entry. Example: left 0, bottom 10, deltaX 2, deltaZ 1,
        /// topTangent -2, deltaTangent 2; i=1, j=2, k=1 gives centre (2, 12) and radius 12 - (-2 -
        /// 2) = 16.
        /// </summary>
        public void DoGridCalculation()
        {
            for (int i = 0; i < this.calculationgrid.XIntervalNumber + 1; i++)
            { // We lopen over de X (tel de delta's op)
                for (int j = 0; j < this.calculationgrid.ZIntervalNumber + 1; j++)
                { // We lopen over de Y (tel de delta's op)
                    for (int k = 0; k < this.slipCircleTangentLine.BoundaryHeights.Count; k++)
                    { // We lopen over de H (tel de delta's op)
                        SlidingCircle newslidingCurve = new SlidingCircle();
                        // Point2D Y carries the Z coordinate; the bottom right corner shares its Z
                        // with the bottom left one.
                        newslidingCurve.Center = new Point2D(this.bottomGridLeft.X + i * this.deltaX, this.bottomGridRight.Z + j * this.deltaZ);
                        // Radius reaches from the centre down to tangent level k, counted downward
                        // from topTangent, so the circle touches that horizontal line.
                        newslidingCurve.Radius = newslidingCurve.Center.Y - (this.topTangent - k * this.deltaTangent);

                        double safety = this.GetSafetyFactor(newslidingCurve);

                        // Strict less-than keeps the first curve on ties; a rejected curve scored
                        // double.MaxValue only wins if it is the first one seen.
                        if (this.minimumSlidingCurve == null || safety < this.minimumSlidingCurve.SafetyFactor)
                        {
                            this.minimumSlidingCurve = newslidingCurve;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the grid moving options, then lets the base class copy the slice settings.
        /// </summary>
        public override void Initialize(StabilityModel stabilityModel)
        {
            this.gridMove = stabilityModel.MoveGrid;
            this.maxGridMoves = stabilityModel.NumberOfGridMoves;
            base.Initialize(stabilityModel);
        }

        public override SlidingCurve Calculate()
        {
            // Clearing here keeps a curve from an earlier Calculate out of this result.
            this.minimumSlidingCurve = null;
            this.GridCalculation();
            return this.minimumSlidingCurve;
        }

        /// <summary>
        /// Returns true only when a best curve exists and lies on a movable edge of the grid or
        /// tangent range, storing that edge in boundaryIndicator; a minimum inside the range
        /// returns false.
        /// </summary>
        private bool MinimumOnBoundary()
        {
            bool moveGrid = true;
            if (this.minimumSlidingCurve == null)
            {
                return false;
            }
            double x = this.minimumSlidingCurve.Center.X;
            double z = this.minimumSlidingCurve.Center.Y;
            double tangent = this.minimumSlidingCurve.Center.Y - this.minimumSlidingCurve.Radius;
            this.boundaryIndicator = 0;
            // With fewer than two intervals in every direction there is no edge worth moving away
            // from.
            if (this.calculationgrid.XIntervalNumber < 2 && this.calculationgrid.ZIntervalNumber < 2 && this.slipCircleTangentLine.TangentLineNumber < 2)
            {
                moveGrid = false;
            }
            if (moveGrid && (this.minimumSlidingCurve == null))
            {
                moveGrid = false;
            }
            if (moveGrid)
            {
                this.boundaryIndicator = 0;
                // Edges match within 0.001, and an axis with fewer than two intervals never counts
                // as an edge; when left and right both match, the later right test wins.
                if (Math.Abs(x - this.bottomGridLeft.X) < 0.001 && this.calculationgrid.XIntervalNumber > 1)
                {
                    this.boundaryIndicator = 1;
                }
                if (Math.Abs(x - this.bottomGridRight.X) < 0.001 && this.calculationgrid.XIntervalNumber > 1)
                {
                    this.boundaryIndicator = 2;
                }
                // A bottom or top match after a left or right match gives a corner code, e.g. left
                // (1) plus bottom gives 6, right (2) plus top gives 9.
                if (Math.Abs(z - this.bottomGridRight.Z) < 0.001 && this.calculationgrid.ZIntervalNumber > 1)
                {
                    if (this.boundaryIndicator == 0)
                    {
                        this.boundaryIndicator = 3;
                    }
                    else
                    {
                        this.boundaryIndicator = (this.boundaryIndicator == 1) ? 6 : 7;
                    }
                }
                if (Math.Abs(z - this.topGridRight.Z) < 0.001 && this.calculationgrid.ZIntervalNumber > 1)
                {
                    if (this.boundaryIndicator == 0)
                    {
                        this.boundaryIndicator = 4;
                    }
                    else
                    {
                        this.boundaryIndicator = (this.boundaryIndicator == 1) ? 8 : 9;
                    }
                }
                // Tangent edges are tried only when no grid edge matched; tangent is the lowest
                // point of the circle, centre Z minus radius.
                if ((this.boundaryIndicator == 0) && (this.slipCircleTangentLine.TangentLineNumber > 1) && !this.slipCircleTangentLine.IsAutomaticAtBoundaries())
                {
                    if (Math.Abs(tangent - this.topTangent) < 0.001)
                    {
                        this.boundaryIndicator = 12;
                    }
                    if (Math.Abs(tangent - this.bottomTangent) < 0.001)
                    {
                        this.boundaryIndicator = 13;
                    }
                }
                if (this.boundaryIndicator == 0)
                {
                    moveGrid = false;
                }
            }
            return moveGrid;
        }

        /// <summary>
        /// Puts the new right edge one step right of the old left edge, keeping the width. Example:
        /// left 0, right 10, deltaX 2 gives -8 to 2, so the old edge column becomes the second from
        /// the right.
        /// </summary>
        private void ShiftGridLeft()
        {
            this.topGridRight.X = this.topGridLeft.X + this.deltaX;
            this.bottomGridRight.X = this.bottomGridLeft.X + this.deltaX;
            this.topGridLeft.X = this.topGridRight.X - this.gridwidth;
            this.bottomGridLeft.X = this.bottomGridRight.X - this.gridwidth;
        }

        /// <summary>
        /// Mirror of ShiftGridLeft: left 0, right 10, deltaX 2 gives a new grid from 8 to 18.
        /// </summary>
        private void ShiftGridRight()
        {
            this.topGridLeft.X = this.topGridRight.X - this.deltaX;
            this.bottomGridLeft.X = this.bottomGridRight.X - this.deltaX;
            this.topGridRight.X = this.topGridLeft.X + this.gridwidth;
            this.bottomGridRight.X = this.bottomGridLeft.X + this.gridwidth;
        }

        /// <summary>
        /// New bottom is one step below the old top, so the old top row becomes the second row from
        /// the bottom.
        /// </summary>
        private void ShiftGridTop()
        {
            this.bottomGridLeft.Z = this.topGridLeft.Z - this.deltaZ;
            this.bottomGridRight.Z = this.topGridRight.Z - this.deltaZ;
            this.topGridLeft.Z = this.bottomGridLeft.Z + this.gridheight;
            this.topGridRight.Z = this.bottomGridRight.Z + this.gridheight;
        }

        /// <summary>
        /// New top is one step above the old bottom, keeping gridheight.
        /// </summary>
        private void ShiftGridBottom()
        {
            this.topGridLeft.Z = this.bottomGridLeft.Z + this.deltaZ;
            this.topGridRight.Z = this.bottomGridRight.Z + this.deltaZ;
            this.bottomGridLeft.Z = this.topGridLeft.Z - this.gridheight;
            this.bottomGridRight.Z = this.topGridRight.Z - this.gridheight;
        }

        /// <summary>
        /// Both levels move by one step, so deltaTangent and the number of levels stay the same.
        /// </summary>
        private void ShiftTangentTop()
        {
            this.topTangent += this.deltaTangent;
            this.bottomTangent += this.deltaTangent;
        }

        private void ShiftTangentBottom()
        {
            this.topTangent -= this.deltaTangent;
            this.bottomTangent -= this.deltaTangent;
        }

        /// <summary>
        /// Corner codes move along both axes; the X and Z shifts touch different coordinates, so
        /// their order does not matter. Code 0 moves nothing.
        /// </summary>
        private void ShiftBoundaries()
        {
            if (this.boundaryIndicator == 1)
            {
                this.ShiftGridLeft();
            }
            if (this.boundaryIndicator == 2)
            {
                this.ShiftGridRight();
            }
            if (this.boundaryIndicator == 3)
            {
                this.ShiftGridBottom();
            }
            if (this.boundaryIndicator == 4)
            {
                this.ShiftGridTop();
            }
            if (this.boundaryIndicator == 6)
            {
                this.ShiftGridLeft();
                this.ShiftGridBottom();
            }
            if (this.boundaryIndicator == 7)
            {
                this.ShiftGridRight();
                this.ShiftGridBottom();
            }
            if (this.boundaryIndicator == 8)
            {
                this.ShiftGridLeft();
                this.ShiftGridTop();
            }
            if (this.boundaryIndicator == 9)
            {
                this.ShiftGridRight();
                this.ShiftGridTop();
            }
            if (this.boundaryIndicator == 12)
            {
                this.ShiftTangentTop();
            }
            if (this.boundaryIndicator == 13)
            {
                this.ShiftTangentBottom();
            }
        }

        /// <summary>
        /// The first search always runs; further shift-and-search passes repeat while the minimum
        /// sits on an edge, at most maxGridMoves times.
        /// </summary>
        private void GridCalculation()
        {
            this.PutGridparametersIntoLocal();
            this.DetermineLoopParameters();
            this.DoGridCalculation();
            int gridMoveCnt = 0;
            if (this.gridMove == true)
            {
                while ((gridMoveCnt < this.maxGridMoves) && this.MinimumOnBoundary())
                {
                    gridMoveCnt++;
                    this.ShiftBoundaries();
                    this.DoGridCalculation();
                }
            }
        }

        /// <summary>
        /// Working copies let shifts move the grid without changing the input grid; width and
        /// height are kept so every shift preserves the grid size.
        /// </summary>
        private void PutGridparametersIntoLocal()
        {
            this.bottomGridRight = new GeometryPoint(this.calculationgrid.GridXRight, 0.0, this.calculationgrid.GridZBottom);
            this.bottomGridLeft = new GeometryPoint(this.calculationgrid.GridXLeft, 0.0, this.calculationgrid.GridZBottom);
            this.topGridRight = new GeometryPoint(this.calculationgrid.GridXRight, 0.0, this.calculationgrid.GridZTop);
            this.topGridLeft = new GeometryPoint(this.calculationgrid.GridXLeft, 0.0, this.calculationgrid.GridZTop);
            this.topTangent = this.slipCircleTangentLine.TangentLineZTop;
            this.bottomTangent = this.slipCircleTangentLine.TangentLineZBottom;
            this.gridwidth = this.calculationgrid.GridXRight - this.calculationgrid.GridXLeft;
            this.gridheight = this.topGridLeft.Z - this.bottomGridLeft.Z;
        }

        /// <summary>
        /// Example: X from 0 to 10 in 5 intervals gives deltaX 2; tangents from -2 to -6 with 3
        /// lines give deltaTangent 2, levels -2, -4, -6. A zero count leaves the step at its
        /// earlier value, initially 0.
        /// </summary>
        private void DetermineLoopParameters()
        {
            if (this.calculationgrid.XIntervalNumber > 0)
            {
                this.deltaX = (this.calculationgrid.GridXRight - this.calculationgrid.GridXLeft) / this.calculationgrid.XIntervalNumber;
            }
            if (this.calculationgrid.ZIntervalNumber > 0)
            {
                this.deltaZ = (this.calculationgrid.GridZTop - this.calculationgrid.GridZBottom) / this.calculationgrid.ZIntervalNumber;
            }
            if (this.slipCircleTangentLine.TangentLineNumber > 1)
            {
                this.deltaTangent = (this.slipCircleTangentLine.TangentLineZTop - this.slipCircleTangentLine.TangentLineZBottom) / (this.slipCircleTangentLine.TangentLineNumber - 1);
            }
        }
    }
}
