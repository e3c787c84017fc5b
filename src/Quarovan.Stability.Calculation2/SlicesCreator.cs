/*
 * Cuts a slip surface into vertical slices for stability calculations, for a polyline plane
 * (Spencer), a single circle (Bishop) or two circles joined by a horizontal tangent line (Uplift
 * Van). The setters store the soil profile, waternet, surface line, changing points, strive width
 * and plane in fields, and a Create method needs the ones it reads to be set first. Each Create
 * method fixes the curve's left and right end points, then collects slice borders from end points,
 * centres, changing points and crossings with layer outlines and water lines, always through
 * NextSlice. NextSlice drops out-of-range and duplicate x values and fills in each slice's top and
 * bottom. The slices are then sorted, wide gaps are split by the strive width, right edges are
 * copied from each neighbour, and the last slice is removed.
 */
using System;
using System.Collections.Generic;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Geotechnics;
using Quarovan.Mathematics;
using Quarovan.Standard.Extensions;

namespace Quarovan.Stability.Calculation2
{
    public class SlicesCreator
    {
        /// <summary>
        /// Candidate slice borders; a Create method uses only those strictly between the curve's
        /// end points and on or inside the slip surface.
        /// </summary>
        private List<GeometryPoint> changingPoints;
        private SoilProfile2D profile2D;
        /// <summary>
        /// Plane slip surface for the Spencer method: its first and last points become the curve's
        /// end points, and DetermineSpencerBottomPoint reads slice bottoms from its segments,
        /// searching them in list order for an x range that holds the slice x.
        /// </summary>
        private GeometryPointString spencerplane;

        /// <summary>
        /// Slice will be generated using this strive width
        /// </summary>
        private double striveWidth;

        /// <summary>
        /// Every slice top takes its z from this point string, and the Bishop and Uplift Van end
        /// points come from its crossings with the circles.
        /// </summary>
        private GeometryPointString surfaceLine;
        /// <summary>
        /// Its phreatic line and waternet lines add slice borders where they cross the slip
        /// surface; WaternetLineList is read without a null check in every Create method.
        /// </summary>
        private Waternet waternet;

        public GeometryPointString Spencerplane
        {
            set
            {
                spencerplane = value;
            }
            get
            {
                return spencerplane;
            }
        }

        /// <summary>
        /// A gap between two neighbouring slices that is wider than this value gets extra slices;
        /// NaN or a magnitude of 0.010 or less switches the splitting off.
        /// </summary>
        public double StriveWidth
        {
            set
            {
                striveWidth = value;
            }
            get
            {
                return striveWidth;
            }
        }

        /// <summary>
        /// Are points in z direction from slip plane 
        /// </summary>
        public List<GeometryPoint> ChangingPoints
        {
            set
            {
                changingPoints = value;
            }
            get
            {
                return changingPoints;
            }
        }

        public void SetSoilProfile2D(SoilProfile2D profile)
        {
            profile2D = profile;
        }

        public void SetWaternet(Waternet waternetExt)
        {
            waternet = waternetExt;
        }

        /// <summary>
        /// Only the line's Geometry is kept, and it is the point string that every slice top is
        /// read from.
        /// </summary>
        public void SetSurfaceLine(SurfaceLine2 line)
        {
            surfaceLine = line.Geometry;
        }

        /// <summary>
        /// Plain Euclidean distance in the x-z plane; circle callers pass a centre's Y as its z.
        /// Example: (0, 0) to (3, 4) gives 5.
        /// </summary>
        public static double Distance(double x1, double z1, double x2, double z2)
        {
            return Math.Sqrt((x1 - x2) * (x1 - x2) + (z1 - z2) * (z1 - z2));
        }

        /// <summary>
        /// Makes bottom of slice 
        /// </summary>
        /// <param name="AXCoor">Slice</param>
        public double DetermineSpencerBottomPoint(double AXCoor)
        {
            // Scans the plane's segments in order and takes the first whose x range holds AXCoor,
            // ends included. Example: plane x values 0, 10, 20 and AXCoor 15: segment 0..10 fails
            // at i = 1, segment 10..20 matches at i = 2. At a shared vertex such as x = 10 the
            // left segment wins because it is tested first.
            double Result;
            bool found;
            int i = 0;
            // Returned unchanged when no segment holds AXCoor, for instance an x left of the first
            // point or right of the last one.
            Result = -999.99;
            do
            {
                i++;
                found = AXCoor >= spencerplane.Points[i - 1].X && AXCoor <= spencerplane.Points[i].X;
                if (found)
                {
                    Result = MStabDatafunctions.LinInpolY(spencerplane.Points[i - 1].X, spencerplane.Points[i - 1].Z,
                                                          spencerplane.Points[i].X, spencerplane.Points[i].Z, AXCoor);
                }
            } while (!found && i != spencerplane.Points.Count - 1);

            return Result;
        }

        /// <summary>
        /// Check is point is above or below line
        /// Result = result
        /// APlane =  Plane
        /// APoint = Point
        /// </summary>
        public static bool aboveLine(GeometryPointString APlane, GeometryPoint APoint)
        {
            bool Result = false;
            // The plane can give more than one z at this x, and the point counts as above when any
            // of them lies at or below its z; an empty list gives false.
            List<double> Zvals = APlane.GetAllZatXForSurface(APoint.X);
            if (Zvals.Count > 0)
            {
                for (int i = 0; i < Zvals.Count; i++)
                {
                    if (Zvals[i] <= APoint.Z)
                    {
                        Result = true;
                        return Result;
                    }
                }
            }
            return Result;
        }

        public void AddPlaneIntersectionPointsWithLayer(SlidingCurve slidingCurve)
        {
            // Each layer outline is intersected with the plane; NextSlice itself discards
            // crossings outside the curve's end points, so no x filter is needed here.
            for (int i = 0; i < profile2D.Surfaces.Count; i++)
            {
                List<GeometryPoint> intersection = spencerplane.IntersectionXzPointsWithGeometryString(
                    profile2D.Surfaces[i].GeometrySurface.OuterLoop);
                for (int j = 0; j < intersection.Count; j++)
                {
                    NextSlice(slidingCurve, intersection[j].X);
                }
            }
        }

        public void AddPlaneIntersectionPointsWithFreaticLine(SlidingCurve slidingCurve)
        {
            // This null check repeats the caller's check, so the method can also be called on its
            // own.
            if (waternet.PhreaticLine != null)
            {
                List<GeometryPoint> intersection = spencerplane.IntersectionXzPointsWithGeometryString(waternet.PhreaticLine);
                for (int j = 0; j < intersection.Count; j++)
                {
                    NextSlice(slidingCurve, intersection[j].X);
                }
            }
        }

