/*
 * Computes the safety factor of a dual-circle sliding curve: two circular arcs whose lowest points
 * lie on a common tangent level, with slices in between. CreateSlices cuts the curve into slices
 * through a SlicesCreator. FillSlices then orders the two circles by x into fields and fills every
 * slice from the preprocessed data. GetSafetyFactor sums soil weight, water and uniform load
 * moments around each circle and turns them into horizontal forces through lever arms. It then
 * iterates a strength sum, whose slice terms depend on the current factor, until the factor
 * settles. All steps share instance fields, and intermediate forces and moments are written back
 * onto the curve.
 */
using System;
using System.Linq;
using Quarovan.Standard;
using Quarovan.Stability;
using Quarovan.Standard.Logging;
using Quarovan.Geotechnics;

namespace Quarovan.Stability.Calculation2
{
    public class UpliftVanCalculation : SlidingCurveCalculation
    {
        /// <summary>
        /// The active and passive centres as given by the curve, copied by PrepareCalculation.
        /// </summary>
        double xActiveCentre;
        double zActiveCentre;
        /// <summary>
        /// The same two circles reordered so that Left is the one with the smaller x. The radius is
        /// centre z minus the tangent level, without Math.Abs, so it is positive only while the
        /// centre lies above the tangent line.
        /// </summary>
        double xMidLeft;
        double zMidLeft;
        double radLeft;
        double xMidRight;
        double zMidRight;
        double radRight;
        double xPassiveCentre;
        double zPassiveCentre;
        /// <summary>
        /// These hold the results of the latest LiftMethode pass. Fields ending in 0 keep the
        /// values from its first iteration.
        /// </summary>
        double activeDrivingMoment;
        double activeResistingMoment;
        double zTangent;
        double drivingMoment;
        double activeForce;
        double activeForce0;
        double passiveForce;
        double passiveForce0;
        double horForce;
        double horForce0;
        double resistingMom;
        double resistingMom0;
        double passiveDrivingMoment;
        double passiveResistingMoment;
        /// <summary>
        /// Per-circle moment components and totals, set by DetermineDrivingMoments and read by
        /// LiftMethode.
        /// </summary>
        double totDrivingLeft;
        double totDrivingRight;
        double soilMomentLeft;
        double soilMomentRight;
        double watermomentLeft;
        double watermomentRight;
        double loadMomentLeft;
        double loadMomentRight;
        /// <summary>
        /// True when the right circle's total driving moment is larger in magnitude, which makes
        /// the right circle the active side.
        /// </summary>
        bool reverseGeom;

        public double XActiveCentre
        {
            get { return xActiveCentre; }
            set { xActiveCentre = value; }
        }
        public double ZActiveCentre
        {
            get { return zActiveCentre; }
            set { zActiveCentre = value; }
        }
        public double XPassiveCentre
        {
            get { return xPassiveCentre; }
            set { xPassiveCentre = value; }
        }
        public double ZPassiveCentre
        {
            get { return zPassiveCentre; }
            set { zPassiveCentre = value; }
        }
        /// <summary>
        /// Recomputed on every read from ZActiveCentre and ZTangent, so it follows any change made
        /// through those setters.
        /// </summary>
        public double ActiveRadius
        {
            get { return GetActiveRadius(); }
        }
        public double PassiveRadius
        {
            get { return GetPassiveRadius(); }
        }

        public double ZTangent
        {
            get { return zTangent; }
            set { zTangent = value; }
        }
        public double ActiveDrivingMoment
        {
            get { return activeDrivingMoment; }
            set { activeDrivingMoment = value; }
        }
        public double PassiveDrivingMoment
        {
            get { return passiveDrivingMoment; }
            set { passiveDrivingMoment = value; }
        }
        public double ActiveResistingMoment
        {
            get { return this.activeResistingMoment; }
            set { this.activeResistingMoment = value; }
        }
        public double PassiveResistingMoment
        {
            get { return this.passiveResistingMoment; }
            set { this.passiveResistingMoment = value; }
        }

