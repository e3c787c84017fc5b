/*
 * Computes a Spencer safety factor for a sliding plane. `CreateSlices` builds the slices from the
 * pre-processed profile, waternet and surface line, and `FillSlices` interpolates soil and
 * pressure data into each slice. `GetSafetyFactor` stores the plane in the `slidingCurve` field
 * and solves for the pair (safety factor, interslice force inclination `delta`) by Newton
 * iteration, so that force and moment imbalance on the last slice vanish. The private helpers all
 * read and write `slidingCurve`, `safety` and `delta`, so they are only valid during
 * `GetSafetyFactor`.
 */
using Quarovan.Geometry;
using System;
using System.Linq;

namespace Quarovan.Stability.Calculation2
{
    public class SpencerCalculation : SlidingCurveCalculation
    {
        public const int CBoundsMin = 0;
        public const int CBoundsInc = 1;
        const double CDeltaShift = 0.01;
        const double CInverseSafetyShift = 0.01;
        const int CMaxIterations = 10;
        const double CDegreeToRad = Math.PI / 180;

        private double delta;
        private double safety;
        private SlidingPlane slidingCurve;


        public override void FillSlices(SlidingCurve slidingCurve)
        {
            SlicesFiller slicesFiller = new SlicesFiller();
            slicesFiller.PreProces = this.PreProcessCalculation;

            for (int i = 0; i < slidingCurve.Slices.Count; i++)
            {
                // The small offset makes the filler sample the soil area just above each slice's
                // base.
                slicesFiller.FillSlicesByInterpolation(slidingCurve.Slices[i], 1e-05);
            }
        }


        public override double GetSafetyFactor(SlidingCurve slidingCurve)
        {
            if (slidingCurve is SlidingPlane)
            {
                SlidingPlane plane = (SlidingPlane)slidingCurve;
                this.slidingCurve = plane;
                return CalculateStabilityFactor(plane);
            }
            else
            {
                throw new ArgumentException("Sliding curve should be sliding plane");
            }
        }


        public override void CreateSlices(SlidingCurve slidingCurve)
        {
            SlicesCreator slicesCreator = new SlicesCreator();
            slicesCreator.ChangingPoints = PreProcessCalculation.ChangingPoints;
            slicesCreator.SetSoilProfile2D(PreProcessCalculation.Profile2D);
            slicesCreator.SetWaternet(PreProcessCalculation.Waternet);
            slicesCreator.SetSurfaceLine(PreProcessCalculation.SurfaceLine);
            // The cast throws when the curve is not a `SlidingPlane`.
            slicesCreator.Spencerplane = fillPlane((SlidingPlane)slidingCurve);
            slicesCreator.StriveWidth = slidingCurve.MaximumSliceWidth;
            slicesCreator.CreateSpencerSlices((SlidingPlane)slidingCurve);
        }

        private void SwapSlices(int firstIndex, int secondIndex, SlidingCurve slidingCurve)
        {
            Slice help = slidingCurve.Slices[firstIndex];
            slidingCurve.Slices[firstIndex] = slidingCurve.Slices[secondIndex];
            slidingCurve.Slices[secondIndex] = help;
        }
        /// <summary>
        /// Mirrors the plane in x so that it can be solved in one orientation. End points are
        /// negated in both x and z and exchanged, and each slice's x corners are negated. The left
        /// and right heights, forces and force angles of each slice are exchanged, with angles
        /// negated, and the slice order is reversed. Running it twice restores the original data,
        /// which `CalculateStabilityFactor` relies on.
        /// </summary>
        private void ReverseData()
        {
            int length, order1, order2;
            double helpdouble;
            GeometryPoint leftPoint = new GeometryPoint();

            leftPoint.X = slidingCurve.LeftPoint.X;
            leftPoint.Z = slidingCurve.LeftPoint.Z;

            slidingCurve.LeftPoint.X = -slidingCurve.RightPoint.X;
            slidingCurve.LeftPoint.Z = -slidingCurve.RightPoint.Z;

            slidingCurve.RightPoint.X = -leftPoint.X;
            slidingCurve.RightPoint.Z = -leftPoint.Z;
            Slice reverseSlice;
            for (int i = 0; i < slidingCurve.Slices.Count; i++)
            {
                reverseSlice = slidingCurve.Slices[i];
                helpdouble = reverseSlice.TopLeft.X;
                reverseSlice.TopLeft.X = -reverseSlice.TopRight.X;
                // Both corners on each side take their x from a top corner, so the bottom corners
                // end up with the same x as the top corners on their side.
                reverseSlice.BottomLeft.X = -reverseSlice.TopRight.X;
                reverseSlice.TopRight.X = -helpdouble;
                reverseSlice.BottomRight.X = -helpdouble;

                helpdouble = reverseSlice.BottomLeft.Y;
                reverseSlice.BottomLeft.Y = reverseSlice.BottomRight.Y;
                reverseSlice.BottomRight.Y = helpdouble;

                helpdouble = reverseSlice.TopLeft.Y;
                reverseSlice.TopLeft.Y = reverseSlice.TopRight.Y;
                reverseSlice.TopRight.Y = helpdouble;

                helpdouble = reverseSlice.LeftForceY;
                reverseSlice.LeftForceY = reverseSlice.RightForceY;
                reverseSlice.RightForceY = helpdouble;

                helpdouble = reverseSlice.LeftForce;
                reverseSlice.LeftForce = reverseSlice.RightForce;
                reverseSlice.RightForce = helpdouble;
                reverseSlice.HPoreOnSurface = -reverseSlice.HPoreOnSurface;
                helpdouble = reverseSlice.LeftForceAngle;
                reverseSlice.LeftForceAngle = -reverseSlice.RightForceAngle;
                reverseSlice.RightForceAngle = -helpdouble;
            }

            for (length = slidingCurve.Slices.Count / 2, order1 = 0; order1 < length; order1++)
            {
                order2 = slidingCurve.Slices.Count - 1 - order1;
                SwapSlices(order1, order2, slidingCurve);
            }
        }