        public void AddPlaneIntersectionPointsWithWaternetLinesFreaticLine(SlidingCurve slidingCurve)
        {
            // Every waternet line is intersected with the plane and each crossing x is offered as
            // a slice border.
            foreach (WaternetLine cl in waternet.WaternetLineList)
            {
                List<GeometryPoint> intersection = spencerplane.IntersectionXzPointsWithGeometryString(cl);

                for (int j = 0; j < intersection.Count; j++)
                {
                    NextSlice(slidingCurve, intersection[j].X);
                }
            }
        }

        /// <summary>
        /// Creates the slices for the Spencer method
        /// </summary>
        /// <param name="slidingCurve"></param>
        public void CreateSpencerSlices(SlidingCurve slidingCurve)
        {
            // The end points must be set before any NextSlice call, because NextSlice accepts only
            // x values between them.
            slidingCurve.LeftPoint = spencerplane.Points[0];
            slidingCurve.RightPoint = spencerplane.Points[spencerplane.Points.Count - 1];

            // Every plane vertex becomes a slice border, so each slice bottom lies on a single
            // plane segment.
            for (int i = 0; i < spencerplane.Points.Count; i++)
            {
                NextSlice(slidingCurve, spencerplane.Points[i].X);
            }

            // A changing point counts only when it lies strictly between the end points and on or
            // above the plane.
            for (int i = 0; i < changingPoints.Count; i++)
            {
                if (changingPoints[i].X > slidingCurve.LeftPoint.X && changingPoints[i].X < slidingCurve.RightPoint.X)
                {
                    if (aboveLine(spencerplane, changingPoints[i]))
                    {
                        NextSlice(slidingCurve, changingPoints[i].X);
                    }
                }
            }

            // Layer crossings are added unconditionally, while the two water line steps below are
            // skipped when there is nothing to intersect.
            AddPlaneIntersectionPointsWithLayer(slidingCurve);

            if (waternet.PhreaticLine != null)
            {
                AddPlaneIntersectionPointsWithFreaticLine(slidingCurve);
            }

            if (waternet.WaternetLineList.Count > 0)
            {
                AddPlaneIntersectionPointsWithWaternetLinesFreaticLine(slidingCurve);
            }
            // DivideLargeSlicesInSmaller and FillRightSide both work on neighbouring list entries,
            // so both rely on this sort leaving the slices in x order; the second sort brings the
            // newly added slices into place.
            slidingCurve.Slices.Sort();
            DivideLargeSlicesInSmaller(slidingCurve);

            slidingCurve.Slices.Sort();

            // After right edges are copied from the next slice, the last entry, which sits at the
            // curve's right end point, has served only as the right edge of its predecessor and is
            // removed.
            FillRightSide(slidingCurve);

            // Remove last slice
            slidingCurve.Slices.RemoveAt(slidingCurve.Slices.Count - 1);
        }

        /// <summary>
        /// Create the slices for Bishop simple
        /// </summary>
        /// <param name="slidingCircle">SlidingCurve</param>
        public void CreateBishopSlices(SlidingCircle slidingCircle)
        {
            // Nothing is created when the circle does not give a usable pair of surface crossings;
            // the Slices list is then left as it was.
            if (DetermineSurfacePoints(slidingCircle))
            {
                NextSlice(slidingCircle, slidingCircle.LeftPoint.X);
                NextSlice(slidingCircle, slidingCircle.RightPoint.X);
                // The centre x is offered as a border as well; NextSlice ignores it when it lies
                // outside the end points.
                NextSlice(slidingCircle, slidingCircle.CircleCenterX);

                bool isOutSurfaceGeometry = false;
                // The circle counts as leaving the surface geometry when an end point lies left of
                // the first or right of the last surface point; with fewer than two surface points
                // the flag stays false.
                if (surfaceLine.Points.Count > 1)
                {
                    isOutSurfaceGeometry = slidingCircle.LeftPoint.X < surfaceLine.Points[0].X ||
                                           slidingCircle.RightPoint.X >
                                           surfaceLine.Points[surfaceLine.Points.Count - 1].X;
                }

                double radius = slidingCircle.Radius;
                for (int i = 0; i < changingPoints.Count; i++)
                {
                    if (changingPoints[i].X > slidingCircle.LeftPoint.X &&
                        changingPoints[i].X < slidingCircle.RightPoint.X)
                    {
                        // A changing point is used when it lies inside or on the circle, with
                        // 0.001 of tolerance on the radius. Example: radius 10 and a point 10.0005
                        // from the centre is still used.
                        if (Distance(changingPoints[i].X, changingPoints[i].Z, slidingCircle.Center.X,
                                     slidingCircle.Center.Y) <= radius + 0.001)
                        {
                            NextSlice(slidingCircle, changingPoints[i].X);
                        }
                    }
                }

                // Layer crossings are always added; phreatic and waternet crossings only when
                // those lines exist.
                DetermineCircleIntersectionPointsWithLayers(slidingCircle);

                if (waternet.PhreaticLine != null)
                {
                    DetermineCircleIntersectionPointsWithFreaticLine(slidingCircle);
                }

                if (waternet.WaternetLineList.Count > 0)
                {
                    DetermineCircleIntersectionPointsWithWaternetLines(slidingCircle);
                }

                if (isOutSurfaceGeometry)
                {
                    DetermineCircleIntersectionPointOutOfGeometry(slidingCircle);
                }

                // Both sorts are needed: splitting reads neighbour pairs and appends new slices at
                // the end of the list, which the second sort puts back in x order.
                slidingCircle.Slices.Sort();
                DivideLargeSlicesInSmaller(slidingCircle);
                slidingCircle.Slices.Sort();

                FillRightSide(slidingCircle);

                // Remove last slice
                if (slidingCircle.Slices.Count > 0)
                {
                    // The last slice only supplied its left edge as the right edge of the one
                    // before it; the count check lets an empty list pass without an exception.
                    slidingCircle.Slices.RemoveAt(slidingCircle.Slices.Count - 1);
                }
            }
        }

        /// <summary>
        /// Ceate the slices for Uplift Van simple
        /// </summary>
        /// <param name="slidingCircle">SlidingDualCircle</param>
        public void CreateUpliftVanSlices(SlidingDualCircle slidingCircle)
        {
            // DetermineSurfacePoints sets LeftPoint and RightPoint, and the later steps depend on
            // them, since NextSlice rejects x values outside those points.
            if (DetermineSurfacePoints(slidingCircle))
            {
                // The end points become the first and last slice borders, and the two centres mark
                // where the arcs meet the straight tangent part.
                addSurfacePoints(slidingCircle);

                addCentrePoints(slidingCircle);

                // Adds changing points inside either circle or above the tangent line between the
                // centres.
                addPointsAboveVanSlipPlane(slidingCircle);

                DetermineUpliftIntersectionPointsWithLayers(slidingCircle);

                // Covers both the waternet lines and the phreatic line, so no separate phreatic
                // step is needed here.
                DetermineUpliftIntersectionPointsWithWaternetlines(slidingCircle);

                // Sorted before and after splitting because splitting reads neighbour pairs and
                // appends new slices at the end of the list.
                slidingCircle.Slices.Sort();
                DivideLargeSlicesInSmaller(slidingCircle);
                slidingCircle.Slices.Sort();

                FillRightSide(slidingCircle);

                // Remove last slice
                if (slidingCircle.Slices.Count > 0)
                {
                    slidingCircle.Slices.RemoveAt(slidingCircle.Slices.Count - 1);
                }
            }
        }

