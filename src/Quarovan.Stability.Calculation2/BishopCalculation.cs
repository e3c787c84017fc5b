/*
 * Computes a Bishop safety factor for a circular slip surface. CreateSlices cuts the circle into
 * slices from the preprocessed profile, waternet, surface line and changing points, and FillSlices
 * then interpolates values into each slice. GetSafetyFactor sums the soil, water and uniform-load
 * moments about the circle centre, then iterates the resisting moment until the factor settles.
 * Results are written back onto the sliding circle and its slices, so slices must be created and
 * filled before the factor is requested.
 */
using System;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Standard.Logging;


namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Performs the Bishop method for a sliding circle
    /// </summary>
    public class BishopCalculation : SlidingCurveCalculation
    {


        #region Properties
        /// <summary>
        /// Gets or sets the model option.
        /// </summary>
        /// <value>
        /// The model option.
        /// </value>
        public ModelOptions ModelOption { get; set; }
        #endregion

        /// <summary>
        /// Create the slices.
        /// </summary>
        /// <param name="slidingCurve">The sliding curve.</param>
        public override void CreateSlices(SlidingCurve slidingCurve)
        {
            // The creator gets all preprocessed inputs first; StriveWidth takes the curve's
            // MaximumSliceWidth as the slice width to aim for.
            SlicesCreator slicesCreator = new SlicesCreator();
            slicesCreator.ChangingPoints = PreProcessCalculation.ChangingPoints;
            slicesCreator.SetSoilProfile2D(PreProcessCalculation.Profile2D);
            slicesCreator.SetWaternet(PreProcessCalculation.Waternet);
            slicesCreator.SetSurfaceLine(PreProcessCalculation.SurfaceLine);
            slicesCreator.StriveWidth = slidingCurve.MaximumSliceWidth;
            // The cast throws InvalidCastException when the curve is not a SlidingCircle.
            slicesCreator.CreateBishopSlices((SlidingCircle)slidingCurve);
        }


        /// <summary>
        /// Fills the slices.
        /// </summary>
        /// <param name="slidingCurve">The sliding curve.</param>
        public override void FillSlices(SlidingCurve slidingCurve)
        {
            SlicesFiller slicesFiller = new SlicesFiller();
            slicesFiller.PreProces = PreProcessCalculation;
            for (int ch = 0; ch < slidingCurve.Slices.Count; ch++)
            {
                // Each slice is filled on its own by interpolation from the shared preprocessed
                // data.
                slicesFiller.FillSlicesByInterpolation(slidingCurve.Slices[ch], 0);
            }
        }

        /// <summary>
        /// Gets the safety factor.
        /// </summary>
        /// <param name="slidingCurve">The sliding curve.</param>
        /// <returns></returns>
        public override double GetSafetyFactor(SlidingCurve slidingCurve)
        {
            // Only circles are supported; any other curve type raises ArgumentException.
            if (slidingCurve is SlidingCircle)
            {
                SlidingCircle slidingCircle = (SlidingCircle)slidingCurve;
                return CalculateStabilityFactor(slidingCircle);
            }
            else throw new ArgumentException("Sliding curve should be circle");
        }


        /// <summary>
        /// Determines the driving soil moment.
        /// </summary>
        /// <param name="slidingCircle">The sliding circle.</param>
        /// <returns></returns>

        private double DetermineDrivingSoilMoment(SlidingCircle slidingCircle)
        {
            double moment = 0;
            for (int i = 0; i < slidingCircle.Slices.Count; i++)
            {
                // dx is positive for slices right of the centre, so with centre X 10, a slice at X
                // 12 with weight 50 adds -100 to the moment.
                double dx = slidingCircle.Slices[i].XCenter - slidingCircle.Center.X;
                moment = moment - dx * slidingCircle.Slices[i].Weight;
            }
            return moment;
        }
        /// <summary>
        /// Determines the water moment on the vertical sides and on the top line of the soil column.
        /// Can be a resisting moment (negative) or a driving moment (positive)
        /// </summary>
        /// <param name="slidingCircle">The sliding circle.</param>
        /// <returns></returns>
        private double DetermineWaterMoment(SlidingCircle slidingCircle)
        {
            double moment = 0;
            int i=0;
            double dx;
            double dy;
            //Determine moment from the vertical sides and the top lines of the soil columns
            for (i = 0; i < slidingCircle.Slices.Count; i++)
            {
                // Slices whose vertical and horizontal surface pore values are both within 0.001
                // of zero add nothing and are skipped.
                if (Math.Abs(slidingCircle.Slices[i].VPoreOnSurface)  > 0.001 ||
                      Math.Abs(slidingCircle.Slices[i].HPoreOnSurface) > 0.001)
                {
                    dx = slidingCircle.Slices[i].XCenter - slidingCircle.Center.X;
                    // dy is the lever arm from the slice top up to the centre, used for the
                    // horizontal water force.
                    dy = slidingCircle.Center.Y - slidingCircle.Slices[i].ZCenterTop;
                    moment = moment + dx * slidingCircle.Slices[i].VPoreOnSurface
                        + dy * slidingCircle.Slices[i].HPoreOnSurface;
                }
            }
            //Determine Moments from the vertical sides
            Circle circle = new Circle()
            {
                XleftSide = slidingCircle.LeftPoint.X,
                XrightSide = slidingCircle.RightPoint.X,
                Xcentre = slidingCircle.Center.X,
                Zcentre = slidingCircle.Center.Y,
                Radius = slidingCircle.Radius
            };
            // Adds the moment of water against a vertical step in the surface, worked out by the
            // base class from the circle bounds.
            moment += WaterMomentOnVerticals(circle);
            return moment;
        }

        /// <summary>
        /// Does the actual bishop calculation.
        /// </summary>
        /// <param name="slidingCircle">The sliding circle.</param>
        /// <returns></returns>
        private double BishopMethode(SlidingCircle slidingCircle)
        {
            double safetyFactor;
            int i;
            double safetyFactorNew;
            bool converged;
            double normalStress, tgphi, divStress, angle, minimumAngle, tgangle;
            const int maximumnumberOfIterations = 15;
            int numberOfIterations = 0;

            // step 0
            slidingCircle.ResistingMoment = 0;
            // The iteration starts from StartValueSafetyfactor, which defaults to 1.
            safetyFactorNew = StartValueSafetyfactor;
            converged = false;
            // Sums the three components that CalculateStabilityFactor sets on the circle before
            // calling this method.
            slidingCircle.DrivingMoment = slidingCircle.WaterMoment + slidingCircle.SoilMoment + slidingCircle.LoadMoment;

            // A near-zero driving moment skips the iteration; the result is set to 1001 further
            // down.
            if (Math.Abs(slidingCircle.DrivingMoment) < 0.001)
            {
                converged = true;
            }

            // step 1 until convergence
            if (!converged)
            {
                do
                {   // iteration till convergence
                    numberOfIterations = numberOfIterations + 1;
                    // Each pass uses the previous pass's result as the trial factor F.
                    safetyFactor = safetyFactorNew;
                    slidingCircle.ResistingMoment = 0;
                    for (i = 0; i < slidingCircle.Slices.Count; i++)
                    {
                        Slice slice = slidingCircle.Slices[i];
                        divStress = slice.Cohesion;
                        // Phi is in degrees and is converted to radians before taking the tangent.
                        tgphi = Math.Tan(slice.Phi * Math.PI / 180);
                        angle = slice.BottomAngle;

                        // A positive driving moment flips the bottom angle so that angles are
                        // measured in the direction of rotation.
                        if (slidingCircle.DrivingMoment > 0)        // always positive rotation
                        {
                            angle = -angle;
                        }
                        // Clamping the angle keeps the Bishop denominator away from zero: for phi
                        // 30 degrees and F 1 the limit is 0.5 * 0.524 - 0.785 = -0.524 rad, where
                        // 1 + tan(a) * tan(phi) / F equals 1 - 0.333 = 0.667.
                        minimumAngle = 0.5 * Math.Atan(tgphi / safetyFactor) - 0.25 * Math.PI;
                        if (angle <= minimumAngle)
                        {
                            angle = minimumAngle;
                        }
                        tgangle = Math.Tan(angle);
                        // kN/m2
                        normalStress = divStress + (slice.EffectiveStress * tgphi);
                        // Bishop sum of arc length times (c + sigma' tan phi) divided by (1 + tan
                        // a tan phi / F); it is multiplied by the radius after the loop.
                        slidingCircle.ResistingMoment = slidingCircle.ResistingMoment
                            + (slice.ArcLength * normalStress) / (1 + tgangle * tgphi / safetyFactor);

                        // stresses
                        normalStress = (safetyFactor * slice.EffectiveStress - divStress * tgangle) / (safetyFactor + tgphi * tgangle);
                        // Normal and shear stresses are stored per slice for the trial F of this
                        // pass, so after the last pass they belong to the F used in that pass, not
                        // to the factor returned.
                        slice.NormalStress = normalStress;
                        slice.ShearStress = (divStress + normalStress * tgphi) / safetyFactor;
                    }                           // end for
                    slidingCircle.ResistingMoment = slidingCircle.ResistingMoment * slidingCircle.Radius;

                    // The new factor is resisting over the absolute driving moment, so it does not
                    // depend on the direction of rotation.
                    safetyFactorNew = slidingCircle.ResistingMoment / Math.Abs(slidingCircle.DrivingMoment);
                    // The resisting moment of the first pass, computed with the start factor, is
                    // kept separately in ResistingMomentUniterated.
                    if (numberOfIterations == 1)               // store, to allow delubling of phi and divStress
                    {
                        slidingCircle.ResistingMomentUniterated = slidingCircle.ResistingMoment;
                    }

                    // convergence
                    if (Math.Abs(safetyFactorNew - safetyFactor) < 0.001)
                    {
                        converged = true;
                    }
                    // The check runs after the counter is raised, so stopping for this reason
                    // takes 16 passes, and the result is then replaced by 1001.
                    if (numberOfIterations > maximumnumberOfIterations) // do while > 15
                    {
                        converged = true;                               // too much iterations
                    }
                    // A near-zero resisting moment or factor also ends the loop.
                    if (Math.Abs(slidingCircle.ResistingMoment) < 0.001 || safetyFactorNew < 0.001)
                    {
                        converged = true;                               // no driving moment => infinite stability
                    }
                } while (!converged);                                // iteration
            }
            // The three degenerate cases below each replace the factor with 1001 and log an
            // information message; they are checked in order, so only the first one that matches
            // is logged.
            double safetyfactor = safetyFactorNew;
            if (Math.Abs(slidingCircle.DrivingMoment) < 0.001)
            {
                safetyfactor = 1001;
                LogManager.Add(new LogMessage(LogMessageType.Information, this, "Driving moment too small"));

            }
            else if (numberOfIterations > maximumnumberOfIterations)
            {
                safetyfactor = 1001;
                LogManager.Add(new LogMessage(LogMessageType.Information, this, "More than max " + maximumnumberOfIterations + " iterations"));

            }
            else if (Math.Abs(slidingCircle.ResistingMoment) < 0.001 || safetyFactorNew < 0.001)
            {
                safetyfactor = 1001;
                LogManager.Add(new LogMessage(LogMessageType.Information, this, "Resisting moment too small"));

            }
            return safetyfactor;
        }

        /// <summary>
        /// Calculates the stability factor.
        /// </summary>
        /// <param name="slidingCircle">The sliding circle.</param>
        /// <returns></returns>
        private double CalculateStabilityFactor(SlidingCircle slidingCircle)
        {
            // Determine both moments
            slidingCircle.SoilMoment = DetermineDrivingSoilMoment(slidingCircle);
            // The water moment is only recomputed when the waternet has a phreatic line.
            if (PreProcessCalculation.Waternet.PhreaticLine != null)
            {
                slidingCircle.WaterMoment = DetermineWaterMoment(slidingCircle);
            }

            //Determine driving moment from the uniform loads
            slidingCircle.LoadMoment = 0;
            // Each uniform load adds its moment about the centre X, limited to the span between
            // the circle's left and right points.
            foreach (UniformLoad uniformLoad in PreProcessCalculation.UniformLoads)
            {
                 slidingCircle.LoadMoment += uniformLoad.GetMomentRoundX(slidingCircle.Center.X, slidingCircle.LeftPoint.X, slidingCircle.RightPoint.X);
            }


            // Iterate till convergence and store factor
            slidingCircle.SafetyFactor = BishopMethode(slidingCircle);
            // The factor is stored on the circle as well as returned.
            return slidingCircle.SafetyFactor;
        }
    }

}