        private void DeltaGrens(ref double AMinDelta, ref double AMaxDelta)
        {
            AMinDelta = -(Math.PI / 2);
            AMaxDelta =  (Math.PI / 2);
            for (int i = 0; i < slidingCurve.Slices.Count; i++)
            {
                double helpdouble1;
                double helpdouble2;
                double helpdouble3;
                Slice slice = slidingCurve.Slices[i];
                if (slice.Phi * CDegreeToRad < 1E-012)
                {
                    helpdouble1 = 1E-012;
                }
                else
                {
                    helpdouble1 = (slice.Phi * CDegreeToRad);
                }
                helpdouble2 = -(slidingCurve.Slices[i].BottomAngle + (Math.PI + (Math.Atan(-safety / Math.Tan(helpdouble1)))));
                AMinDelta = Math.Max(helpdouble2, AMinDelta);
                helpdouble3 = helpdouble2 + Math.PI;
                AMaxDelta = Math.Min(helpdouble3, AMaxDelta);
            }
        }

        private void DetermineResultantMoment()
        {
            for (int i = 0; i < slidingCurve.Slices.Count; i++)
            {
                slidingCurve.Slices[i].DetermineResultantMoment();
            }
        }

        /// <summary>
        /// Clamps `delta` between a lower bound, the largest of -π/2 minus each base angle plus
        /// twice the shift, and an upper bound, the smallest of π/2 minus `atan(tan φ · (1/F +
        /// 0.01))` minus each base angle, minus the shift. The lower bound is applied last, so it
        /// wins if the bounds cross. For example, one slice with a flat base, φ=30° and F=1 gives
        /// bounds of about -1.551 and 1.033, so a `delta` of 0 is kept.
        /// </summary>
        private void ForceSolutionWithinRestraints()
        {
            int index;
            double helpdouble1 = ((1 / safety) + CInverseSafetyShift);
            double helpdouble3 = double.MinValue;
            double helpdouble4 = double.MaxValue;
            for (index = 0; index < slidingCurve.Slices.Count; index++)
            {
                helpdouble3 = Math.Max(helpdouble3, -(Math.PI / 2) - slidingCurve.Slices[index].BottomAngle);
                helpdouble4 = Math.Min(helpdouble4, (Math.PI / 2)
                    - Math.Atan(Math.Tan(slidingCurve.Slices[index].Phi * CDegreeToRad) * helpdouble1) - slidingCurve.Slices[index].BottomAngle);
            }

            this.delta = Math.Max(helpdouble3 + (2 * CDeltaShift), Math.Min(this.delta, helpdouble4 - CDeltaShift));
        }

        /// <summary>
        /// Marches forces from left to right at trial values of `safety` and `delta`. The first
        /// slice gets a zero left force at its bottom-left height, and each slice's right force
        /// becomes the next slice's left force. The last slice's own interslice step is not run;
        /// its right force is set to zero, so any remaining imbalance shows in the imbalance
        /// functions.
        /// </summary>
        private void DetermineInterSliceForces()