        public double ResistingMom0
        {
            get { return this.resistingMom0; }
            set { this.resistingMom0 = value; }
        }
        public double ResistingMom
        {
            get { return this.resistingMom; }
            set { this.resistingMom = value; }
        }
        public double DrivingMoment
        {
            get { return this.drivingMoment; }
            set { this.drivingMoment = value; }
        }
        public double ActiveForce
        {
            get { return activeForce; }
        }
        public double PassiveForce
        {
            get { return passiveForce; }
        }
        public double HorForce
        {
            get { return horForce; }
        }
        public double ActiveForce0
        {
            get { return this.activeForce0; }
        }
        public double PassiveForce0
        {
            get { return this.passiveForce0; }
        }
        public double HorForce0
        {
            get { return this.horForce0; }
        }
        public double WatermomentLeft
        {
            get { return this.watermomentLeft; }
            set { this.watermomentLeft = value; }
        }
        public double WatermomentRight
        {
            get { return this.watermomentRight; }
            set { this.watermomentRight = value; }
        }
        public double LoadMomentRight
        {
            get { return this.loadMomentRight; }
            set { this.loadMomentRight = value; }
        }
        public double LoadMomentLeft
        {
            get { return this.loadMomentLeft; }
            set { this.loadMomentLeft = value; }
        }
        /// <summary>
        /// Returns the moment about zCentre of a pore pressure distribution that varies linearly
        /// from poreTop to poreBottom on a vertical. It splits the trapezoid into a rectangle and a
        /// triangle. Example: poreTop 0, poreBottom 10, zTop 0, zBottom -2, zCentre 5 gives no
        /// rectangle part and a triangle of area 10 with arm 5 + 2 - 2/3 = 6.33, so the moment is
        /// 63.3.
        /// </summary>
        public double DetermineWaterMomentOnVertical(double poreTop, double poreBottom, double zTop, double zBottom, 
            double zCentre)
        {
            // Direction of driving momentum is unknown. Depends on oriëntation of the 
            // potential slip curve surface.

            double height = Math.Abs(zTop - zBottom);
            // The rectangular part uses the smaller pressure over the full height, with its arm
            // measured to the mid-height.
            double minPore = Math.Min(poreTop, poreBottom);
            double area = minPore * height;
            double moment = area * (zCentre - 0.5 * (zTop + zBottom));

            // The triangular part carries the pressure difference. Its centroid lies one third of
            // the height from the end with the higher pressure.
            area = 0.5 * height * Math.Abs(poreTop - poreBottom);
            double armwidth;
            // A higher pressure at the bottom puts the centroid at zBottom + h/3, otherwise at
            // zTop - h/3. Both arms assume zTop lies above zBottom.
            if (poreTop < poreBottom)
            {
                armwidth = zCentre - zBottom - height / 3;
            }
            else
            {
                armwidth = zCentre - zTop + height / 3;
            }
            moment += area * armwidth;

            return moment;
        }