        /// <summary>
        /// Makes the bottom of a slice
        /// </summary>
        private double DetermineUpliftBottompoint(SlidingDualCircle slidingCurve, double x)
        {
            // The centre with the smaller x is treated as the left one; on a tie the active circle
            // becomes the left centre and the passive one the right centre.
            Point2D pointLeft = (slidingCurve.ActiveCircle.X > slidingCurve.PassiveCircle.X)
                                    ? slidingCurve.PassiveCircle
                                    : slidingCurve.ActiveCircle;
            Point2D pointRight = (slidingCurve.ActiveCircle.X > slidingCurve.PassiveCircle.X)
                                     ? slidingCurve.ActiveCircle
                                     : slidingCurve.PassiveCircle;

            // Without HasWig the bottom follows the left circle left of its centre, the right
            // circle right of its centre, and the tangent level in between. Each radius is the
            // centre's z minus TangentLine, so both circles touch the tangent line. Example:
            // centre z 10 and tangent -5 gives radius 15.
            if (!slidingCurve.HasWig)
            {
                if (x < pointLeft.X)
                {
                    return MStabDatafunctions.ZAtXOnCircle(x, pointLeft.X, pointLeft.Y,
                                                           pointLeft.Y - slidingCurve.TangentLine);
                }
                if (x > pointRight.X)
                {
                    return MStabDatafunctions.ZAtXOnCircle(x, pointRight.X, pointRight.Y,
                                                           pointRight.Y - slidingCurve.TangentLine);
                }
                return slidingCurve.TangentLine;
            }
            // With HasWig the active side keeps its arc, while the passive side becomes a straight
            // line from the surface level at the curve's end point down to the tangent level at
            // that circle's centre x.
            if (x < pointLeft.X)
            {
                if (pointLeft == slidingCurve.ActiveCircle)
                {
                    return MStabDatafunctions.ZAtXOnCircle(x, pointLeft.X, pointLeft.Y,
                                                           pointLeft.Y - slidingCurve.TangentLine);
                }
                // The left circle is passive here, so the bottom is interpolated between the
                // surface z at LeftPoint.X and the tangent level at the left centre.
                double leftCrest = MStabDatafunctions.GetZTopOrBottomAtSurface(
                    slidingCurve.LeftPoint.X, surfaceLine, true);
                return MStabDatafunctions.LinInpolY(slidingCurve.LeftPoint.X,
                                                    leftCrest,
                                                    pointLeft.X, slidingCurve.TangentLine, x);
            }
            if (x > pointRight.X)
            {
                // Right of the right centre, a left active circle means the right circle is
                // passive, so the bottom runs straight from the surface at RightPoint.X to the
                // tangent level.
                if (pointLeft == slidingCurve.ActiveCircle)
                {
                    double rightCrest = MStabDatafunctions.GetZTopOrBottomAtSurface(
                        slidingCurve.RightPoint.X, surfaceLine, true);
                    return MStabDatafunctions.LinInpolY(slidingCurve.RightPoint.X, rightCrest,
                                                        pointRight.X, slidingCurve.TangentLine, x);
                }
                return MStabDatafunctions.ZAtXOnCircle(x, pointRight.X, pointRight.Y,
                                                       pointRight.Y - slidingCurve.TangentLine);
            }

            return slidingCurve.TangentLine;
        }

        private double DetermineZBottom(SlidingCurve slidingCurve, double x)
        {
            // The type tests run in this order, so a curve matching more than one type takes the
            // first matching branch.
            if (slidingCurve is SlidingCircle)
            {
                var slidingCircle = (SlidingCircle) slidingCurve;
                return MStabDatafunctions.ZAtXOnCircle(x, slidingCircle.Center.X, slidingCircle.Center.Y,
                                                       slidingCircle.Radius);
            }
            if (slidingCurve is SlidingDualCircle)
            {
                var slidingDualCircle = (SlidingDualCircle) slidingCurve;
                return DetermineUpliftBottompoint(slidingDualCircle, x);
            }
            if (slidingCurve is SlidingPlane)
            {
                // The plane bottom comes from the spencerplane field, not from the curve, so
                // Spencerplane must describe the same plane as the curve being sliced.
                return DetermineSpencerBottomPoint(x);
            }
            // Any other SlidingCurve type stops slicing with NotImplementedException.
            throw new NotImplementedException("DetermineZBottom for " + slidingCurve.GetType());
        }

        /// <summary>
        /// Defines the bottom point of each slice
        /// </summary>
        private void FillRightSide(SlidingCurve slidingCurve)
        {
            // Right corners are copied as values from the next slice's left corners, so
            // neighbouring slices share their border coordinates; the last slice keeps its right
            // corners unset.
            for (int i = 0; i < slidingCurve.Slices.Count - 1; i++)
            {
                slidingCurve.Slices[i].TopRight.X = slidingCurve.Slices[i + 1].TopLeft.X;
                slidingCurve.Slices[i].TopRight.Y = slidingCurve.Slices[i + 1].TopLeft.Y;
                slidingCurve.Slices[i].BottomRight.X = slidingCurve.Slices[i + 1].BottomLeft.X;
                slidingCurve.Slices[i].BottomRight.Y = slidingCurve.Slices[i + 1].BottomLeft.Y;
            }
        }

        /// <summary>
        /// Makes a new slice (top left)
        /// </summary>
        /// <param name="slidingCurve">SlidingCurve</param>
        /// <param name="x">Current x position</param>
        private void NextSlice(SlidingCurve slidingCurve, double x)
        {
            // Only x values within 0.001 of the end points or between them become slices, so
            // callers may pass any candidate without checking the range first.
            if (x > slidingCurve.LeftPoint.X - 0.001 && x < slidingCurve.RightPoint.X + 0.001)
            {
                bool found = false;


                // An x closer than 0.001 to an existing slice's left edge is treated as a
                // duplicate. Example: with a slice at 10.0000, the value 10.0005 is skipped but
                // 10.002 is added.
                foreach (var testSlice in slidingCurve.Slices)
                {
                    if (Math.Abs(x - testSlice.TopLeft.X) < 0.001)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    // The top is read from the surface line and the bottom from the slip surface
                    // at the same x; the right corners are filled later by FillRightSide.
                    var slice = new Slice
                        {
                            TopLeft =
                                    {
                                        X = x,
                                        Y = surfaceLine.GetZAtX(x)
                                    }
                        };

                    slice.BottomLeft.X = x;
                    slice.BottomLeft.Y = DetermineZBottom(slidingCurve, x);
                    // Slices are appended in call order, so the list is unsorted until a Create
                    // method sorts it.
                    slidingCurve.Slices.Add(slice);
                }
            }
        }