        {
            Slice slice = slidingCurve.Slices[0];



            slice.LeftForce = 0;
            slice.LeftForceY = slice.BottomLeft.Y;
            slice.LeftForceAngle = this.delta;
            for (int index = 0; index < slidingCurve.Slices.Count; index++)
            {
                slice = slidingCurve.Slices[index];
                slice.TmpSafety = this.safety;
                slice.ResultantAngle = this.delta;
                slice.DetermineResultantNorm();
                slice.DetermineResultantForce();
            }
            for (int index = 0; index < slidingCurve.Slices.Count - 1; index++)
            {
                slice = slidingCurve.Slices[index];
                slice.DetermineInterSliceForces();
                slidingCurve.Slices[index + 1].LeftForce = slice.RightForce;
                slidingCurve.Slices[index + 1].LeftForceY = slice.RightForceY;
                slidingCurve.Slices[index + 1].LeftForceAngle = slice.RightForceAngle;
            }
            slice = slidingCurve.Slices[slidingCurve.Slices.Count - 1];
            slice.RightForce = 0;
            slice.RightForceY = slice.BottomRight.Y;
            slice.RightForceAngle = this.delta;
        }

        /// <summary>
        /// Projects the last slice's left force and resultant onto the direction of its right
        /// force, which is `delta`. The result is zero when the force chain closes.
        /// </summary>
        private double DetermineForceImbalance()
        {
            Slice lastSlice = slidingCurve.Slices[slidingCurve.Slices.Count - 1];

            return (lastSlice.LeftForce * Math.Cos(lastSlice.LeftForceAngle - lastSlice.RightForceAngle)) + (lastSlice.ResultantForce * Math.Cos(lastSlice.ResultantAngle - lastSlice.RightForceAngle));
        }

        /// <summary>
        /// Adds the moment of the left force's horizontal component to the slice's resultant
        /// moment. The lever arm is the force height above the base centre, corrected by
        /// `tan(angle)·Width/2`.
        /// </summary>
        private double DetermineMomentImbalance()
        {
            Slice lastSlice = slidingCurve.Slices[slidingCurve.Slices.Count - 1];

            return lastSlice.ResultantMoment + ((lastSlice.LeftForce * Math.Cos(lastSlice.LeftForceAngle)) * (lastSlice.LeftForceY - lastSlice.ZCenterBottom - (Math.Tan(lastSlice.LeftForceAngle) * (lastSlice.Width) / 2)));
        }

        /// <summary>
        /// Performs one Newton step in the variables `delta` and `1/F`. The Jacobian comes from
        /// forward differences with step 0.01, and the 2×2 system is solved by Cramer's rule.
        /// Convergence is judged on the step sizes (both below 1e-4) before the step is applied.
        /// </summary>
        private bool IterateConstantResultantSlopes()
        {
            bool Result;
            double helpdouble9;
            double diffm, diffn, helpdouble7, helpdouble6,
            helpdouble5;

            double AMom1, AForce1;
            DetermineInterSliceForces();
            AMom1 = DetermineMomentImbalance();
            AForce1 = DetermineForceImbalance();
            delta = delta - CDeltaShift;
            DetermineInterSliceForces();
            diffm =
            (AMom1 - DetermineMomentImbalance()) / CDeltaShift;
            diffn =
            (AForce1 - DetermineForceImbalance()) / CDeltaShift;
            delta = delta + CDeltaShift;
            // Dividing by `1 + F·h` raises 1/F by exactly h, and the division by `1 - F·h` further
            // down undoes it.
            safety = safety / (1 + (safety * CDeltaShift));
            DetermineInterSliceForces();
            helpdouble7 =
            (DetermineMomentImbalance() - AMom1) / CDeltaShift;
            helpdouble6 =
            (DetermineForceImbalance() - AForce1) / CDeltaShift;
            safety = safety / (1 - (safety * CDeltaShift));
            helpdouble9 = (helpdouble6 * diffm) - (diffn * helpdouble7);
            helpdouble5 = ((diffm * AForce1) - (diffn * AMom1)) / helpdouble9;
            helpdouble9 = ((helpdouble6 * AMom1) - (helpdouble7 * AForce1)) / helpdouble9;
            Result = (Math.Abs(helpdouble5) < 0.0001) && (Math.Abs(helpdouble9) < 0.0001);
            // This lowers 1/F by the computed step. For example, F=1.0 with a step of 0.05 gives
            // 1/F = 0.95, so F = 1.0526.
            safety = safety / (1 - (safety * helpdouble5));
            delta = delta - helpdouble9;
            return Result;
        }