        /// <summary>
        /// Casts to SlidingDualCircle, which throws InvalidCastException for other curve types.
        /// PrepareCalculation is called only here, so this must run for a curve before
        /// GetSafetyFactor uses the ordered circle fields.
        /// </summary>
        public override void FillSlices(SlidingCurve slidingCurve)
        {
            SlidingDualCircle slidingCircleFill = (SlidingDualCircle)slidingCurve;
            PrepareCalculation(slidingCircleFill);

            double offset = 0.00;
            for (int i = 0; i < slidingCurve.Slices.Count; i++)
            {
                SlicesFiller slicesFiller = new SlicesFiller();
                slicesFiller.PreProces = this.PreProcessCalculation;
                // Slices strictly between LeftNumber and RightNumber belong to neither circle's
                // moment sums. They are filled with a 0.02 offset, and every other slice is filled
                // with none.
                if (i < slidingCircleFill.RightNumber && i > slidingCircleFill.LeftNumber)
                {
                    offset = 0.02;
                    slicesFiller.FillSlicesByInterpolation(slidingCurve.Slices[i], offset);

                    Slice slice = new Slice();
                    offset = -0.02;
                    slicesFiller.FillSlicesByInterpolation(slice, offset);
                }
                else
                {
                    offset = 0.00;
                    slicesFiller.FillSlicesByInterpolation(slidingCurve.Slices[i], offset);
                }
            }
        }
        /// <summary>
        /// Any curve that is not a SlidingDualCircle is rejected with an ArgumentException, rather
        /// than failing in the cast.
        /// </summary>
        public override double GetSafetyFactor(SlidingCurve slidingCurve)
        {
            if (slidingCurve is SlidingDualCircle)
            {
                SlidingDualCircle slidingCircle = (SlidingDualCircle)slidingCurve;
                return this.GetStabilityFactor(slidingCircle);
            }
            throw new ArgumentException("Sliding curve should be dual circle");
        }
        /// <summary>
        /// Hands the preprocessed changing points, profile, waternet and surface line to a new
        /// SlicesCreator. The curve's maximum slice width becomes the target width.
        /// </summary>
        public override void CreateSlices(SlidingCurve slidingCurve)
        {           
            SlicesCreator slicesCreator = new SlicesCreator();

            slicesCreator.ChangingPoints = this.PreProcessCalculation.ChangingPoints;
            slicesCreator.SetSoilProfile2D(this.PreProcessCalculation.Profile2D);
            slicesCreator.SetWaternet(this.PreProcessCalculation.Waternet);
            slicesCreator.SetSurfaceLine(this.PreProcessCalculation.SurfaceLine);
		    slicesCreator.StriveWidth = slidingCurve.MaximumSliceWidth;

            slicesCreator.CreateUpliftVanSlices((SlidingDualCircle)slidingCurve);
        }
        /// <summary>
        /// Maps the active and passive circles onto left and right by comparing centre x, so the
        /// rest of the class can work in left and right terms.
        /// </summary>
        void PrepareCalculation(SlidingDualCircle slidingCurve)
        {
            xPassiveCentre = slidingCurve.PassiveCircle.X;
            zPassiveCentre = slidingCurve.PassiveCircle.Y;
            xActiveCentre = slidingCurve.ActiveCircle.X;
            zActiveCentre = slidingCurve.ActiveCircle.Y ;
            zTangent = slidingCurve.TangentLine;

            // The 1e-09 tolerance means that when both centres share the same x, the active circle
            // is taken as the left one.
            if (xActiveCentre < xPassiveCentre + 1e-09)
            {
                xMidLeft = xActiveCentre;
                zMidLeft = zActiveCentre;
                radLeft = zActiveCentre - zTangent;
                xMidRight = xPassiveCentre;
                zMidRight = zPassiveCentre;
                radRight = zPassiveCentre - zTangent;
            }
            else
            {
                xMidLeft = xPassiveCentre;
                zMidLeft = zPassiveCentre;
                radLeft = zPassiveCentre - zTangent;
                xMidRight = xActiveCentre;
                zMidRight = zActiveCentre;
                radRight = zActiveCentre - zTangent;
            }

        }

        /// <summary>
        /// Sums weight times horizontal arm over slices 0 to LeftNumber inclusive. A slice at x 7
        /// with weight 50 under a centre at x 10 adds 150, and slices right of the centre subtract.
        /// </summary>
        double DrivingSoilMomentLeft(SlidingDualCircle slidingCurve)
        {
            double result = 0.0;
            for (int i = 0; i <= slidingCurve.LeftNumber; i++)
            {
                double moment = xMidLeft - slidingCurve.Slices[i].XCenter;
                result = result + moment * slidingCurve.Slices[i].Weight;
            }
            return result;
        }
        double DrivingSoilMomentRight(SlidingDualCircle slidingCurve)
        {
            double result = 0.0;
            // Runs from RightNumber to the last slice, so RightNumber is the first slice counted
            // for the right circle.
            for (int i = slidingCurve.RightNumber; i < slidingCurve.Slices.Count; i++)
            {
                double moment = xMidRight - slidingCurve.Slices[i].XCenter;
                result = result + moment * slidingCurve.Slices[i].Weight;
            }
            return result;
        }