        /// <summary>
        /// Defines the circles cuts with semi-WIGs due to the wave action
        /// </summary>
        public bool HandleIntersectionsMoreThanTwo(SlidingCircle slidingCircle,
                                                   IList<GeometryPoint> intersectionPoints)
        {
            // Picks, among neighbouring crossings at or below the centre, the widest pair whose
            // surface midpoint lies strictly inside the circle, and makes that pair the curve's
            // end points. It relies on the crossings being sorted by x.
            double maxDeltaX = 0.0;
            bool isTriggered = false;

            // Crossings above the centre's z are dropped first, so pairs are formed only from
            // lower crossings.
            var onlyBelowCenter = new List<GeometryPoint>();
            for (int i = 0; i < intersectionPoints.Count; i++)
            {
                if (intersectionPoints[i].Z <= slidingCircle.Center.Y)
                {
                    onlyBelowCenter.Add(intersectionPoints[i]);
                }
            }

            // Example: lower crossings at x 2, 5 and 12 whose surface midpoints both lie inside
            // the circle give widths 3 and 7, so 5 and 12 become the end points.
            for (int i = 1; i < onlyBelowCenter.Count; i++)
            {
                double xmid = (0.5 * (onlyBelowCenter[i].X + onlyBelowCenter[i - 1].X));
                double zmid = surfaceLine.GetZAtX(xmid);
                if (Distance(xmid, zmid, slidingCircle.Center.X, slidingCircle.Center.Y) <
                    slidingCircle.Radius)
                {
                    // Only a strictly wider pair replaces the current choice, so on equal widths
                    // the leftmost pair is kept.
                    if (Math.Abs(onlyBelowCenter[i].X - onlyBelowCenter[i - 1].X) > maxDeltaX)
                    {
                        slidingCircle.LeftPoint = new GeometryPoint(onlyBelowCenter[i - 1].X, 0,
                                                                    onlyBelowCenter[i - 1].Z);
                        slidingCircle.RightPoint = new GeometryPoint(onlyBelowCenter[i].X, 0,
                                                                     onlyBelowCenter[i].Z);
                        maxDeltaX = Math.Abs(onlyBelowCenter[i].X - onlyBelowCenter[i - 1].X);
                        isTriggered = true;
                    }
                }
            }
            // False means no pair qualified, and LeftPoint and RightPoint are then left as they
            // were.
            return isTriggered;
        }

        /// <summary>
        /// Calculates some circle outside the geometry (letuse not used)
        /// </summary>
        private void DetermineCircleIntersectionPointOutOfGeometry(SlidingCircle slidingCircle)
        {
            bool isLeftExtra = slidingCircle.LeftPoint.X < surfaceLine.Points[0].X;

            if (isLeftExtra)
            {
                double xleft = surfaceLine.Points[0].X;
                SoilProfile1D pLeftProfile = profile2D.GetSoilProfile1D(xleft);
                for (int j = 0; j < pLeftProfile.Layers.Count; j++)
                {
                }
            }
            else // is right
            {
                double xright = surfaceLine.Points[surfaceLine.Points.Count - 1].X;
                SoilProfile1D pRightProfile = profile2D.GetSoilProfile1D(xright);
                for (int j = 0; j < pRightProfile.Layers.Count; j++)
                {
                }
            }
        }