        private bool IsInterSliceForceOutsideSlice()
        {
            for (int i = 0; i < slidingCurve.Slices.Count - 1; i++)
            {
                if (slidingCurve.Slices[i].RightForceY < slidingCurve.Slices[i].BottomRight.Y ||
                    slidingCurve.Slices[i].RightForceY > slidingCurve.Slices[i].TopRight.Y)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each slice with length, the normal stress on the base comes from equilibrium
        /// perpendicular to the base. It combines the surface pore pressure resultant, base pore
        /// pressure times length, vertical weight plus external load plus quake stress times width,
        /// and the two side forces. Shear stress is then the Mohr-Coulomb strength divided by F,
        /// with φ in degrees.
        /// </summary>
        private void GetShearForces()
        {
            for (int index = 0; index < slidingCurve.Slices.Count; index++)
            {
                Slice currentSlice = slidingCurve.Slices[index];
                if (currentSlice.ArcLength > 0)    //Vervallen van die slice zonder lengte
                {
                    double HElement;
                    double helpDouble2;
                    double helpDouble4;
                    double helpDouble5;
                    double helpdouble;
                    double helpDouble6;
                    double helpDouble7;
                    HElement = currentSlice.LeftForce * Math.Sin(-currentSlice.BottomAngle - currentSlice.LeftForceAngle);
                    helpDouble2 = currentSlice.RightForce * Math.Sin(-currentSlice.BottomAngle - currentSlice.RightForceAngle);
                    helpDouble4 = Math.Sqrt(((currentSlice.VPoreOnSurface * currentSlice.VPoreOnSurface) + (currentSlice.HPoreOnSurface * currentSlice.HPoreOnSurface)));
                    helpDouble5 = currentSlice.TotalPorePressure;
                    helpdouble = Math.Cos(currentSlice.TopAngle - currentSlice.BottomAngle);
                    helpDouble6 = Math.Cos(-currentSlice.BottomAngle);
                    helpDouble7 = currentSlice.Weight + currentSlice.ExternalLoad + (currentSlice.SigmaSoilQuake * currentSlice.Width);
                    currentSlice.NormalStress = ((((((helpDouble4 * helpdouble)
                    - (helpDouble5 * currentSlice.ArcLength)) + (helpDouble7 * helpDouble6)) - HElement) + helpDouble2) / currentSlice.ArcLength);

                    {
                        double helpDouble3 = currentSlice.NormalStress;
                        helpdouble = Math.Tan(currentSlice.Phi * CDegreeToRad);
                        helpDouble4 = currentSlice.Cohesion;
                        currentSlice.ShearStress = (((helpDouble3 * helpdouble) + helpDouble4) / safety);
                    }
                }
            }

        }

        private double CalculateStabilityFactor(SlidingPlane spencerPlane)
        {
            int iteration;
            bool converged;
            //NOTES: Ordering of the points concerning the orientation.
            bool reverseOrientation = (slidingCurve.Slices[0].ZCenterTop < slidingCurve.Slices[slidingCurve.Slices.Count - 1].ZCenterTop);

            iteration = 0;
            converged = false;
            if (reverseOrientation)
            {
                ReverseData();
            }
            safety = Constants.CFMinStart;

            delta = 0;
            // Resultant moments are computed once here and stay fixed during the iteration.
            DetermineResultantMoment();
            ForceSolutionWithinRestraints();
            while (!converged && iteration <= CMaxIterations)
            {
                converged = IterateConstantResultantSlopes();
                ForceSolutionWithinRestraints();
                iteration++;
                // At most ten steps are taken. An unconverged tenth step or a negative safety
                // factor ends the loop, and the result is reported as `double.MaxValue`.
                if ((!converged && iteration == CMaxIterations) || (safety < 0))
                {
                    safety = double.MaxValue;
                    break;
                }
            }

            // The last step changed `safety` and `delta` after the convergence test, so the forces
            // are recomputed at the final values before the stresses are derived.
            if (converged)
                DetermineInterSliceForces();

            IsInterSliceForceOutsideSlice();

            if (converged)
            {
                GetShearForces();
            }
            // Reversing a second time restores the caller's orientation and slice order.
            if (reverseOrientation)
            {
                ReverseData();
            }

            spencerPlane.SafetyFactor = safety;
            return (safety);

        }

        /// <summary>
        /// Copies the Spencer slip plane into a new point string, with each point's Y stored as Z.
        /// </summary>
        private GeometryPointString fillPlane(SlidingPlane slidingPlane)
        {

            GeometryPointString slipPlane = new GeometryPointString();
            for (int i = 0; i < slidingPlane.SpencerSlipPlane.Count; i++)
            {
                GeometryPoint point = new GeometryPoint();
                point.X = slidingPlane.SpencerSlipPlane[i].X;
                point.Z = slidingPlane.SpencerSlipPlane[i].Y;
                slipPlane.Points.Add(point);
            }
            return slipPlane;
        }
    }
}