        /// <summary>
        /// Moment of pore pressures on the vertical through a circle centre, from the top of the
        /// column down to the circle bottom at centre z minus radius.
        /// </summary>
        double WaterMomentOnCircleEnd(Circle circle, bool isLeft)
        {
            InterpolationColumn column;
            double cLevel = circle.Zcentre - circle.Radius;
            if (isLeft)
            {
                // Samples the column 1e-3 inside the circle's own side, so a centre lying on a
                // column boundary picks the column under the sliding mass.
                column = this.PreProcessCalculation.GetColumnAtX(circle.Xcentre + 1e-3);
            }
            else
            {
                column = this.PreProcessCalculation.GetColumnAtX(circle.Xcentre - 1e-3);
            }
            int areaNumberleft = column.DetermineAreaNumber(cLevel);
            // When the bottom level falls in no area of the column, no water moment is added.
            if (areaNumberleft < 0) return 0.0;

            double poreL = 0.0;
            double poreR = 0.0;
            double zTop = 0.0;
            double zBottom = 0.0;
            double moment = 0.0;
            // Fraction of the column width at the centre x. For example, a column from x 8 to 12
            // with the centre at 10 gives 0.5, and it is set on every area read.
            double h1 = (circle.Xcentre - column.XLeft) / (column.XRight - column.XLeft);

            // With the bottom in the first area, only the part from its top down to the bottom
            // level counts.
            if (areaNumberleft == 0)
            {
                column.Areas[0].HorizontalInterpolationFactor = h1;
                zTop = column.Areas[0].ZCoordinateTop();
                zBottom = cLevel;
                poreL = column.Areas[0].PorePressureTop();
                poreR = column.Areas[0].PorePressureAtZ(zBottom);
                moment = moment + DetermineWaterMomentOnVertical(poreL, poreR, zTop, zBottom, circle.Zcentre);
            }
            else
            {
                // Areas above the one holding the bottom level count in full, and the area holding
                // it counts down to the bottom level.
                for (int i = 0; i < areaNumberleft; i++)
                {
                    column.Areas[i].HorizontalInterpolationFactor = h1;
                    zTop = column.Areas[i].ZCoordinateTop();
                    zBottom = column.Areas[i].ZCoordinateBottom();
                    poreL = column.Areas[i].PorePressureTop();
                    poreR = column.Areas[i].PorePressureBottom();
                    moment = moment + DetermineWaterMomentOnVertical(poreL, poreR, zTop, zBottom, circle.Zcentre);
                }
                column.Areas[areaNumberleft].HorizontalInterpolationFactor = h1;
                zTop = column.Areas[areaNumberleft].ZCoordinateTop();
                zBottom = cLevel;
                poreL = column.Areas[areaNumberleft].PorePressureTop();
                poreR = column.Areas[areaNumberleft].PorePressureAtZ(zBottom);
                moment = moment + DetermineWaterMomentOnVertical(poreL, poreR, zTop, zBottom, circle.Zcentre);
            }
            double result;
            // direction of water moment? compensate sign
            if (isLeft)
            {
                // Left and right verticals face opposite directions, so the left result is
                // negated.
                result = -moment;
            }
            else
            {
                result = moment;
            }

            return result;
        }

        /// <summary>
        /// Horizontal water force on the vertical at a circle end, integrated as trapezoids of pore
        /// pressure from the column top down to the circle bottom.
        /// </summary>
        double WaterForceOnBarEnd(Circle circle, bool isLeft)
        {
            InterpolationColumn column;
            double level = circle.Zcentre - circle.Radius;
            if (isLeft)
            {
                column = this.PreProcessCalculation.GetColumnAtX(circle.Xcentre + 1e-3);
            }
            else
            {
                column = this.PreProcessCalculation.GetColumnAtX(circle.Xcentre - 1e-3);
            }
            // The level is raised by 1e-3 for the lookup, so a bottom level exactly on an area
            // boundary is assigned to the upper area.
            int areaNumber = column.DetermineAreaNumber(level + 1e-3);

            if (areaNumber < 0) return 0.0;

            double poreL = 0.0;
            double poreR = 0.0;
            double zTop = 0.0;
            double zBottom = 0.0;
            double force = 0.0;
            double h1 = (circle.Xcentre - column.XLeft) / (column.XRight - column.XLeft);

            if (areaNumber == 0)
            {
                column.Areas[0].HorizontalInterpolationFactor = h1;
                zTop = column.Areas[0].ZCoordinateTop();
                zBottom = level;
                poreL = column.Areas[0].PorePressureTop();
                poreR = column.Areas[0].PorePressureAtZ(zBottom);
                // Each layer adds its mean pressure times its height. For example, pressures 0 and
                // 20 over 2 m add 20.
                force = force + 0.5 * (poreL + poreR) * (zTop - zBottom);
            }
            else
            {
                for (int i = 0; i < areaNumber; i++)
                {
                    column.Areas[i].HorizontalInterpolationFactor = h1;
                    poreL = column.Areas[i].PorePressureTop();
                    poreR = column.Areas[i].PorePressureBottom();
                    zTop = column.Areas[i].ZCoordinateTop();
                    zBottom = column.Areas[i].ZCoordinateBottom();
                    force = force + 0.5 * (poreL + poreR) * (zTop - zBottom);
                }
                // bar intersects this column
                column.Areas[areaNumber].HorizontalInterpolationFactor = h1;
                zTop = column.Areas[areaNumber].ZCoordinateTop();
                zBottom = level;
                poreL = column.Areas[areaNumber].PorePressureTop();
                poreR = column.Areas[areaNumber].PorePressureAtZ(zBottom);
                force = force + 0.5 * (poreL + poreR) * (zTop - zBottom);
            }

            return force;
        }
        /// <summary>
        /// Returns the hydrostatic force of free water standing above the surface at x: 0.5 times
        /// unit weight times depth squared. A depth of 2 with unit weight 10 gives 20. When the
        /// phreatic level is at or below the surface, the result is 0.
        /// </summary>
        double DeterminePoreOnSurface(double aXCoor)
        {
            double result = 0.0;
            double zLevel = this.PreProcessCalculation.SurfaceLine.Geometry.GetZAtX(aXCoor);
            double pLevel = this.PreProcessCalculation.Waternet.PhreaticLine.GetZAtX(aXCoor);
            if (pLevel > zLevel)
            {
                result = (pLevel - zLevel) * this.PreProcessCalculation.Waternet.UnitWeight;
                result = result * 0.5 * (pLevel - zLevel);
            }
            return result;
        }