        /// <summary>
        /// Calculates the intersection points with each layer
        /// </summary>
        /// <param name="slidingCircle"></param>
        private void DetermineCircleIntersectionPointsWithLayers(SlidingCircle slidingCircle)
        {
            // Layers wholly left of the left end point, wholly right of the right end point, or
            // with a top below the circle's lowest point cannot cross the slip arc and are skipped
            // before the intersection work.
            foreach (SoilLayer2D soilLayer2D in profile2D.Surfaces)
            {
                bool isOutsideBoundingBox =
                    soilLayer2D.GeometrySurface.OuterLoop.GetMaxX() <
                    slidingCircle.LeftPoint.X ||
                    soilLayer2D.GeometrySurface.OuterLoop.GetMinX() >
                    slidingCircle.RightPoint.X ||
                    soilLayer2D.GeometrySurface.OuterLoop.GetMaxZ() < slidingCircle.Center.Y -
                    slidingCircle.Radius;
                if (!isOutsideBoundingBox)
                {
                    IList<GeometryPoint> intersectionPoints =
                        LineHelper.IntersectionPointsWithCircle(
                            slidingCircle.Center.X, slidingCircle.Center.Y, slidingCircle.Radius,
                            soilLayer2D.GeometrySurface.OuterLoop.Points);


                    for (int j = 0; j < intersectionPoints.Count; j++)
                    {
                        // A crossing counts only strictly between the end points and above the
                        // circle's lowest z, which keeps crossings on the part of the circle
                        // between the two surface points.
                        if (intersectionPoints[j].X > slidingCircle.LeftPoint.X &&
                            intersectionPoints[j].X < slidingCircle.RightPoint.X &&
                            intersectionPoints[j].Z > slidingCircle.Center.Y - slidingCircle.Radius)
                        {
                            NextSlice(slidingCircle, intersectionPoints[j].X);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Determines the intersection point with the freatic line
        /// </summary>
        private void DetermineCircleIntersectionPointsWithFreaticLine(SlidingCircle slidingCircle)
        {
            if (waternet.PhreaticLine != null)
            {
                IList<GeometryPoint> intersectionPoints =
                    LineHelper.IntersectionPointsWithCircle(
                        slidingCircle.Center.X, slidingCircle.Center.Y, slidingCircle.Radius,
                        waternet.PhreaticLine.Points);
                // Phreatic crossings strictly between the end points become slice borders;
                // crossings beyond them are dropped here.
                for (int i = 0; i < intersectionPoints.Count; i++)
                {
                    if (intersectionPoints[i].X > slidingCircle.LeftPoint.X &&
                        intersectionPoints[i].X < slidingCircle.RightPoint.X)
                    {
                        NextSlice(slidingCircle, intersectionPoints[i].X);
                    }
                }
            }
        }

        /// <summary>
        /// Determines the intersection points with the water lines
        /// </summary>
        private void DetermineCircleIntersectionPointsWithWaternetLines(SlidingCircle slidingCircle)
        {
            foreach (WaternetLine waternetLine in waternet.WaternetLineList)
            {
                IList<GeometryPoint> intersectionPoints =
                    LineHelper.IntersectionPointsWithCircle(
                        slidingCircle.Center.X, slidingCircle.Center.Y, slidingCircle.Radius,
                        waternetLine.Points);

                // Each waternet line is handled the same way as the phreatic line, with the same
                // strict end-point filter.
                for (int i = 0; i < intersectionPoints.Count; i++)
                {
                    if (intersectionPoints[i].X > slidingCircle.LeftPoint.X &&
                        intersectionPoints[i].X < slidingCircle.RightPoint.X)
                    {
                        NextSlice(slidingCircle, intersectionPoints[i].X);
                    }
                }
            }
        }

        /// <summary>
        /// Determines the surface points
        /// 
        /// In case of uplif van also two extreme slices are added, if not present 
        /// </summary>
        private bool DetermineSurfacePoints(SlidingDualCircle upliftVanSlidingCurve)
        {
            bool Result;
            // Each circle's radius is its centre z minus TangentLine, so both circles touch the
            // tangent level, and each circle is intersected with the surface line on its own.
            List<GeometryPoint> intersectionPointsActive =
                LineHelper.ExtendedSurfaceIntersectionPointsWithCircle(
                    upliftVanSlidingCurve.ActiveCircle.X, upliftVanSlidingCurve.ActiveCircle.Y,
                    upliftVanSlidingCurve.ActiveCircle.Y - upliftVanSlidingCurve.TangentLine,
                    surfaceLine.Points);
            List<GeometryPoint> intersectionPointsPassive =
                LineHelper.ExtendedSurfaceIntersectionPointsWithCircle(
                    upliftVanSlidingCurve.PassiveCircle.X, upliftVanSlidingCurve.PassiveCircle.Y,
                    upliftVanSlidingCurve.PassiveCircle.Y - upliftVanSlidingCurve.TangentLine,
                    surfaceLine.Points);

            // The horizontal tangent line between the two centres is intersected with the surface;
            // only the count of these crossings is used, and any crossing stops RightPoint from
            // being set and gives false.
            Line tangentLine = new Line();
            tangentLine.BeginPoint = new GeometryPoint(upliftVanSlidingCurve.ActiveCircleCenterX, 0,
                                                          upliftVanSlidingCurve.TangentLine);
            tangentLine.EndPoint = new GeometryPoint(upliftVanSlidingCurve.PassiveCircleCenterX, 0,
                                                         upliftVanSlidingCurve.TangentLine);
            IList<GeometryPoint> intersectionPointsAllPoints =
                surfaceLine.IntersectionPointsXzWithLineXzWithAllPoints(tangentLine);
            intersectionPointsAllPoints.Sort();
            // When either circle misses the surface, no end points can be chosen and the method
            // returns false without changing the curve.
            if (intersectionPointsActive.Count == 0 || intersectionPointsPassive.Count == 0)
            {
                Result = false;
                return Result;
            }
            else
            {
                Result = false;
                var minimumDistance = double.MaxValue;
                GeometryPoint intersectionActive = new GeometryPoint();
                GeometryPoint intersectionPassive = new GeometryPoint();

                // The active circle is treated as the left one when its centre x is not more than
                // 0.001 right of the passive centre.
                if (upliftVanSlidingCurve.ActiveCircle.X <= upliftVanSlidingCurve.PassiveCircle.X + 0.001)
                {
                    for (int i = 0; i < intersectionPointsActive.Count; i++)
                    {
                        // Among active crossings left of the active centre, the one nearest the
                        // centre wins. Example: centre x 20 and crossings at 5, 12 and 30 give
                        // LeftPoint x 12.
                        if (intersectionPointsActive[i].X < upliftVanSlidingCurve.ActiveCircle.X)
                        {
                            if (Math.Abs(intersectionPointsActive[i].X - upliftVanSlidingCurve.ActiveCircle.X) < minimumDistance)
                            {
                                intersectionActive = intersectionPointsActive[i];
                                minimumDistance = Math.Abs(intersectionPointsActive[i].X - upliftVanSlidingCurve.ActiveCircle.X);
                            }
                            Result = true;
                        }
                    }
                    upliftVanSlidingCurve.LeftPoint = new GeometryPoint(intersectionActive.X, 0, intersectionActive.Z);

                    // The distance is reset because the same variable is reused for the passive
                    // search.
                    minimumDistance = double.MaxValue;
                    if (Result)
                        {
                            Result = false;
                            // RightPoint is searched only when the tangent line does not cross the
                            // surface; Result becomes true again only when a passive crossing lies
                            // right of the passive centre.
                            if (intersectionPointsAllPoints.Count == 0)
                        {
                            for (int i = 0; i < intersectionPointsPassive.Count; i++)
                            {
                                if (intersectionPointsPassive[i].X > upliftVanSlidingCurve.PassiveCircle.X)
                                {
                                    if (Math.Abs(intersectionPointsPassive[i].X - upliftVanSlidingCurve.PassiveCircle.X) < minimumDistance)
                                    {
                                        intersectionPassive = intersectionPointsPassive[i];
                                        minimumDistance = Math.Abs(intersectionPointsPassive[i].X - upliftVanSlidingCurve.PassiveCircle.X);
                                    }
                                    Result = true;
                                }
                            }
                            upliftVanSlidingCurve.RightPoint = new GeometryPoint(intersectionPassive.X, 0, intersectionPassive.Z);
                        }
                    }

                    return Result;
                }

                // Mirror case with the passive circle on the left: LeftPoint becomes the passive
                // crossing nearest the passive centre among those left of it.
                for (int i = 0; i < intersectionPointsPassive.Count; i++)
                {
                    if (intersectionPointsPassive[i].X < upliftVanSlidingCurve.PassiveCircle.X)
                    {
                        if (Math.Abs(intersectionPointsPassive[i].X - upliftVanSlidingCurve.PassiveCircle.X) < minimumDistance)
                        {
                            intersectionPassive = intersectionPointsPassive[i];
                            minimumDistance =
                                Math.Abs(
                                    intersectionPointsPassive[i].X - upliftVanSlidingCurve.PassiveCircle.X);
                        }
                        Result = true;
                    }
                }
                upliftVanSlidingCurve.LeftPoint = new GeometryPoint(intersectionPassive.X, 0, intersectionPassive.Z);

                minimumDistance = double.MaxValue;
                if (Result)
                    {
                        Result = false;
                         // As in the first case, any crossing of the tangent line with the surface
                         // leaves RightPoint unset and the result false.
                         if (intersectionPointsAllPoints.Count == 0)
                    {
                        // RightPoint is taken from the active circle's crossings that lie right of
                        // the active centre.
                        for (int i = 0; i < intersectionPointsActive.Count; i++)
                        {
                            if (intersectionPointsActive[i].X > upliftVanSlidingCurve.ActiveCircle.X)
                            {
                                if ((Math.Abs(intersectionPointsActive[i].X -
                                             upliftVanSlidingCurve.PassiveCircle.X)) < minimumDistance)
                                {
                                    intersectionActive = intersectionPointsActive[i];
                                    minimumDistance =
                                        Math.Abs(
                                            intersectionPointsActive[i].X -
                                            upliftVanSlidingCurve.PassiveCircle.X);
                                }
                                Result = true;
                            }
                        }
                        upliftVanSlidingCurve.RightPoint = new GeometryPoint(intersectionActive.X, 0, intersectionActive.Z);
                    }
                }

                return Result;
            }
        }

        private bool DetermineSurfacePoints(SlidingCircle slidingCircle)
        {
            // The crossings are sorted so that with exactly two the first is the left end point,
            // and so that HandleIntersectionsMoreThanTwo can pair neighbours.
            List<GeometryPoint> intersectionPoints =
                LineHelper.ExtendedSurfaceIntersectionPointsWithCircle(
                    slidingCircle.Center.X, slidingCircle.Center.Y, slidingCircle.Radius,
                    surfaceLine.Points);
            intersectionPoints.Sort();


            if (intersectionPoints.Count == 2)
            {
                slidingCircle.LeftPoint = new GeometryPoint(intersectionPoints[0].X, 0, intersectionPoints[0].Z);
                slidingCircle.RightPoint = new GeometryPoint(intersectionPoints[1].X, 0, intersectionPoints[1].Z);
                return true;
            }
            // Three or more crossings go to the pair selection; zero or one crossing leaves the
            // end points unchanged and gives false.
            if (intersectionPoints.Count > 1)
            {
                return HandleIntersectionsMoreThanTwo(slidingCircle, intersectionPoints);
            }
            return false;
        }

        private void DivideLargeSlicesInSmaller(SlidingCurve slidingCurve)
        {
            // A NaN width or one whose magnitude is 0.010 or less turns splitting off completely.
            if ((!(double.IsNaN(striveWidth))) && (Math.Abs(striveWidth) > 0.010))
            {
                // The bound is taken before the loop, and new slices are appended at the end, so
                // only the original neighbour pairs are visited and their indices stay valid.
                int maxIndex = slidingCurve.Slices.Count;
                int sliceIndex;
                for (sliceIndex = 0; sliceIndex <= maxIndex - 2; sliceIndex++)
                {
                    double xleft = slidingCurve.Slices[sliceIndex + 1].TopLeft.X -
                                   slidingCurve.Slices[sliceIndex].TopLeft.X;
                    if (xleft > striveWidth)
                    {
                        // A gap wider than the strive width gets floor(gap / width) extra slices
                        // at equal spacing. Example: gap 5 and width 2 give 2 extra slices, spaced
                        // 5 / 3 ≈ 1.667 apart; a gap of exactly 2 gets none.
                        int extraSlices =
                            Convert.ToInt32(
                                Math.Floor(xleft/striveWidth));
                        double dw = xleft/(extraSlices + 1);
                        for (int xcoor = 1; xcoor <= extraSlices; xcoor++)
                        {
                            NextSlice(slidingCurve,
                                      (slidingCurve.Slices[sliceIndex].TopLeft.X +
                                       (xcoor*dw)));
                        }
                    }
                }
            }
        }

        #region "- Private methods - Van Uplift"

        private void addCentrePoints(SlidingDualCircle slidingCircle)
        {
            // Both centres become borders where they lie between the end points, so the bottom's
            // switch from arc to tangent line falls on a slice edge.
            NextSlice(slidingCircle, slidingCircle.ActiveCircle.X);
            NextSlice(slidingCircle, slidingCircle.PassiveCircle.X);
        }

        /// <summary>
        /// The first and last slice are added
        /// </summary>
        /// <param name="slidingCircle"></param>
        private void addSurfacePoints(SlidingDualCircle slidingCircle)
        {
            NextSlice(slidingCircle, slidingCircle.LeftPoint.X);
            NextSlice(slidingCircle, slidingCircle.RightPoint.X);
        }

        /// <summary>
        /// Changingpoints are points made by the surface geometry and sigma tables
        /// </summary>
        private void addPointsAboveVanSlipPlane(SlidingDualCircle slidingCircle)
        {
            // The radii are each centre's z minus the tangent level, the same radii used for the
            // slip surface itself.
            double maxRadiusLeft = slidingCircle.ActiveCircle.Y - slidingCircle.TangentLine;
            double maxRadiusRight = slidingCircle.PassiveCircle.Y - slidingCircle.TangentLine;

            for (int i = 1; i <= changingPoints.Count; i++)
            {
                if (changingPoints[i - 1].X > slidingCircle.LeftPoint.X &&
                    changingPoints[i - 1].X < slidingCircle.RightPoint.X)
                {
                    // A changing point is kept when it lies inside or on the active circle, else
                    // inside or on the passive circle, both with 0.001 of tolerance, or else above
                    // the tangent level strictly between the two centres.
                    if ((Distance(changingPoints[i - 1].X, changingPoints[i - 1].Z, slidingCircle.ActiveCircle.X,
                                 slidingCircle.ActiveCircle.Y)) <= (maxRadiusLeft + 0.001))
                    {
                        NextSlice(slidingCircle, changingPoints[i - 1].X);
                    }
                    else if ((Distance(changingPoints[i - 1].X, changingPoints[i - 1].Z, slidingCircle.PassiveCircle.X,
                                       slidingCircle.PassiveCircle.Y)) <= (maxRadiusRight + 0.001))
                    {
                        NextSlice(slidingCircle, changingPoints[i - 1].X);
                    }
                        // Add start and endpoint on the wig
                    else if (changingPoints[i - 1].Z > slidingCircle.TangentLine &&
                             changingPoints[i - 1].X >
                             Math.Min(slidingCircle.PassiveCircle.X, slidingCircle.ActiveCircle.X) &&
                             changingPoints[i - 1].X <
                             Math.Max(slidingCircle.PassiveCircle.X, slidingCircle.ActiveCircle.X))
                    {
                        NextSlice(slidingCircle, changingPoints[i - 1].X);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the center and radius
        /// </summary>
        /// <param name="AXMid">Center X</param>
        /// <param name="AZMid">Center Z</param>
        /// <param name="ARad">Radius</param>
        /// <param name="AIsLeftRequested">Alleen links gevraagd </param>
        private void DetermineCircleData(SlidingDualCircle slidingCircle, ref double AXMid, ref double AZMid,
                                         ref double ARad, bool AIsLeftRequested)
        {
            // The left circle is the active one when LeftCircleIsActive holds, otherwise the
            // passive one; the right request returns the other circle, so the two calls always
            // give different circles.
            if (AIsLeftRequested)
            {
                if (slidingCircle.LeftCircleIsActive)
                {
                    AXMid = slidingCircle.ActiveCircle.X;
                    AZMid = slidingCircle.ActiveCircle.Y;
                    // The radius is the centre's z minus the tangent level, which makes the circle
                    // touch the tangent line.
                    ARad = slidingCircle.ActiveCircle.Y - slidingCircle.TangentLine;
                }
                else
                {
                    AXMid = slidingCircle.PassiveCircle.X;
                    AZMid = slidingCircle.PassiveCircle.Y;
                    ARad = slidingCircle.PassiveCircle.Y - slidingCircle.TangentLine;
                }
            }
            else
            {
                if (!slidingCircle.LeftCircleIsActive)
                {
                    AXMid = slidingCircle.ActiveCircle.X;
                    AZMid = slidingCircle.ActiveCircle.Y;
                    ARad = slidingCircle.ActiveCircle.Y - slidingCircle.TangentLine;
                }
                else
                {
                    AXMid = slidingCircle.PassiveCircle.X;
                    AZMid = slidingCircle.PassiveCircle.Y;
                    ARad = slidingCircle.PassiveCircle.Y - slidingCircle.TangentLine;
                }
            }
        }

        /// <summary>
        /// Comppute intersection points with layers
        /// </summary>
        private void DetermineUpliftIntersectionPointsWithLayers(SlidingDualCircle slidingCircle)
        {
            double ximLeft = 0.0;
            double ximRight = 0.0;
            double ziLeft = 0.0;
            double ziRight = 0.0;
            double rad_iLeft = 0.0;
            double rad_iRight = 0.0;
            double pointX = 0.0;
            double pointY = 0.0;

            bool isLeftRequested = true;
            // Both calls are needed: the left circle's data feeds the left arc test and the right
            // circle's data the right arc test and the tangent segment.
            DetermineCircleData(slidingCircle, ref ximLeft, ref ziLeft, ref rad_iLeft, isLeftRequested);
            isLeftRequested = false;

            DetermineCircleData(slidingCircle, ref ximRight, ref ziRight, ref rad_iRight, isLeftRequested);

            foreach (SoilLayer2D soilLayer2D in profile2D.Surfaces)
            {
                // A layer is skipped when it lies beyond the right circle's rightmost x, before
                // the left circle's leftmost x, or wholly below the tangent level.
                bool isOutsideBoundingBox =
                    soilLayer2D.GeometrySurface.OuterLoop.GetMinX() > ximRight + rad_iRight;
                if (!isOutsideBoundingBox)
                {
                    isOutsideBoundingBox = soilLayer2D.GeometrySurface.OuterLoop.GetMaxX() < ximLeft - rad_iLeft;
                }
                if (!isOutsideBoundingBox)
                {
                    isOutsideBoundingBox = soilLayer2D.GeometrySurface.OuterLoop.GetMaxZ() < slidingCircle.TangentLine;
                }

                if (!isOutsideBoundingBox)
                {
                    // Van surface intersections
                    for (int i = 0; i < soilLayer2D.GeometrySurface.OuterLoop.Points.Count; i++)
                    {
                        // Circle - line interesection
                        int indexStart;
                        // The outer loop is closed, so the first point pairs with the last one and
                        // the closing edge is tested too.
                        if (i == 0)
                        {
                            indexStart = soilLayer2D.GeometrySurface.OuterLoop.Points.Count - 1;
                        }
                        else
                        {
                            indexStart = i - 1;
                        }
                        double xlineStart = soilLayer2D.GeometrySurface.OuterLoop.Points[indexStart].X;
                        double zlineStart = soilLayer2D.GeometrySurface.OuterLoop.Points[indexStart].Z;
                        double xlineEnd = soilLayer2D.GeometrySurface.OuterLoop.Points[i].X;
                        double zlineEnd = soilLayer2D.GeometrySurface.OuterLoop.Points[i].Z;


                        int pCross = 0;
                        double px1 = 0.0, pz1 = 0.0, px2 = 0.0, pz2 = 0.0;
                        MStabDatafunctions.Intersect_Circle_line(ximLeft, ziLeft, rad_iLeft, xlineStart, xlineEnd,
                                                                 zlineStart, zlineEnd, ref pCross,
                                                                 ref px1, ref pz1, ref px2,
                                                                 ref pz2);
                        // Left circle crossings count only left of its centre, the part of that
                        // circle that forms the slip surface.
                        if (pCross > 0 && px1 < ximLeft)
                        {
                            NextSlice(slidingCircle, px1);
                        }
                        if (pCross > 1 && px2 < ximLeft)
                        {
                            NextSlice(slidingCircle, px2);
                        }

                        // Crossings of the edge with the horizontal tangent line between the two
                        // centres become borders as well.
                        if (MStabDatafunctions.IntersectLines(xlineStart, zlineStart, xlineEnd, zlineEnd,
                                                              ximLeft,
                                                              slidingCircle.TangentLine,
                                                              ximRight, slidingCircle.TangentLine, ref pointX,
                                                              ref pointY))
                        {
                            NextSlice(slidingCircle, pointX);
                        }
                        MStabDatafunctions.Intersect_Circle_line(ximRight, ziRight, rad_iRight, xlineStart, xlineEnd,
                                                                 zlineStart, zlineEnd, ref pCross,
                                                                 ref px1, ref pz1, ref px2,
                                                                 ref pz2);
                        // Right circle crossings count only right of its centre, mirroring the
                        // left-arc filter.
                        if (pCross > 0 && px1 > ximRight)
                        {
                            NextSlice(slidingCircle, px1);
                        }
                        if (pCross > 1 && px2 > ximRight)
                        {
                            NextSlice(slidingCircle, px2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compute intersection points with waternet lines
        /// </summary>
        private void DetermineUpliftIntersectionPointsWithWaternetlines(SlidingDualCircle slidingCircle)
        {
            double LXMid = 0.0;
            double LZMid = 0.0;
            double LRadLeft = 0.0;
            double ximRight = 0.0;
            double ziRight = 0.0;
            double rad_iRight = 0.0;


            bool isLeftRequested = true;
            DetermineCircleData(slidingCircle, ref LXMid, ref LZMid, ref LRadLeft, isLeftRequested);

            isLeftRequested = false;

            DetermineCircleData(slidingCircle, ref ximRight, ref ziRight, ref rad_iRight, isLeftRequested);


            // Waternet lines
            foreach (WaternetLine waternetLine in waternet.WaternetLineList)
            {
                // Arguments are passed right-circle first, matching the parameter order of
                // AddSliceAtIntersection, which differs from the order of the left and right
                // values computed above.
                AddSliceAtIntersection(slidingCircle, waternetLine, ximRight, rad_iRight, LXMid, LRadLeft, LZMid,
                                       ziRight);
            }

            // Phreatic lines
            if (waternet.PhreaticLine != null)
            {
                AddSliceAtIntersection(slidingCircle, waternet.PhreaticLine, ximRight, rad_iRight, LXMid,
                                       LRadLeft,
                                       LZMid, ziRight);
            }
        }

        /// <summary>
        /// Adds slice at intersection
        /// </summary>
        private void AddSliceAtIntersection(SlidingDualCircle slidingCircle, GeometryPointString waternetLine,
                                            double LXMidRight,
                                            double LRadRight, double LXMidLeft, double LRadLeft, double LZMidLeft,
                                            double LZMidRight)
        {
            double px1 = 0.0;
            double pz1 = 0.0;
            double px2 = 0.0;
            double pz2 = 0.0; // Phreatic line
            double pointX = 0.0;
            double pointY = 0.0;
            int pCross = 0;

            // The same bounding tests as for layers: skip lines beyond the right circle, before
            // the left circle, or wholly below the tangent level.
            bool isOutsideBoundingBox =
                waternetLine.GetMinX() > LXMidRight + LRadRight;
            if (!isOutsideBoundingBox)
            {
                isOutsideBoundingBox = waternetLine.GetMaxX() < LXMidLeft - LRadLeft;
            }
            if (!isOutsideBoundingBox)
            {
                double maxZ = waternetLine.GetMaxZ();
                isOutsideBoundingBox = maxZ < slidingCircle.TangentLine;
            }
            if (!isOutsideBoundingBox)
            {
                // Water lines are open polylines, so only consecutive point pairs are tested and
                // no closing edge is added.
                for (int i = 1; i < waternetLine.Points.Count; i++)
                {
                    // Circle - line interesection
                    double xlineStart = waternetLine.Points[i - 1].X;
                    double zlineStart = waternetLine.Points[i - 1].Z;
                    double xlineEnd = waternetLine.Points[i].X;
                    double zlineEnd = waternetLine.Points[i].Z;
                    MStabDatafunctions.Intersect_Circle_line(LXMidLeft, LZMidLeft, LRadLeft, xlineStart, xlineEnd,
                                                             zlineStart, zlineEnd, ref pCross,
                                                             ref px1, ref pz1, ref px2, ref pz2);
                    // As for layers, only left-circle crossings left of its centre and
                    // right-circle crossings right of its centre can lie on the slip surface.
                    if (pCross > 0 && px1 < LXMidLeft)
                    {
                        NextSlice(slidingCircle, px1);
                    }
                    if (pCross > 1 && px2 < LXMidLeft)
                    {
                        NextSlice(slidingCircle, px2);
                    }

                    // A crossing of the segment with the tangent line between the centres marks a
                    // change along the straight part of the slip surface.
                    if (MStabDatafunctions.IntersectLines(xlineStart, zlineStart, xlineEnd, zlineEnd,
                                                          LXMidLeft,
                                                          slidingCircle.TangentLine,
                                                          LXMidRight, slidingCircle.TangentLine, ref pointX,
                                                          ref pointY))
                    {
                        NextSlice(slidingCircle, pointX);
                    }
                    MStabDatafunctions.Intersect_Circle_line(LXMidRight, LZMidRight, LRadRight, xlineStart, xlineEnd,
                                                             zlineStart, zlineEnd, ref pCross,
                                                             ref px1, ref pz1, ref px2, ref pz2);
                    if (pCross > 0 && px1 > LXMidRight)
                    {
                        NextSlice(slidingCircle, px1);
                    }
                    if (pCross > 1 && px2 > LXMidRight)
                    {
                        NextSlice(slidingCircle, px2);
                    }
                }
            }
        }


        /// <summary>
        /// Does not work at the moment
        /// </summary>
        private void DetermineUpliftIntersectionPointsWithHeadlines(SlidingDualCircle slidingCircle)
        {
            var i = 0;
            bool further = false;
            double x_i = 0.0;
            double x_i_old = 0.0;
            double z_i = 0.0;
            double z_i_old = 0.0;
            int pCross = 0;
            double px1 = 0.0;
            double pz1 = 0.0;
            double px2 = 0.0;
            double pz2 = 0.0;
            double x_im = 0.0;
            double z_im = 0.0;
            double rad_i = 0.0;
            double x_im2 = 0.0;
            double z_im2 = 0.0;
            double rad_i2 = 0.0;
            double x_i_new = 0.0;
            double z_i_new = 0.0;


            bool isLeftRequested = true;
            DetermineCircleData(slidingCircle, ref x_im, ref z_im, ref rad_i, isLeftRequested);

            isLeftRequested = false;

            DetermineCircleData(slidingCircle, ref x_im2, ref z_im2, ref rad_i2, isLeftRequested);


            // kijken of er nog waterlijnen in de geometrie binnenkomen
            foreach (HeadLine headLine in waternet.HeadLineList)
            {
                further = (headLine.GetMinX() > x_im2 + rad_i2);


                if (!further)
                {
                    further = (headLine.GetMaxX() < x_im - rad_i);
                }
                if (!further)
                {
                    further = (headLine.GetMaxZ() < slidingCircle.TangentLine);
                }

                if (!further)
                {
                    for (i = 1; i < headLine.Points.Count; i++)
                    {
                        // Circle - line interesection

                        x_i_old = headLine.Points[i - 1].X;
                        z_i_old = headLine.Points[i - 1].Z;
                        x_i_new = headLine.Points[i].X;
                        z_i_new = headLine.Points[i].Z;
                        MStabDatafunctions.Intersect_Circle_line(x_im, z_im, rad_i, x_i_old, x_i_new, z_i_old, z_i_new,
                                                                 ref pCross, ref px1, ref pz1, ref px2, ref pz2);
                        if (pCross > 0 && px1 < x_im)
                        {
                            NextSlice(slidingCircle, px1);
                        }
                        if (pCross > 1 && px2 < x_im)
                        {
                            NextSlice(slidingCircle, px2);
                        }

                        if (MStabDatafunctions.IntersectLines(x_i_old, z_i_old, x_i_new, z_i_new, x_im,
                                                              slidingCircle.TangentLine,
                                                              x_im2, slidingCircle.TangentLine, ref x_i,
                                                              ref z_i))
                        {
                            NextSlice(slidingCircle, x_i);
                        }
                        MStabDatafunctions.Intersect_Circle_line(x_im2, z_im2, rad_i2, x_i_old, x_i_new, z_i_old, z_i_new,
                                                                 ref pCross, ref px1, ref pz1, ref px2,
                                                                 ref pz2);
                        if (pCross > 0 && px1 > x_im2)
                        {
                            NextSlice(slidingCircle, px1);
                        }
                        if (pCross > 1 && px2 > x_im2)
                        {
                            NextSlice(slidingCircle, px2);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
