using System;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Determination of a safety factor for a sliding circle
    /// </summary>
    public class SlidingCurveCalculation
    {
        private GeometryPointString freaticline;
        private double gammaWater;
        private int leftColumnNumber;
        private PreProcesStabilityCalculation preProcessCalculation;
        private int rightColumnNumber;
        private GeometryPointString surface;
        private double startValueSafetyfactor = 1;

        #region Properties

        /// <summary>
        /// Gets or sets the start value safetyfactor.
        /// </summary>
        /// <value>
        /// The start value safetyfactor.
        /// </value>
        public double StartValueSafetyfactor
        {
            get { return startValueSafetyfactor; }
            set { startValueSafetyfactor = value; }
        }


        /// <summary>
        /// Gets or sets the pre process calculation.
        /// </summary>
        /// <value>
        /// The pre process calculation.
        /// </value>
        public PreProcesStabilityCalculation PreProcessCalculation
        {
            get { return preProcessCalculation; }
            set { preProcessCalculation = value; }
        }

        /// <summary>
        /// Gets or sets the surface.
        /// </summary>
        /// <value>Surface.</value>
        public GeometryPointString Surface
        {
            get { return surface; }
            set { surface = value; }
        }

        /// <summary>
        /// Gets or sets the freatic line.
        /// </summary>
        /// <value>Freatic line.</value>
        public GeometryPointString Freaticline
        {
            get { return freaticline; }
            set { freaticline = value; }
        }

        /// <summary>
        /// Gets or sets the gamma water.
        /// </summary>
        /// <value>The gamma water.</value>
        public double GammaWater
        {
            get { return gammaWater; }
            set { gammaWater = value; }
        }


        /// <summary>
        /// Gets or sets the left column number.
        /// </summary>
        /// <value>The left column number.</value>
        public int LeftColumnNumber
        {
            get { return leftColumnNumber; }
            set
            {
                if (leftColumnNumber == value) return;
                leftColumnNumber = value;
            }
        }


        /// <summary>
        /// Gets or sets the right column number.
        /// </summary>
        /// <value>The right column number.</value>
        public int RightColumnNumber
        {
            get { return rightColumnNumber; }
            set
            {
                if (rightColumnNumber == value) return;
                rightColumnNumber = value;
            }
        }

        #endregion

        /// <summary>
        /// Determines the moment which is caused by the water on the verticals.
        /// Can return a positive (driving force) or negative (resisting force number)
        /// </summary>
        /// <param name="circle">The circle.</param>
        /// <returns>Water moment</returns>
        public double WaterMomentOnVerticals(Circle circle)
        {
            double xa;
            double ya;
            double yb;
            double height;
            double force;
            double cc = 0;
            double disForces = 0;
            bool isDriving = false;
            double x = 0;
            double z2 = 0;
            double z1 = 0;
            //
            cc = 0;
            // Only the first vertical found is used. A non-empty result must hold at least two
            // points, because Points[1] is read.
            GeometryPointString verticalLine = MStabDatafunctions.FindVerticalLine(surface);
            if (verticalLine.Points.Count > 0)
            {
                x = verticalLine.Points[0].X;
                z2 = verticalLine.Points[0].Z;
                z1 = verticalLine.Points[1].Z;
            }      // else no line found

            // The 0.001 tolerance still counts a vertical lying exactly at either end of the
            // circle. A vertical of zero height contributes nothing.
            if (verticalLine.Points.Count > 0 && x >= circle.XleftSide - 0.001 &&
                x <= circle.XrightSide + 0.001 && z2 != z1)
            {
                isDriving = z2 > z1;
                if (isDriving)
                {
                    // The freatic level is sampled 0.001 beside the vertical rather than on it.
                    // The side depends on which end is higher, so a jump in the freatic line at x
                    // gives the value from one side only.
                    xa = preProcessCalculation.DetermineZFreaAtX(x + 0.001);
                }
                else
                {
                    xa = preProcessCalculation.DetermineZFreaAtX(x - 0.001);
                }

                yb = Math.Max(z2, z1);
                ya = Math.Min(z2, z1);
                disForces = 0;
                // The vertical counts only when at least one of its ends lies strictly inside the
                // circle.
                if (MStabDatafunctions.Distance2D(
                    x, ya, circle.Xcentre, circle.Zcentre) < circle.Radius
                    || MStabDatafunctions.Distance2D(x, yb,
                    circle.Xcentre, circle.Zcentre) < circle.Radius)
                {
                    // When the lower end is outside the circle, ya is raised to where the vertical
                    // meets the circle. The first intersection is used if it falls within ya..yb,
                    // otherwise the last.
                    if (MStabDatafunctions.Distance2D(x, ya,
                        circle.Xcentre, circle.Zcentre) > circle.Radius)
                    {   // line crossing the circle
                        GeometryPointString points = new GeometryPointString();
                        points.Points.Add(new GeometryPoint(x, 0, ya));
                        points.Points.Add(new GeometryPoint(x, 0, yb));
                        GeometryPointString intersects = MStabDatafunctions.GetIntersectionPointsCircleAndline(circle, points);
                        if (intersects.Points.Count > 0)
                        {
                            double z3 = intersects.Points[0].Z;
                            double z4 = intersects.Points[intersects.Points.Count - 1].Z;
                            if (z3 >= ya && z3 <= yb)
                            {
                                ya = z3;
                            }
                            else
                            {
                                ya = z4;
                            }
                        }
                    }                  // intersect line cuts circle twice
                    // determine the location of the ressultant of the horizontal forces
                    height = yb - ya;
                    // xa holds a freatic level here. With water above the top of the vertical, the
                    // pressure is a trapezoid: a rectangle acting at mid-height plus a triangle
                    // acting at a third of the height. Example: unit weight 10, xa 5, yb 3, ya 1
                    // gives a rectangle force of 40 at z 2 and a triangle force of 20 at z 1.67.
                    if (xa > yb)
                    {   // both forces are driving; exes on vertical
                        z1 = (xa - yb) * gammaWater;
                        z2 = (xa - ya) * gammaWater;
                        force = z1 * (yb - ya);
                        disForces = force * (circle.Zcentre - (ya + height / 2));
                        force = 0.5 * height * (z2 - z1);
                        disForces = disForces + force * (circle.Zcentre - (ya + height / 3));
                    }
                    else if (xa > ya)
                    {
                        z2 = (xa - ya) * GammaWater;
                        force = 0.5 * (xa - ya) * z2;
                        disForces = force * (circle.Zcentre - (ya + (xa - ya) / 3));
                    }
                    else
                    {                                                                                                  // water force under vertical
                        disForces = 0;
                    }
                    // The sign is flipped when the first point is higher than the second.
                    if (isDriving)
                    {
                        disForces = -disForces;
                    }
                }
                // At most one vertical is handled, so cc holds a single contribution.
                cc = cc + disForces;
            }      // line om circle
            return cc;
        }



        /// <summary>
        /// Create the slices.
        /// </summary>
        /// <param name="slidingCurve">The sliding curve.</param>
        public virtual void CreateSlices(SlidingCurve slidingCurve)
        {

        }

        /// <summary>
        /// Fills the slices.
        /// </summary>
        /// <param name="slidingCurve">The sliding curve.</param>
        public virtual void FillSlices(SlidingCurve slidingCurve)
        {
        }

        /// <summary>
        /// Gets the safety factor.
        /// </summary>
        /// <param name="slidingCurve">The sliding curve.</param>
        /// <returns></returns>
        public virtual double GetSafetyFactor(SlidingCurve slidingCurve)
        {
            // The base class has no method; derived calculations override CreateSlices, FillSlices
            // and GetSafetyFactor.
            return 0;
        }
    }

}