        /// <summary>
        /// Net horizontal water force on the two end verticals, plus the net free surface water
        /// force at the two centres.
        /// </summary>
        double DetermineHorizontalWaterForce(SlidingDualCircle slidingCurve)
        {
            Circle circle = new Circle();
            double result = 0.0;
            double left, right, pLeft, pRight;
            // left force
            circle.Xcentre = this.xMidLeft;
            circle.Zcentre = this.zMidLeft;
            circle.Radius = this.radLeft;
            left = this.WaterForceOnBarEnd(circle, true);
            //right force
            circle.Xcentre = this.xMidRight;
            circle.Zcentre = this.zMidRight;
            circle.Radius = this.radRight;
            right = this.WaterForceOnBarEnd(circle, false);
            // The left end is taken as positive and the right end as negative.
            result = left - right;
            pLeft = this.DeterminePoreOnSurface(this.xMidLeft);
            pRight = this.DeterminePoreOnSurface(this.xMidRight);
            return (result + (pLeft - pRight));
        }

        /// <summary>
        /// Adds three water parts for the left circle: surface pore forces on slices 0 to
        /// LeftNumber, each times its arm from the centre to the slice top, the verticals term, and
        /// the circle end vertical.
        /// </summary>
        double DrivingWaterMomentLeft(SlidingDualCircle slidingCurve)
        {
            double result = 0.0;
            for (int i = 0; i <= slidingCurve.LeftNumber; i++)
            {
                double r_x = slidingCurve.Slices[i].XCenter - this.xMidLeft;
                double r_z = this.zMidLeft - slidingCurve.Slices[i].ZCenterTop;
                result = result + r_x * slidingCurve.Slices[i].VPoreOnSurface + r_z * slidingCurve.Slices[i].HPoreOnSurface;
            }
            
            Circle circle = new Circle();
            circle.Xcentre = this.xMidLeft;
            circle.Zcentre = this.zMidLeft;
            // Equals radLeft, which is computed the same way.
            circle.Radius = circle.Zcentre - this.zTangent;
            result += this.WaterMomentOnVerticals(circle);
            result += this.WaterMomentOnCircleEnd(circle, true);
            return result;
        }
        double DrivingWaterMomentRight(SlidingDualCircle slidingCurve)
        {
            double result = 0.0;
            for (int i = slidingCurve.RightNumber; i < slidingCurve.Slices.Count; i++)
            {
                double r_x = slidingCurve.Slices[i].XCenter - xMidRight;
                double r_z = zMidRight - slidingCurve.Slices[i].ZCenterTop;
                result = result + r_x * slidingCurve.Slices[i].VPoreOnSurface + r_z * slidingCurve.Slices[i].HPoreOnSurface;
            }

            Circle circle = new Circle();
            circle.Xcentre = this.xMidRight;
            circle.Zcentre = this.zMidRight;
            circle.Radius = circle.Zcentre - this.zTangent;
            result += WaterMomentOnVerticals(circle);
            result += WaterMomentOnCircleEnd(circle, false);
            return result;
        }

        /// <summary>
        /// Sums every uniform load's moment about Xcentre over the x range from Xstart to Xend.
        /// With no loads the result is 0.
        /// </summary>
        double UniformLoadMoment(double Xcentre, double Xstart, double Xend)
        {
            double result = 0.0;

            foreach (UniformLoad aLoad in this.PreProcessCalculation.UniformLoads)
            {
                result += aLoad.GetMomentRoundX(Xcentre, Xstart, Xend);
            }
            return result;
        }
        /// <summary>
        /// Fills the per-circle component and total driving moments, then picks the active side.
        /// LiftMethode depends on all of these fields.
        /// </summary>
        void DetermineDrivingMoments(SlidingDualCircle slidingCurve)
        {
            totDrivingLeft = 0.0;
            totDrivingRight = 0.0;

            soilMomentLeft = this.DrivingSoilMomentLeft(slidingCurve);
            soilMomentRight = this.DrivingSoilMomentRight(slidingCurve);
            
            watermomentLeft = this.DrivingWaterMomentLeft(slidingCurve);
            watermomentRight = this.DrivingWaterMomentRight(slidingCurve);

            loadMomentLeft = this.UniformLoadMoment(this.xMidLeft, slidingCurve.LeftPoint.X, this.xMidLeft);
            loadMomentRight = this.UniformLoadMoment(this.xMidRight, this.xMidRight, slidingCurve.RightPoint.X);

            totDrivingLeft = soilMomentLeft + watermomentLeft + loadMomentLeft;
            totDrivingRight = soilMomentRight + watermomentRight + loadMomentRight;
            // Example: a total of 500 on the left and -800 on the right makes reverseGeom true, so
            // the right circle becomes the active side.
            reverseGeom = Math.Abs(totDrivingRight) > Math.Abs(totDrivingLeft);

        }
        /// <summary>
        /// Shear strength c + σ' tan φ, with φ in degrees, times arc length, summed over slices
        /// start to end inclusive. It also stores each slice's normal stress and its mobilised
        /// shear (strength divided by factorFo).
        /// </summary>
        double GetHorResistingForce(SlidingDualCircle slidingCurve, int startSlice, int endSlice, double factorFo)
        {
            double result = 0.0;
            double shearStr = 0.0;
            // When endSlice is below startSlice, as with no slices between the circles, the loop
            // is skipped and the result is 0.
            for (int j = startSlice; j <= endSlice; j++)
            {
                Slice slice = slidingCurve.Slices[j];
                double cohModel = slice.Cohesion;
                shearStr = cohModel + slice.EffectiveStress * Math.Tan(slice.Phi * Math.PI / 180);
                result = result + slice.ArcLength * shearStr; 
                slice.NormalStress = slice.EffectiveStress;
                slice.ShearStress = shearStr / factorFo;
            }

            return result;
        }
        // arm of resisting moment is equal to radius. Mom = sum W * r.
        double GetResistingMoment(SlidingDualCircle slidingCurve, int startSlice, int endSlice, double radius, double factorFo)
        {
            double result = 0.0;
            double bishop;
            double beta;
            double tanBeta;

            for (int j = startSlice; j <= endSlice; j++)
            {

                double cohModel = slidingCurve.Slices[j].Cohesion;
                double tanPhi = Math.Tan(slidingCurve.Slices[j].Phi * Math.PI / 180);
                beta = slidingCurve.Slices[j].BottomAngle;
                
                // DrivingMoment is the combined value set by LiftMethode before its loop starts. A
                // positive value flips the sign of each bottom angle.
                if (this.DrivingMoment > 0.0)
                {
                    // mirror situation;
                    beta = -beta;
                }
                // The lower limit for β is 0.5·atan(tan φ / F) - π/4. When tan φ / F = 1, the
                // limit is π/8 - π/4, which is about -22.5°. This keeps 1 + tan β tan φ / F away
                // from zero.
                double betaLim = 0.5 * Math.Atan(tanPhi / factorFo) - Math.PI / 4;
                if (beta <= betaLim)
                {
                    beta = betaLim;
                }
                tanBeta = Math.Tan(beta);
                double fo = cohModel + slidingCurve.Slices[j].EffectiveStress * tanPhi;
                result = result + slidingCurve.Slices[j].ArcLength * fo / (1.0 + tanBeta * tanPhi / factorFo);
                // Normal stress from (F σ' - c tan β) / (F + tan φ tan β). The shear stored next
                // is its strength divided by F.
                bishop = (factorFo * slidingCurve.Slices[j].EffectiveStress - cohModel * tanBeta) / (factorFo + tanPhi * tanBeta);
                slidingCurve.Slices[j].NormalStress = bishop;       //debugging
                slidingCurve.Slices[j].ShearStress = (cohModel + bishop * tanPhi) / factorFo;
            }

            return result * radius;
        }

        /// <summary>
        /// Iterates the safety factor F, starting from StartValueSafetyfactor. Each pass sets F to
        /// the total resisting force divided by the absolute total driving force. When a stop
        /// condition is met without convergence, 1001.0 is returned and a warning is logged.
        /// </summary>
        double LiftMethode(SlidingDualCircle slidingCurve)
        {
            this.resistingMom = 0.0;
            double factorFo = this.StartValueSafetyfactor;

            bool finish = false;
            int counter = 0;
            // Lever arm converting each circle's moment into a horizontal force: the radius minus
            // one third of the height of the boundary slice's inner edge.
            double massArmLeft = this.radLeft - (1.0 / 3.0) * (slidingCurve.Slices[slidingCurve.LeftNumber].TopRight.Y - slidingCurve.Slices[slidingCurve.LeftNumber].BottomRight.Y);
            double massArmRight = this.radRight - (1.0 / 3.0) * (slidingCurve.Slices[slidingCurve.RightNumber].TopLeft.Y - slidingCurve.Slices[slidingCurve.RightNumber].BottomLeft.Y);
            // Driving force is each circle's total driving moment divided by its arm, plus the net
            // horizontal water force.
            this.drivingMoment = totDrivingLeft / massArmLeft + totDrivingRight / massArmRight;
            this.drivingMoment = this.drivingMoment + this.DetermineHorizontalWaterForce(slidingCurve);
            // A near-zero driving force skips the iteration entirely.
            if (Math.Abs(this.drivingMoment) < 1e-3)
            {
                finish = true;
            }
            if (!finish)
            {
                do
                {
                    counter++;
                    double faI = factorFo;
                    this.resistingMom = 0.0;
                    // Resistance is recomputed with the current F. The circles use their own slice
                    // ranges, and the slices between them are counted as a horizontal force.
                    double resMomLeft = this.GetResistingMoment(slidingCurve, 0, slidingCurve.LeftNumber, this.radLeft, faI);
                    double resMomRight = this.GetResistingMoment(slidingCurve, slidingCurve.RightNumber, slidingCurve.Slices.Count - 1, this.radRight, faI);
                    double horFo = this.GetHorResistingForce(slidingCurve, slidingCurve.LeftNumber + 1, slidingCurve.RightNumber - 1, faI);
                    this.resistingMom = Math.Abs(resMomLeft) / massArmLeft + Math.Abs(resMomRight) / massArmRight + Math.Abs(horFo);
                    // Active force is driving minus mobilised resistance, and passive force is
                    // driving plus mobilised resistance, each divided by its arm. Which circle is
                    // active follows reverseGeom.
                    if (reverseGeom)
                    {
                        this.passiveForce = (Math.Abs(totDrivingLeft) + Math.Abs(resMomLeft / faI)) / massArmLeft;
                        this.activeForce = (Math.Abs(totDrivingRight) - Math.Abs(resMomRight / faI)) / massArmRight;
                        this.activeDrivingMoment = totDrivingRight;
                        this.activeResistingMoment = resMomRight;
                        this.passiveDrivingMoment = totDrivingLeft;
                        this.passiveResistingMoment = resMomLeft;
                    }
                    else
                    {
                        this.activeForce = (Math.Abs(totDrivingLeft) - Math.Abs(resMomLeft) / faI) / massArmLeft;
                        this.passiveForce = (Math.Abs(totDrivingRight) + Math.Abs(resMomRight / faI)) / massArmRight;
                        this.activeDrivingMoment = totDrivingLeft;
                        this.activeResistingMoment = resMomLeft;
                        this.passiveDrivingMoment = totDrivingRight;
                        this.passiveResistingMoment = resMomRight;
                    }
                    this.horForce = horFo / faI;

                    // The first pass is saved as the 0 values. The curve's other force and moment
                    // values are written only from the second pass on.
                    if (counter == 1)
                    {
                        slidingCurve.ActiveForce0 = this.activeForce;
                        slidingCurve.PassiveForce0 = this.passiveForce;
                        slidingCurve.HorizontalForce0 = this.horForce;
                        this.resistingMom0 = this.resistingMom;
                        
                    }
                    else
                    {
                        slidingCurve.ActiveForce = this.activeForce;
                        slidingCurve.PassiveForce = this.passiveForce;
                        slidingCurve.HorizontalForce = this.horForce;
                        slidingCurve.DrivingMomentActive = this.activeDrivingMoment;
                        slidingCurve.DrivingMomentPassive = this.passiveDrivingMoment;
                        slidingCurve.ResistingMomentActive = this.activeResistingMoment;
                        slidingCurve.ResistingMomentPassive = this.passiveResistingMoment;
                    }
                    // Example: with a resisting force of 150 and a driving force of 100, the next
                    // F is 1.5. Each pass then recomputes the slice terms with that F.
                    factorFo = this.resistingMom / Math.Abs(drivingMoment);

                    // The loop stops when F changes by less than 1e-3, after more than CMaxIter
                    // passes, or when resistance or F falls below 1e-3.
                    if (Math.Abs(factorFo - faI) < 1e-3)
                    {
                        finish = true;
                    }
                    if (counter > Constants.CMaxIter)
                    {
                        finish = true;
                    }
                    if (Math.Abs(this.resistingMom) < 1e-3 || factorFo < 1e-3)
                    {
                        finish = true;
                    }
                }
                while (!finish);
            }
            // The checks run in this order, so a tiny driving force takes precedence over the
            // other failure reasons.
            double result = factorFo;
            if (Math.Abs(this.drivingMoment) < 1e-3)
            {
                result = 1001.0;
                LogManager.Add(new LogMessage(LogMessageType.Warning, this, "Driving moment too small"));
            }
            else if (counter > Constants.CMaxIter)
            {
                result = 1001.0;
                LogManager.Add(new LogMessage(LogMessageType.Warning, this, "More than " + Constants.CMaxIter + " iterations"));
            }
            else if (Math.Abs(this.resistingMom) < 1e-3 || factorFo < 1e-3)
            {
                result = 1001.0;
                LogManager.Add(new LogMessage(LogMessageType.Warning, this, "Resisting moment too small"));
            }
            return result;
        }
        /// <summary>
        /// Returns false as soon as any slice is thicker than the minimum depth. It returns true
        /// when none is, including when there are no slices.
        /// </summary>
        bool IfMinimalPlanedepthIsNotOk(SlidingDualCircle slidingCurve)
        {
            for (int i = 0; i < slidingCurve.Slices.Count; i++)
			{
			    if (slidingCurve.Slices[i].ZCenterTop - slidingCurve.Slices[i].ZCenterBottom 
                    > this.PreProcessCalculation.Constraints.SlipPlaneMinDepth)
                {
                    return false;
                }
			}
            return true;
        }
        /// <summary>
        /// Returns true unless the total arc length strictly exceeds the minimum length.
        /// </summary>
        bool IfMinimalPlaneLengthIsNotOk(SlidingDualCircle slidingCurve)
        {
            double curveLength = 0.0;
            for (int i = 0; i < slidingCurve.Slices.Count; i++)
			{
			    curveLength += slidingCurve.Slices[i].ArcLength;
			}
            if (curveLength > this.PreProcessCalculation.Constraints.SlipPlaneMinLength)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs the ordered circle fields set by FillSlices. The factor is stored on the curve as
        /// well as returned.
        /// </summary>
        double GetStabilityFactor(SlidingDualCircle slidingCurve)
        {
            this.DetermineDrivingMoments(slidingCurve);
            slidingCurve.SafetyFactor = this.LiftMethode(slidingCurve);
            return slidingCurve.SafetyFactor;
        }
        /// <summary>
        /// Unlike radLeft and radRight, this uses Math.Abs. A centre at z 5 with the tangent at -3
        /// gives 8, and so would a centre at -11.
        /// </summary>
        double GetActiveRadius()
        {
            return Math.Abs(this.ZActiveCentre - this.ZTangent);
        }
        double GetPassiveRadius()
        {
            return Math.Abs(this.ZPassiveCentre - this.ZTangent);
        }
    }
    
}
