/*
 * Geometry and probability helpers for a 2D stability calculation. Every method is static and
 * keeps no state. Points are (X, Z) pairs held as TPoints, GeometryPoint or parallel double lists.
 * Polylines are walked segment by segment, and a segment is named by the index of its end point as
 * GetCurveNumberFromPoint returns it, which GetDistanceOnBoundary and GetPointOnBoundaryAtDistance
 * then use to measure or step along the line. Circle and segment hits are solved as a quadratic in
 * the segment parameter, while the soil-layer lookup combines IntersectLines, a ray-crossing count
 * and DetermineArea to pick the smallest enclosing layer. Most searches use small fixed tolerances
 * and return a sentinel value instead of throwing when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Utility class MStabDatafunctions.
    /// </summary>
    public class MStabDatafunctions
    {
        #region Methods

        /// <summary>
        /// Method returns the cumulative probability of the standard normal distribution at value Argm
        /// </summary>
        public static double NormalDistribution(double Argm)
        {
            // Two continued fractions of 15 terms each are evaluated: a tail fraction beyond
            // |Argm| = 2.6 and a central one otherwise. Both end by scaling Math.Exp(-Z2 / 2) by
            // the same constant divisor.
            double V= 0;
            double Z2 = Argm * Argm;
            double Z=Math.Abs(Argm);
            int i = 15;
            // Sign factor for the central branch; with i = 15 it starts at +1 and flips on every
            // step.
            int iCoefficient = (2*(i % 2))-1;
            // For large |Argm| the fraction built from i = 15 down to 1 gives the tail probability
            // beyond Z. For a negative Argm that already is the lower-tail value; for a positive
            // one it is turned into 1 - V.
            if (Z > 2.6)
            {
                do
                {
                    V = i / (Z + V);
                    i--;
                }
                while(i != 0);
                V = Math.Exp(-Z2 / 2) / 2.506628274631 / (Z + V);
                if (Argm > 0)
                    V = 1 - V;
            }
            else
            {
                do
                {
                    // The fraction is built from the innermost term outward with alternating sign
                    // on V; when Z2 is 0, V stays 0 throughout.
                    V = Z2 / (2 + (1 + iCoefficient * V) / i);
                    i--;
                    iCoefficient = -iCoefficient;
                }
                while(i != 0);
                // Argm keeps its sign here, so negative arguments land below 0.5 and positive ones
                // above; Argm = 0 gives exactly 0.5.
                V = 0.5 + Math.Exp(-Z2 / 2) / 2.506628274631 * Argm / (1 - V);
            }
            return V;
        }

        /// <summary>
        /// Function returns the value of the inverse of the normal distribution at a certain probability.
        /// </summary>
        public static double NormalDistrInverse(double Argm)
        {
            // Probabilities outside the open interval (0, 1) are clamped to minus or plus
            // Constants.CMaxDouble, so the logarithm below never sees 0 or a negative value.
            double V = 0;

             if (Argm <= 0 | Argm >= 1)
             {
                      if (Argm <= 0)
                         V = -Constants.CMaxDouble ;
                 if (Argm >= 1)
                     V = Constants.CMaxDouble;
       }
       else
           {
                 double Z;
                  double W;
                 // Z is always computed from the smaller of Argm and 1 - Argm, so the logarithm
                 // argument is at most 0.5 and Z is positive.
                 if (Argm < 0.5)
                     Z = Math.Sqrt(-2 * Math.Log(Argm));
                  else
                      Z = Math.Sqrt(-2 * Math.Log(1 - Argm));
                 // This first estimate is the positive quantile for that tail; for Argm < 0.5 its
                 // sign is flipped on the next line, giving a negative result.
                 V = Z - (2.515517 + Z * (0.802853 + Z * 0.010328)) / (1 + Z * (1.432788 + Z * (0.189269 + Z * 0.001308)));
                 if (Argm < 0.5)
                     V = -V;
                 // One correction step: the gap between Argm and NormalDistribution(V) is
                 // converted through the density at V into a shift W / V, which is then added to
                 // the estimate.
                 W = 2 * V * (Argm - NormalDistribution(V));
                 W = 1 - Math.Sqrt(1 - W * Math.Sqrt(2*Math.PI) * Math.Exp(V * V / 2));
                 V = V + W / V;
             }
            return V;
        }

        /// <summary>
        /// Returns the index i of the first segment Points[i-1]..Points[i] whose bounding box,
        /// widened by 0.0001, contains APoint, so a hit is always at least 1 and -1 means no match.
        /// The X test only passes when Points[i-1].X does not exceed Points[i].X beyond the
        /// tolerance. Example: points (0,0),(10,5) and APoint (4,2) give 1.
        /// </summary>
        public static int GetCurveNumberFromPoint(TPoints APoint,GeometryPointString ASurface)
        {
            int retval=-1;
           
            for (int i=1;i<ASurface.Points.Count;i++)
            {
                if (APoint.XCoor>=(ASurface.Points[i-1].X-0.0001) && APoint.XCoor <=(ASurface.Points[i].X+0.0001))
                {
                    // Only the box is tested, not the distance to the segment, so a point off the
                    // line but inside the segment's X and Z ranges still matches.
                    if (APoint.ZCoor>=(Math.Min(ASurface.Points[i-1].Z,ASurface.Points[i].Z)-0.0001) && APoint.ZCoor <= (Math.Max(ASurface.Points[i-1].Z,ASurface.Points[i].Z)+0.0001))
                    {
                        retval=i;
                        break;
                    }
                }
              }
            return retval;
        }

        /// <summary>
        /// Calculates the distance between startPoint and endPoint, given on the surfaceLine.
        /// Depending on the order of these points, the sign of the distance changes,
        /// positive when startPoint lies on the left of endPoint when looking along the surfaceLine.
        /// If this is not the case, or if startPoint equals endPoint, the distance is negative. 
        /// </summary>
        public static double GetSignedDistanceOnBoundary(
            GeometryPoint startPoint,
            GeometryPoint endPoint,
            GeometryPointString surfaceLine)
        {
            // Converts both points to TPoints and delegates; nothing else is done here.
            var start = new TPoints(startPoint.X, startPoint.Z);
            var end = new TPoints(endPoint.X, endPoint.Z);
            return GetSignedDistanceOnBoundary(start, end, surfaceLine);
        }

        /// <summary>
        /// Calculates the distance between AStartPoint and AEndPoint, given on the object ASurface.
        /// Depending on the order of these points, the sign of the distance changes,
        /// positive when AStartPoint lies on the left of AEndPoint when looking along the object ASurface.
        /// If this is not the case, or if both points are equal, the distance is negative. 
        /// </summary>
        public static double GetSignedDistanceOnBoundary(
            TPoints startPoint,
            TPoints endPoint,
            GeometryPointString surfaceLine)
        {
            // The sign depends only on X. With equal X the negative branch is taken, and because
            // GetDistanceOnBoundary then returns endPoint.Z - startPoint.Z, the result becomes
            // startPoint.Z - endPoint.Z.
            return startPoint.XCoor < endPoint.XCoor ?
                GetDistanceOnBoundary(startPoint, endPoint, surfaceLine) :
                -GetDistanceOnBoundary(startPoint, endPoint, surfaceLine);
        }

        /// <summary>
        /// Method calculates the distance between AStartPoint and AEndPoint, measured along the object ASurface.
        /// When both points have the same X coordinate, the vertical difference is returned.
        /// </summary>
        public static double GetDistanceOnBoundary(TPoints AStartPoint,TPoints AEndPoint,GeometryPointString ASurface)
        {
            double Distance = 0;
            int i;
            TPoints tpTemp, tpTemp2;
            int iCurveNumber;
            int iEndCurveNumber = 0;
            bool bFinished;
            tpTemp = AStartPoint;
            tpTemp2 = AEndPoint;
            // The 0.001 tolerance decides the vertical case; the sign follows the argument order
            // and ASurface is not consulted.
            if (Math.Abs(AStartPoint.XCoor - AEndPoint.XCoor)<0.001)
            {
                Distance = AEndPoint.ZCoor - AStartPoint.ZCoor;
            }
            else
            {
                // Swap so tpTemp is always the left point, because the walk below only moves
                // toward higher segment indices.
                if (AStartPoint.XCoor > AEndPoint.XCoor)
                {
                   tpTemp=AEndPoint;
                   tpTemp2=AStartPoint;
                }
                iCurveNumber = GetCurveNumberFromPoint(tpTemp, ASurface);
                // When the left point lies on no segment (index -1), nothing is measured and 0 is
                // returned.
                bFinished = (iCurveNumber > 0);
                if (bFinished)
                {
                    iEndCurveNumber = GetCurveNumberFromPoint(tpTemp2, ASurface);
                    // The right point must lie on the same or a later segment; an index of -1 also
                    // fails this, leaving Distance at 0. The second condition cannot fail, since
                    // found indices stay below Points.Count.
                    bFinished =(iEndCurveNumber >= iCurveNumber && !(iEndCurveNumber > ASurface.Points.Count));
                   
                }
                if (bFinished)
                {
                    if (iCurveNumber == iEndCurveNumber)
                    {
                        Distance = Distance2D(tpTemp.XCoor, tpTemp.ZCoor, tpTemp2.XCoor, tpTemp2.ZCoor);
                    }
                    else
                    {
                        // From the left point to the end of its segment, then every full segment
                        // strictly between, then from the start of the right point's segment to
                        // the right point. Example: surface (0,0),(10,0),(20,0) with points (5,0)
                        // on segment 1 and (15,0) on segment 2 gives 5 + 0 + 5 = 10.
                        Distance =
                           Distance2D(tpTemp.XCoor, tpTemp.ZCoor, ASurface.Points[iCurveNumber].X, ASurface.Points[iCurveNumber].Z);
                        for (i = (iCurveNumber + 1); i < iEndCurveNumber; i++)
                        {
                            Distance = Distance + Distance2D(ASurface.Points[i].X, ASurface.Points[i].Z, ASurface.Points[i - 1].X, ASurface.Points[i - 1].Z);
                        }
                             Distance = Distance + Distance2D(ASurface.Points[iEndCurveNumber - 1].X, ASurface.Points[iEndCurveNumber - 1].Z,
                           tpTemp2.XCoor, tpTemp2.ZCoor);
                    }
                }
            }
            return Distance;
        }

        /// <summary>
        /// GeometryPoint wrapper: copies both points into TPoints, runs the TPoints overload and
        /// writes X and Z back into ANewPoint. When no target is found, ANewPoint keeps its
        /// coordinates, because the temporary started from them.
        /// </summary>
        public static void GetPointOnBoundaryAtDistance(ref GeometryPoint ANewPoint, GeometryPoint AOldPoint, double ADistance, GeometryPointString ASurface)
        {
            var newPointTemp = new TPoints(ANewPoint.X, ANewPoint.Z);
            var oldPointTemp = new TPoints(AOldPoint.X, AOldPoint.Z);
            GetPointOnBoundaryAtDistance(ref newPointTemp, oldPointTemp, ADistance, ASurface);
            ANewPoint.X = newPointTemp.XCoor;
            ANewPoint.Z = newPointTemp.ZCoor;
        }

        /// <summary>
        /// Walks ADistance along ASurface from AOldPoint: toward higher indices for a non-negative
        /// distance, otherwise toward lower ones after negating it. ANewPoint is only assigned when
        /// the target lies on the surface; if AOldPoint is on no segment or the walk passes an end,
        /// ANewPoint is left as passed in.
        /// </summary>
        public static void GetPointOnBoundaryAtDistance(ref TPoints ANewPoint,TPoints AOldPoint,double ADistance,GeometryPointString ASurface)
        {
            int i, iCurveNumber;
            bool bFinished;
            double Portion = 0, dL, dXCoor, dZCoor;
            int iCount = ASurface.Points.Count;
            iCurveNumber = GetCurveNumberFromPoint(AOldPoint, ASurface);
            bFinished = (iCurveNumber > 0);
            // i is the end-point index of AOldPoint's segment, so the first forward leg goes to
            // Points[i] and the first backward leg to Points[i-1].
            i = iCurveNumber;
            //First Move the given Point to the nearest surface point in the surface direction
            dXCoor = AOldPoint.XCoor;
            dZCoor = AOldPoint.ZCoor;
            if (ADistance >= 0)
            {
                while (bFinished && (i < iCount))
                {
                    dL = Distance2D(dXCoor, dZCoor, ASurface.Points[i].X, ASurface.Points[i].Z);
                    // Portion holds the length walked so far until the target leg is found, and is
                    // then reused as the fraction of that leg. Example: surface
                    // (0,0),(10,0),(20,0), old point (5,0), distance 8: the first leg of 5 is too
                    // short, so Portion = 5; the next leg of 10 exceeds the remaining 3, giving
                    // fraction 0.3 and new point (13,0).
                    if (dL > ADistance-Portion)
                    {
                        // The strict test above keeps dL positive here, so a zero-length leg is
                        // never divided by; a distance of 0 gives fraction 0 and returns AOldPoint
                        // itself.
                        Portion = (ADistance-Portion) / dL;
                        ANewPoint.XCoor = dXCoor + Portion * (ASurface.Points[i].X - dXCoor);
                        ANewPoint.ZCoor = dZCoor + Portion * (ASurface.Points[i].Z - dZCoor);
                        bFinished = false;
                    }
                    else
                    {
                        Portion = Portion + dL;
                        dXCoor = ASurface.Points[i].X;
                        dZCoor = ASurface.Points[i].Z;
                        i++;
                    }
                }
            }
            else
            {
                // Mirror of the forward walk; the loop stops once Points[0] has been reached.
                ADistance = -ADistance;
                while (bFinished && (i>0))
                {
                    dL = Distance2D(dXCoor, dZCoor, ASurface.Points[i - 1].X, ASurface.Points[i - 1].Z);
                    if (dL > ADistance - Portion)
                    {
                        Portion = (ADistance - Portion) / dL;
                        ANewPoint.XCoor = dXCoor + Portion * (ASurface.Points[i - 1].X - dXCoor);
                        ANewPoint.ZCoor = dZCoor + Portion * (ASurface.Points[i - 1].Z - dZCoor);
                        bFinished = false;
                    }
                    else
                    {
                        Portion = Portion + dL;
                        dXCoor = ASurface.Points[i-1].X;
                        dZCoor = ASurface.Points[i-1].Z;
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Exchange sort in ascending X. Every swap in AXIntersect is repeated in AZIntersect so
        /// pairs stay together, which needs both lists to be the same length. The Z list is the
        /// first parameter.
        /// </summary>
        public static void SortIntersectionPoints(List<double> AZIntersect, List<double> AXIntersect)
        {
            for (int i = 0; i < AXIntersect.Count; i++)
            {
                for (int j = i; j < AXIntersect.Count; j++)
                {
                    if (AXIntersect[i] > AXIntersect[j])
                    {
                        SwapDoubles(AXIntersect, i, j);
                        SwapDoubles(AZIntersect, i, j);
                    }
                }
            }
        }

        /// <summary>
        ///  Method removes the coordinates given by AX[APointNo] and AY[APointNo] from the two
        /// double arrays AX and AY.
        /// </summary>
        public static void RemovePointFromArray(int APointNo,ref double[] AX,ref double[] AY)
        {
            int i, j;
            // Entries after APointNo move one place left, then both arrays shrink by one. AY is
            // resized from AX's length, so both must be equally long. Example: AX = [1, 2, 3] with
            // APointNo 1 becomes [1, 3].
            i = AX.Length;
            for (j = APointNo; j <= (i - 2); j++)
            {
                AX[j] = AX[j + 1];
                AY[j] = AY[j + 1];
            }
            Array.Resize(ref AX, i - 1);
            Array.Resize(ref AY, i - 1);
        }

        /// <summary>
        ///  Method checks whether a list of points (AXIntersect, AZIntersect) contains double
        /// intersections or neigboured points. If so, the double intersections are removed from the
        /// two lists.
        /// </summary>
        public static void RemoveDoubleIntersectionPoints(List<double> AXIntersect, List<double> AYIntersect)
        {
            // Each point is compared only with its direct predecessor in list order, so duplicates
            // are found only in sorted lists such as SortIntersectionPoints leaves. In a run of
            // close points the first is kept; X values 0, 0.0006 and 0.0012 lose the last two,
            // although the third lies 0.0012 from the first.
            var indicesToRemove = new List<int>();
            for (int i = 1; i < AXIntersect.Count; i++)
            {

                if (Distance2D(AXIntersect[i - 1], AYIntersect[i - 1],
                    AXIntersect[i], AYIntersect[i]) < 0.001)
                {
                    // instead of removing now, postpone because we're running this collection
                    indicesToRemove.Add(i);
                }
            }
            
            // remove them now, starting at the end:
            for (var i = indicesToRemove.Count - 1; i >= 0; i--)
            {
                AXIntersect.RemoveAt(indicesToRemove[i]);
                AYIntersect.RemoveAt(indicesToRemove[i]);
            }
        }

        /// <summary>
        /// Intersects segment (x1,y1)-(x2,y2) with segment (x3,y3)-(x4,y4) in parametric form. t
        /// and s are the positions along each segment and must both lie in [0, 1], ends included.
        /// xs and ys are reset to 0 on every call and only set on a hit.
        /// </summary>
        public static bool IntersectLines(double x1, double y1, double x2, double y2, double x3, double y3, double x4,
            double y4, ref double xs, ref double ys)
        {
            bool retval = false;
            xs = 0.0;
            ys = 0.0;
            double tt = x2 - x1;
            double t1 = y2 - y1;
            double t2 = x4 - x3;
            double t3 = y4 - y3;
            // noemer is the 2D cross product of the two directions. Near zero means parallel or
            // collinear segments, which are reported as not intersecting even when they overlap.
            double noemer = (tt * t3) - (t1 * t2);

            if (Math.Abs(noemer) > 1e-10)
            {
                // Example: (0,0)-(2,2) against (0,2)-(2,0) gives noemer -8 and t = -4 / -8 = 0.5,
                // so the crossing is (1,1).
                double t = ((t2 * (y1 - y3)) - (t3 * (x1 - x3))) / noemer;

                if ((t >= 0) && (t <= 1))
                {
                    double s = ((tt * (y1 - y3)) - (t1 * (x1 - x3))) / noemer;

                    if ((s >= 0) && (s <= 1))
                    {
                        retval = true;
                        xs = x1 + (t * tt);
                        ys = y1 + (t * t1);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// The parameter order is x1, x2, y1, y2, not point by point. Ns returns 0, 1 or 2. Outputs
        /// that are not filled come back as 0, so callers must check Ns.
        /// </summary>
        public static void Intersect_Circle_line(double Xm, double Ym, double R, double x1, double x2,
            double y1, double y2, ref int Ns, ref double xs1, ref double ys1, ref double xs2, ref double ys2)
        {
            /*
     *   This subprogram sets an intersection point of a sircle  
     *   (indicated by the midpoint coordinates Xm, ym and radius R) 
     *   with a line (indicated by the start - and endpoints (x1, y1) and
     *   (x2, y2).
     *   This subrutine is corrected for the cases in which the line segment
     *   is vertical ( x2=x1) or horizontal(y2=y1).
*/
            double TOLER = 0.00000001;
            double To, T1, T2, T3, Noemer, T, D, Discr;
            double[] Zsnij;
            double[] xsnij;
            // The arrays are used from index 1 so the hit count doubles as the index; slot 0 stays
            // unused.
            xsnij = new double[3];
            Zsnij = new double[3];
            Ns = 0; // Number of intersectionpoints

            To = x2 - x1;
            T1 = x1 - Xm;
            T2 = y2 - y1;
            T3 = y1 - Ym;
           
            // A segment whose direction is within TOLER of zero in both components is treated as a
            // single point, which counts as a hit only when it lies on the circle.
            if (Math.Abs(To) > TOLER || Math.Abs(T2) > TOLER)
            {
                // Substituting P1 + T * (To, T2) into the circle equation gives Noemer * T² + D *
                // T + (T1² + T3² - R²) = 0.
                Noemer = To * To + T2 * T2;
                D = 2.0 * (To * T1 + T2 * T3);
                Discr = D * D - 4.0 * Noemer * (T1 * T1 + T3 * T3 - R * R);
                // Example: centre (0,0), R = 1, segment (-2,0)-(2,0) gives Noemer 16, D -16 and
                // Discr 64, with roots T = 0.75 and 0.25, so hit 1 is (1,0) and hit 2 is (-1,0).
                // The larger root is always stored first because Noemer is positive.
                if (Discr > TOLER)
                {
                    // two solutions:
                    T = (-D + Math.Sqrt(Discr)) / (2 * Noemer);
                    // Roots slightly outside [0, 1] by TOLER are accepted so that hits at the
                    // segment ends are not lost to rounding.
                    if ((T >= (-TOLER)) && (T <= (1.0 + TOLER)))
                    {
                        Ns++;
                        xsnij[Ns] = x1 + T * To;
                        Zsnij[Ns] = y1 + T * T2;
                    }
                    T = (-D - Math.Sqrt(Discr)) / (2 * Noemer);
                    if ((T >= (-TOLER)) && (T <= (1.0 + TOLER)))
                    {
                        Ns++;
                        xsnij[Ns] = x1 + T * To;
                        Zsnij[Ns] = y1 + T * T2;
                    }
                }
                else
                {
                    // A discriminant within TOLER of zero is a tangent and gives one point; a
                    // clearly negative one gives none.
                    if (Math.Abs(Discr) <= TOLER)
                    {
                        T = -D / (2 * Noemer);
                        if ((T >= (-TOLER)) && (T <= (1.0 + TOLER)))
                        {
                            Ns++;
                            xsnij[Ns] = x1 + T * To;
                            Zsnij[Ns] = y1 + T * T2;
                        }
                    }
                }
            }
            else
            {
                //       single point
                if (System.Math.Abs(System.Math.Pow(T1, 2) + System.Math.Pow(T3, 2) - System.Math.Pow(R, 2)) < TOLER)
                {
                    Ns++;
                    xsnij[Ns] = x1;
                    Zsnij[Ns] = y1;
                }
            }
            xs1 = xsnij[1];
            ys1 = Zsnij[1];
            xs2 = xsnij[2];
            ys2 = Zsnij[2];
        }
        
        /// <summary>
        /// Same quadratic as Intersect_Circle_line, for the segment formed by the first two points
        /// of pointString (further points are ignored). The hits are returned as a point string
        /// with Y = 0. pointString must hold at least two points. With two hits, the one with the
        /// larger T, farther from Points[0], comes first.
        /// </summary>
        public static GeometryPointString GetIntersectionPointsCircleAndline(Circle circle, GeometryPointString pointString)
        {            
            double TOLER = 0.00000001;
            double T,Noemer,D,Discr;
            double[] Zsnij;
            double[] xsnij;
            xsnij = new double[3];
            Zsnij = new double[3];
            int Ns = 0; // Number of intersectionpoints

            double To = pointString.Points[1].X - pointString.Points[0].X;
            double T1 = pointString.Points[0].X - circle.Xcentre;
            double T2 = pointString.Points[1].Z - pointString.Points[0].Z;
            double T3 = pointString.Points[0].Z - circle.Zcentre;

            if (Math.Abs(To) > TOLER || Math.Abs(T2) > TOLER)
            {
                Noemer = To * To + T2 * T2;
                D = 2.0 * (To * T1 + T2 * T3);
                Discr = D * D - 4.0 * Noemer * (T1 * T1 + T3 * T3 - circle.Radius * circle.Radius);
                if (Discr > TOLER)
                {
                    // two solutions:
                    T = (-D + Math.Sqrt(Discr)) / (2 * Noemer);
                    if ((T >= (-TOLER)) && (T <= (1.0 + TOLER)))
                    {
                        Ns++;
                        xsnij[Ns] = pointString.Points[0].X + T * To;
                        Zsnij[Ns] = pointString.Points[0].Z + T * T2;
                    }
                    T = (-D - Math.Sqrt(Discr)) / (2 * Noemer);
                    if ((T >= (-TOLER)) && (T <= (1.0 + TOLER)))
                    {
                        Ns++;
                        xsnij[Ns] = pointString.Points[0].X + T * To;
                        Zsnij[Ns] = pointString.Points[0].Z + T * T2;
                    }
                }
                else
                {
                    if (Math.Abs(Discr) <= TOLER)
                    {
                        T = -D / (2 * Noemer);
                        if ((T >= (-TOLER)) && (T <= (1.0 + TOLER)))
                        {
                            Ns++;
                            xsnij[Ns] = pointString.Points[0].X + T * To;
                            Zsnij[Ns] = pointString.Points[0].Z + T * T2;
                        }
                    }
                }
            }
            else
            {
                //       single point
                if (System.Math.Abs(System.Math.Pow(T1, 2) + System.Math.Pow(T3, 2) - System.Math.Pow(circle.Radius, 2)) < TOLER)
                {
                    Ns++;
                    xsnij[Ns] = pointString.Points[0].X;
                    Zsnij[Ns] = pointString.Points[0].Z;
                }
            }
            var intersections = new GeometryPointString();
            // Only the Ns filled slots, starting at index 1, are copied.
            for (int i = 1; i <= Ns; i++)
            {
                intersections.Points.Add(new GeometryPoint(xsnij[i], 0, Zsnij[i]));
            }
            return intersections;
        }

        /// <summary>
        /// Euclidean distance; callers here pass Z values as the Y arguments.
        /// </summary>
        public static double Distance2D(double X1, double Y1, double X2, double Y2)
        {
            var dx = X1 - X2;
            var dy = Y1 - Y2;

            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Distance from (XS, YS) to the segment (X1,Y1)-(X2,Y2), not to the infinite line. V is
        /// the projection of the point along the segment measured from P1, derived from the three
        /// side lengths by the law of cosines; beyond either end the nearer end point's distance is
        /// used.
        /// </summary>
        public static double DistanceToLine(double XS, double YS, double X1, double Y1, double X2, double Y2)
        {
            double d, dX;

            double AL = Distance2D(X1, Y1, X2, Y2);
            dX = Distance2D(X1, Y1, XS, YS);
            double B = Distance2D(X2, Y2, XS, YS);

            // A zero-length segment falls back to the distance to P1.
            if (AL != 0)
            {
                // Example: P1 (0,0), P2 (10,0), S (4,3) give AL 10, dX 5, B √45 and V = (25 - 45 +
                // 100) / 20 = 4, so d = √(25 - 16) = 3. Math.Abs guards against a tiny negative
                // value from rounding.
                double V = (dX * dX - B * B + AL * AL) / (2 * AL);
                if (V <= 0)
                    d = dX;
                else if (V >= AL)
                    d = B;
                else
                    d = Math.Sqrt(Math.Abs(dX * dX - V * V));
            }
            else
                d = dX;

            return d;
        }

        /// <summary>
        /// Linear interpolation of Y at Xi through (Xs,Ys) and (Xe,Ye); Xi outside that range
        /// extrapolates. When the X values coincide, the mean of Ys and Ye is returned. Example:
        /// (0,0)-(10,5) at Xi = 4 gives 2.
        /// </summary>
        public static double LinInpolY(double Xs, double Ys, double Xe, double Ye, double Xi)
        {
            double LinInpolY;

            if (Math.Abs(Xe - Xs) < 0.000000000000001)
            {
                LinInpolY = (Ye + Ys) * 0.5;
            }
            else
            {
                LinInpolY = Ys + (Ye - Ys) * ((Xi - Xs) / (Xe - Xs));
            }

            return LinInpolY;
        }

        /// <summary>
        /// Top Z of a polyline at Ax, which must lie between the X of the first and last entries.
        /// Otherwise, or for a null array, the sentinel -99999999.999 is returned.
        /// </summary>
        public static double ZTopAtSurface(double Ax, TPoints[] ASurface)
        {
            double tZTop;
            int i;
            bool bFinished;
            var xs = 0.0;
            var ys = 0.0;
            double xe, ye;
            // The sentinel is very low, so Math.Max replaces it at the first vertex hit.
            tZTop = -99999999.999;
            bFinished = false;
            if (ASurface == null)
            {
                return tZTop;
            }
            xs = ASurface[ASurface.GetLowerBound(0)].XCoor;
            xe = ASurface[ASurface.GetUpperBound(0)].XCoor;
            // Vertices within 0.001 of Ax take precedence and the highest is used, so a vertical
            // step gives its upper Z. Only without such a vertex is the first segment with xs ≤ Ax
            // ≤ xe interpolated. That test assumes X increasing along the array; if no segment
            // passes, the sentinel stays.
            if ((Ax >= xs) & (Ax <= xe))
            {
                //Eerst Kijken naar verticalen
                for (i = ASurface.GetLowerBound(0); i <= ASurface.GetUpperBound(0); i++)
                {
                    xs = ASurface[i].XCoor;
                    if (Math.Abs(Ax - xs) < 0.001)
                    {
                        bFinished = true;
                        tZTop = Math.Max(tZTop, ASurface[i].ZCoor);
                    }
                }
                if (!bFinished)
                {
                    xs = ASurface[ASurface.GetLowerBound(0)].XCoor;
                    ys = ASurface[ASurface.GetLowerBound(0)].ZCoor;
                    for (i = ASurface.GetLowerBound(0) + 1; i <= (ASurface.GetUpperBound(0)); i++)
                    {
                        xe = ASurface[i].XCoor;
                        ye = ASurface[i].ZCoor;
                        if (Ax >= xs && Ax <= xe)
                        {
                            bFinished = true;
                            tZTop = LinInpolY(xs, ys, xe, ye, Ax);
                            break;
                        }
                        xs = xe;
                        ys = ye;
                    }
                }
            }
            return tZTop;
        }

        /// <summary>
        /// GeometryPointString version covering both cases: top selects the highest vertex Z at Ax,
        /// otherwise the lowest. The not-found value is -99999999.999 in both modes. Points must
        /// not be empty, because First and Last are called.
        /// </summary>
        public static double GetZTopOrBottomAtSurface(double Ax, GeometryPointString surfaceLine, bool top)
        {
            double tZTopOrBottom;
            int i;
            bool bFinished;
            double xs;
            double ys = 0.0;
            double xe, ye;
            tZTopOrBottom = -99999999.999;
            bFinished = false;
            if (surfaceLine==null)
            {
                return tZTopOrBottom;
            }
            xs = surfaceLine.Points.First().X;
            xe = surfaceLine.Points.Last().X;

            if ((Ax >= xs) && (Ax <= xe))
            {
                //Eerst Kijken naar verticalen
                for (i = 0; i < surfaceLine.Points.Count; i++)
                {
                    xs = surfaceLine.Points[i].X;
                    if (Math.Abs(Ax - xs) < 0.001)
                    {
                        if(top)
                        tZTopOrBottom = Math.Max(tZTopOrBottom, surfaceLine.Points[i].Z);
                        else
                        {
                        // In the bottom case the sentinel is too low for Math.Min, so the first
                        // matching vertex sets the value and only later ones are compared, with
                        // bFinished as the flag.
                        tZTopOrBottom = bFinished ? Math.Min(tZTopOrBottom, surfaceLine.Points[i].Z) : surfaceLine.Points[i].Z;
                        }
                        bFinished = true;
                    }
                }
                if (!bFinished)
                {
                    xs =surfaceLine.Points.First().X;
                    ys = surfaceLine.Points.First().Z;

                    for (i = 1; i < (surfaceLine.Points.Count); i++)
                    {
                        xe = surfaceLine.Points[i].X;
                        ye = surfaceLine.Points[i].Z;
                        if ((Ax >= xs) && (Ax <= xe))
                        {
                            bFinished = true;
                            tZTopOrBottom = LinInpolY(xs, ys, xe, ye, Ax);
                            break;
                        }
                        xs = xe;
                        ys = ye;
                    }
                }
            }
            return tZTopOrBottom;
        }

        /// <summary>
        /// Mirror of ZTopAtSurface returning the lowest vertex Z at Ax. +99999999.999 is the
        /// not-found value, so Math.Min replaces it at the first vertex hit. There is no null test
        /// here, so ASurface must be set.
        /// </summary>
        public static double ZBottomAtSurface(double Ax, TPoints[] ASurface)
        {
            double tZBot;
            int i;
            bool bFinished;
            var xs = 0.0;
            var ys = 0.0;
            double xe, ye;
            tZBot = +99999999.999;
            bFinished = false;
            xs = ASurface[ASurface.GetLowerBound(0)].XCoor;
            xe = ASurface[ASurface.GetUpperBound(0)].XCoor;
            if ((Ax >= xs) && (Ax <= xe))
            {
                //Eerst Kijken naar verticalen
                for (i = ASurface.GetLowerBound(0); i <= ASurface.GetUpperBound(0); i++)
                {
                    xs = ASurface[i].XCoor;
                    if (Math.Abs(Ax - xs) < 0.001)
                    {
                        bFinished = true;
                        tZBot = Math.Min(tZBot, ASurface[i].ZCoor);
                    }
                }
                if (!bFinished)
                {
                    xs = ASurface[ASurface.GetLowerBound(0)].XCoor;
                    ys = ASurface[ASurface.GetLowerBound(0)].ZCoor;
                    for (i = ASurface.GetLowerBound(0) + 1; i <= (ASurface.GetUpperBound(0)); i++)
                    {
                        xe = ASurface[i].XCoor;
                        ye = ASurface[i].ZCoor;
                        if (Ax >= xs && Ax <= xe)
                        {
                            bFinished = true;
                            tZBot = LinInpolY(xs, ys, xe, ye, Ax);
                            break;
                        }
                        xs = xe;
                        ys = ye;
                    }
                }
            }
            return tZBot;
        }


        /// <summary>
        /// Reports the first near-vertical segment (X difference below 0.0005): its X, its start Z
        /// and an end Z. Later vertical segments at the same X, contiguous or not, move the end Z
        /// to their end point; verticals at another X are ignored. Returns (false, 0, 0, 0) when
        /// there is none. Example: points (5,0),(5,-2),(5,-3) give (true, 5, 0, -3).
        /// </summary>
        public static  Tuple<bool, double, double, double> FindVertical(GeometryPointString surfaceLine)
        {
            bool verticalExists = false;
            double startOfVerticalX=0.0;
            double startOfVerticalZ=0.0;
            double endOfVerticalZ =0.0;

            for (int i = 0; i < surfaceLine.Points.Count -1; i++)
            {
                double x1 = surfaceLine.Points[i].X;
                double y1 = surfaceLine.Points[i].Z;
                double x2 = surfaceLine.Points[i+1].X;
                double y2 = surfaceLine.Points[i+1].Z;

                if (Math.Abs(x1 - x2) < 0.0005) // dan is lijn vertikaal
                {
                    if (verticalExists)
                    {
                        if (Math.Abs(startOfVerticalX - x2) < 0.0005)
                        {
                            endOfVerticalZ = y2;
                        }
                    }
                    else
                    {
                        verticalExists = true;
                        startOfVerticalX = x1;
                        startOfVerticalZ = y1;
                        endOfVerticalZ = y2;
                    }
                }
            }

            return new Tuple<bool, double, double, double>(verticalExists, startOfVerticalX, startOfVerticalZ, endOfVerticalZ);
        }
        /// <summary>
        /// Returns only the first near-vertical segment as a two-point string at its start X, or an
        /// empty string when there is none; later segments at the same X are not merged here.
        /// </summary>
        public static GeometryPointString FindVerticalLine(GeometryPointString surfaceLine)
        {
            GeometryPointString verticalLine = new GeometryPointString();

            for (int i = 0; i < surfaceLine.Points.Count - 1; i++)
            {
                double x1 = surfaceLine.Points[i].X;
                double y1 = surfaceLine.Points[i].Z;
                double x2 = surfaceLine.Points[i + 1].X;
                double y2 = surfaceLine.Points[i + 1].Z;

                if (Math.Abs(x1 - x2) < 0.0005) // dan is lijn vertikaal
                {
                        verticalLine.Points.Add(new GeometryPoint(x1, 0.0, y1));
                        verticalLine.Points.Add(new GeometryPoint(x1, 0.0, y2));
                        break;
                    }
                }         
            return verticalLine;
        }


        /// <summary>
        /// Z on the lower half of the circle at Ax: AZmid minus the vertical half-chord. At or
        /// beyond the circle's left or right extreme (squared half-chord ≤ 0.000001), the centre Z
        /// is returned. Example: centre (0,10), radius 5, Ax = 3 gives dzSquared 25 - 9 = 16, so Z
        /// = 6.
        /// </summary>
        public static double ZAtXOnCircle(double Ax, double Axmid, double AZmid, double ARadius)
        {
            double tZ;
            double dx;
            try
            {
                dx = Axmid - Ax;
                var dzSquared = (ARadius * ARadius) - (dx * dx);
                if (dzSquared <= 0.000001)
                {
                    tZ = AZmid;
                }
                else
                {
                    tZ = AZmid - Math.Sqrt(dzSquared);
                }
            }
            catch
            {
                tZ = AZmid;
            }
            return tZ;
        }

        public static void SwapDoubles(ref double ADouble1, ref double ADouble2)
        {
            double tempDouble;
            tempDouble = ADouble1;
            ADouble1 = ADouble2;
            ADouble2 = tempDouble;
        }

        /// <summary>
        /// Swaps two entries of one list by index; SortIntersectionPoints applies it to both lists
        /// to keep them aligned.
        /// </summary>
        public static void SwapDoubles(List<double> list, int index1, int index2)
        {
            double tempDouble = list[index1];
            list[index1] = list[index2];
            list[index2] = tempDouble;
        }

        /// <summary>
        /// Method checks if the given point (AX, AY ) lies inside of the object APolynome.
        /// </summary>
        public static bool InPolygon(PolyPoint[] APolynome, double AX, double AY)
        {
            // Angle-sum test: the direction from the test point to each vertex is taken with
            // Atan2, and the signed change between consecutive vertices is summed. Outside points
            // sum to about zero and inside points to about ±2π, so the threshold accepts either
            // orientation.
            bool retval;
            int i;
            bool Ready;
            double DX, DY, AbsDX, AbsDY, Angle_Fi_1, Angle_Fi_2, DeltaAngle, AngleSum;
            int n;
            retval = false;
            n = APolynome.GetUpperBound(0) + 1;
            // Fewer than three vertices are never inside.
            if (n > 2)
            {
                DX = APolynome[0].X - AX;
                DY = APolynome[0].Y - AY;
                AbsDX = Math.Abs(DX);
                AbsDY = Math.Abs(DY);
                // A point coinciding with a vertex counts as inside; the tolerance is so small
                // that this is effectively an exact match.
                if (AbsDX < 0.00000000000000000001 &&
                    AbsDY < 0.00000000000000000001)
                {
                    retval = true;
                }
                else
                {
                    Angle_Fi_1 = Math.Atan2(DY, DX);
                    AngleSum = 0.0;
                    Ready = false;
                    // Only steps between consecutive array entries are summed. The step from the
                    // last entry back to the first is not, so a full turn appears only when the
                    // last entry repeats the first.
                    for (i = 1; i < n && !Ready; i++)
                    {
                        DX = APolynome[i].X - AX;
                        DY = APolynome[i].Y - AY;
                        AbsDX = Math.Abs(DX);
                        AbsDY = Math.Abs(DY);
                        if (AbsDX < 0.00000000000000000001 &&
                            AbsDY < 0.00000000000000000001)
                        {
                            retval = true;
                            Ready = true;
                        }
                        Angle_Fi_2 = Math.Atan2(DY, DX);
                        DeltaAngle = Angle_Fi_2 - Angle_Fi_1;
                        // Wrapping each step into [-π, π] picks the smaller turn, so crossing the
                        // Atan2 branch cut does not add a spurious full turn.
                        if (DeltaAngle < -3.14159265358979)
                        {
                            DeltaAngle = DeltaAngle + 6.28318530717958; // Angle.Pi * 2
                        }
                        if (DeltaAngle > 3.14159265358979)
                        {
                            DeltaAngle = DeltaAngle - 6.28318530717958; // Angle.Pi * 2
                        }
                        AngleSum = AngleSum + DeltaAngle;
                        Angle_Fi_1 = Angle_Fi_2;
                    }
                    if (!Ready)
                    {
                        if (AngleSum > 5.96902604182061 || AngleSum < -5.96902604182061)
                        //2.0 * Angle.Pi - 0.3141593 OR // < 2.0 * Angle.Pi + 0.3141593
                        {
                            retval = true;
                        }
                        else
                        {
                            retval = false;
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Signed area as a trapezoid sum over consecutive points. No closing term from the last
        /// point to the first is added, so a ring must repeat its first point; counter-clockwise
        /// rings are positive. Example: (0,0),(1,0),(1,1),(0,1),(0,0) gives 1. Fewer than three
        /// points give 0.
        /// </summary>
        public static double DetermineArea(IList<TPoints> Points)
        {
            double Area = 0;
            if (Points.Count > 2)
            {
                for (int i = 1; i < Points.Count; i++)
                {
                    Area += (Points[i - 1].XCoor - Points[i].XCoor) * (Points[i - 1].ZCoor + Points[i].ZCoor) * 0.5;
                }
            }
            return Area;
        }

        /// <summary>
        /// Returns the zero-based index of the soil layer containing (AXCoor, AZCoor), or -1.
        /// Layers whose outer-loop bounding box contains the point are tested with a horizontal ray
        /// reaching 10 beyond that layer's maximum X, and an odd number of crossings with the loop
        /// means inside.
        /// </summary>
        public static int FindLayerNumberFromPoint(List<SoilLayer2D> ASoilLayers, double AXCoor,
            double AZCoor)
        {
            int iFindLayerNumberFromPoint = 0;
            var XIntersect = new List<double>();
            var ZIntersect = new List<double>();
            var LIntersectLayers = new List<int>();
            iFindLayerNumberFromPoint = -1;

            for (int i = 1; i <= ASoilLayers.Count; i++)
            {
                var layerMinX = ASoilLayers[i - 1].GeometrySurface.OuterLoop.GetMinX();
                var layerMaxX = ASoilLayers[i - 1].GeometrySurface.OuterLoop.GetMaxX();
                var layerMinZ = ASoilLayers[i - 1].GeometrySurface.OuterLoop.GetMinZ();
                var layerMaxZ = ASoilLayers[i - 1].GeometrySurface.OuterLoop.GetMaxZ();

                if (layerMinX <= AXCoor && layerMaxX >= AXCoor &&
                    layerMinZ <= AZCoor && layerMaxZ >= AZCoor)
                {
                    double prXstart = AXCoor;
                    double prZstart = AZCoor;
                    double prXEnd = layerMaxX + 10.0;
                    double prZEnd = AZCoor;

                    // Cleared per layer, because IntersectLineSoilArea only appends.
                    XIntersect.Clear();
                    ZIntersect.Clear();
                    IntersectLineSoilArea(ASoilLayers[i - 1], prXstart, prZstart, prXEnd, prZEnd, XIntersect, ZIntersect);
                    if (XIntersect.Count % 2 == 1)
                    {
                        LIntersectLayers.Add(i - 1);
                    }
                }
            }

            // A single candidate is returned as is. With several, such as a layer enclosed by
            // another, the smallest absolute outer-loop area wins, and on equal areas the earlier
            // layer stays.
            if (LIntersectLayers.Count == 1)
            {
                iFindLayerNumberFromPoint = LIntersectLayers[0];
            }

            if (LIntersectLayers.Count > 1)
            {
                double minArea = Math.Abs(DetermineArea(ASoilLayers[LIntersectLayers[0]].GeometrySurface.OuterLoop.Points));
                iFindLayerNumberFromPoint = LIntersectLayers[0];

                for (int i = 1; i < LIntersectLayers.Count; i++)
                {
                    if (minArea > Math.Abs(DetermineArea(ASoilLayers[LIntersectLayers[i]].GeometrySurface.OuterLoop.Points)))
                    {
                        minArea = Math.Abs(DetermineArea(ASoilLayers[LIntersectLayers[i]].GeometrySurface.OuterLoop.Points));
                        iFindLayerNumberFromPoint = LIntersectLayers[i];
                    }
                }
            }

            return iFindLayerNumberFromPoint;
        }

        /// <summary>
        /// Z from the first segment whose X range contains AXCoor, in either direction of travel,
        /// by linear interpolation. Returns 0 when no segment matches, which cannot be told apart
        /// from a real Z of 0.
        /// </summary>
        public static double GetZCoordinateSurfaceAtX(TPoints[] SurfaceLine, double AXCoor)
        {
            double retval = 0;
            for (int i = SurfaceLine.GetLowerBound(0) + 1; i <= SurfaceLine.GetUpperBound(0); i++)
            {
                if ((AXCoor >= SurfaceLine[i - 1].XCoor && AXCoor <= SurfaceLine[i].XCoor) ||
                    (AXCoor <= SurfaceLine[i - 1].XCoor && AXCoor >= SurfaceLine[i].XCoor))
                {
                    double xs = SurfaceLine[i - 1].XCoor;
                    double ys = SurfaceLine[i - 1].ZCoor;
                    double xe = SurfaceLine[i].XCoor;
                    double ye = SurfaceLine[i].ZCoor;
                    retval = LinInpolY(xs, ys, xe, ye, AXCoor);
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Moves (AXCoor, AZCoor) to an end point of the first segment whose X range contains
        /// AXCoor: a negative Asign picks the end with the smaller X, any other value the larger.
        /// AZCoor plays no part in the search, and nothing changes without a match. Example: points
        /// (0,0),(10,5),(20,5) and AXCoor 4 give (0,0) for Asign -1 and (10,5) for +1. With AXCoor
        /// 10 the first segment still matches, so +1 leaves the point at (10,5).
        /// </summary>
        public static void GetnextpointOnSurface(TPoints[] SurfaceLine, int Asign, ref double AXCoor, ref double AZCoor)

        {
            int i;
            double xz, yz, xe, ye;
            bool Larger;
            bool found = false;
            xz = AXCoor;
            yz = AZCoor;
            xe = AXCoor;
            ye = AZCoor;
            for (i = SurfaceLine.GetLowerBound(0) + 1; i <= SurfaceLine.GetUpperBound(0); i++)
            {
                if ((AXCoor >= SurfaceLine[i - 1].XCoor && AXCoor <= SurfaceLine[i].XCoor) ||
                    (AXCoor <= SurfaceLine[i - 1].XCoor && AXCoor >= SurfaceLine[i].XCoor))
                {
                    xz = SurfaceLine[i - 1].XCoor;
                    yz = SurfaceLine[i - 1].ZCoor;
                    xe = SurfaceLine[i].XCoor;
                    ye = SurfaceLine[i].ZCoor;
                    found = true;
                    break;
                }
            }
            if (found)
            {
                if (Asign < 0)
                {
                    Larger = xz <= xe;
                }
                else
                {
                    Larger = xz >= xe;
                }

                if (Larger)
                {
                    AXCoor = xz;
                    AZCoor = yz;
                }
                else
                {
                    AXCoor = xe;
                    AZCoor = ye;
                }

            }
        }

        /// <summary>
        /// Calculates the intersection points between a line and the outer loop of a soil area.
        /// </summary>
        public static void IntersectLineSoilArea(SoilLayer2D ASoilLayer,
            double XStart, double ZStart, double XEnd, double ZEnd, List<double> XIntersect, List<double> ZIntersect)
        {
            // Appends every crossing of the line with the edges between consecutive outer-loop
            // points, in loop order, and never clears the lists. No edge from the last loop point
            // back to the first is formed here. Edge ends are inclusive, so a line through a loop
            // vertex can be reported by both edges meeting there.
            double xs = 0.0;
            double zs = 0.0;
            var loopPoints = ASoilLayer.GeometrySurface.OuterLoop.Points;
            for (int i = 1; i < loopPoints.Count; i++)
            {
                double x1 = loopPoints[i - 1].X;
                double z1 = loopPoints[i - 1].Z;
                double x2 = loopPoints[i].X;
                double z2 = loopPoints[i].Z;
                if (IntersectLines(x1, z1, x2, z2, XStart, ZStart, XEnd, ZEnd, ref xs, ref zs))
                {
                    XIntersect.Add(xs);
                    ZIntersect.Add(zs);
                }
            }
        }

        /// <summary>
        /// Calculates intersection points between line and soil areas, the 
        /// intersection points are sorted by increasing x coordinates
        /// </summary>
        public static void IntersectLineSoilAreas(List<SoilLayer2D> ASoilLayers,
            double XStart, double ZStart, double XEnd, double ZEnd, List<double> XIntersect, List<double> ZIntersect)
        {
            // Collects crossings with every layer into the output lists, which keep any earlier
            // content, and sorts all of them by X. An edge shared by two layers is reported once
            // per layer; duplicates are not removed here.
            int AmtOfSoilLayers = 0;
            var ZTempIntersect = new List<double>();
            var XTempIntersect = new List<double>();
            AmtOfSoilLayers = ASoilLayers.Count;
            for (int i = 1; i <= AmtOfSoilLayers; i++)
              {
                XTempIntersect.Clear();
                ZTempIntersect.Clear();
                IntersectLineSoilArea(ASoilLayers[i-1], XStart, ZStart, XEnd, ZEnd, XTempIntersect, ZTempIntersect);
                    if (XTempIntersect.Count > 0 )
                    {
                        for (int ip = 0; ip < XTempIntersect.Count; ip++)
                        {
                            XIntersect.Add(XTempIntersect[ip]);
                            ZIntersect.Add(ZTempIntersect[ip]);
                        }
                    }
             }

            SortIntersectionPoints(ZIntersect, XIntersect);
        }

        /// <summary>
        /// Z of the PL line at AXCoor, for segments running toward increasing X. All segments are
        /// scanned without stopping, so where two match at a shared vertex the later one is used.
        /// Returns -999 when AXCoor lies outside the line.
        /// </summary>
        public static double FindIntersectionsWithPLLine(double AXCoor, TPoints[] APLLines)
        {

            double retval = -999;

            for (int i = APLLines.GetLowerBound(0); i < APLLines.GetUpperBound(0); i++)
            {
                if (AXCoor >= APLLines[i].XCoor && AXCoor <= APLLines[i + 1].XCoor)
                {
                    double xStart = APLLines[i].XCoor;
                    double zStart = APLLines[i].ZCoor;
                    double xEnd = APLLines[i + 1].XCoor;
                    double zEnd = APLLines[i + 1].ZCoor;

                    retval = LinInpolY(xStart, zStart, xEnd, zEnd, AXCoor);
                }
            }

            return retval;
        }

        /// <summary>
        /// Collects one Z for each waterline segment whose X range contains AXCoor, in either
        /// direction. ZCoors stays null and ANIntersections 0 when nothing matches. A vertex at
        /// AXCoor counts for both adjacent segments. Example: waterline (0,1),(10,1),(10,3),(20,3)
        /// at AXCoor 10 yields 1, then 2 from the vertical segment (LinInpolY averages its end Z
        /// values), then 3.
        /// </summary>
        public static void FindIntersectionsWithWaterline(double AXCoor, TPoints[] AWaterline,
            ref int ANIntersections, ref double[] ZCoors)
        {

            ANIntersections = 0;
            ZCoors = null;

            for (int i = AWaterline.GetLowerBound(0); i < AWaterline.GetUpperBound(0); i++)
            {
                double xMin = Math.Min(AWaterline[i].XCoor, AWaterline[i + 1].XCoor);
                double xMax = Math.Max(AWaterline[i].XCoor, AWaterline[i + 1].XCoor);

                if (AXCoor >= xMin && AXCoor <= xMax)
                {
                    ANIntersections++;

                    // Array.Resize on a null array creates a new one of the requested length, so
                    // the first hit needs no separate allocation.
                    Array.Resize(ref ZCoors, ANIntersections);
                    ZCoors[ANIntersections - 1] = LinInpolY(AWaterline[i].XCoor, AWaterline[i].ZCoor,
                        AWaterline[i + 1].XCoor, AWaterline[i + 1].ZCoor, AXCoor);
                }
            }

        }

        /// <summary>
        /// All intersection points between circle defined by xCenterPoint, zCenterPoint, radius and surfaceline.
        /// </summary>
        public static List<GeometryPoint> GetUniqueIntersectionPoints(double xCenterPoint, double zCenterPoint,
            double radius, GeometryPointString surfaceLine)
        {
            // Runs each surface segment separately through
            // GetIntersectionPointLineSegmentSlipcircle and concatenates the results in surface
            // order. No duplicate filtering happens here: a hit exactly at a shared vertex lies
            // within the tolerance of both neighbouring segments and may be added once for each.
            var intersectionPoints = new List<GeometryPoint>();
            for (int i = 1; i < surfaceLine.Points.Count; i++)
            {
                var circle = new Circle
                {
                    Xcentre = xCenterPoint,
                    Zcentre = zCenterPoint,
                    Radius = radius
                };
                var lineStringSegment = new GeometryPointString();

                lineStringSegment.Points.Add(new GeometryPoint(surfaceLine.Points[i - 1].X, 0.0, surfaceLine.Points[i - 1].Z));
                lineStringSegment.Points.Add(new GeometryPoint(surfaceLine.Points[i].X, 0.0, surfaceLine.Points[i].Z));
                var intersections = GetIntersectionPointLineSegmentSlipcircle(circle, lineStringSegment);

                foreach (var intersection in intersections)
                {
                    intersectionPoints.Add(intersection);
                }
            }

            return intersectionPoints;
        }

        /// <summary>
        /// Method determines the intersection points between a circle and the line segment given by the first two points of gString.
        /// </summary>
        internal static List<GeometryPoint> GetIntersectionPointLineSegmentSlipcircle(Circle circle, GeometryPointString gString)
        {
            double xMi = circle.Xcentre; 
            double yMi = circle.Zcentre;   
            double ri = circle.Radius;
            double x1 = gString.Points[0].X;
            double z1 = gString.Points[0].Z;
            double x2 = gString.Points[1].X;
            double z2 = gString.Points[1].Z;

            var intersectionPoints = new List<GeometryPoint>();

            // Quick rejection before solving: the segment lies wholly left or right of the
            // circle's X extent, or both ends are below its lowest point. The X part treats x1 as
            // the left end.
            if (x2 < (xMi - ri) || x1 > (xMi + ri) || (z1 < (yMi - ri) && z2 < (yMi - ri)))
            {
                return intersectionPoints;
            }
            else
            {
                var result = GetIntersectionPointsCircleAndline(circle, gString);

                // The two hits are reversed relative to GetIntersectionPointsCircleAndline, so the
                // one nearer the segment's first point comes first.
                if (result.Points.Count > 1)
                {
                    intersectionPoints.Add(result.Points[1]);
                    intersectionPoints.Add(result.Points[0]);
                }
                else if (result.Points.Count > 0)
                {
                    intersectionPoints.Add(result.Points[0]);
                }
            }

            return intersectionPoints;

        }

        /// <summary>
        /// Determines the area of a list of points, clockwise is negative, counter clockwise is positive.
        /// </summary>
        private static double DetermineArea(IList<GeometryPoint> geometryPoints)
        {
            // Same trapezoid sum and sign rule as the TPoints overload, for GeometryPoint lists.
            double area = 0;
            if (geometryPoints.Count > 2)
            {
                for (int i = 1; i < geometryPoints.Count; i++)
                {
                    area += (geometryPoints[i - 1].X - geometryPoints[i].X) * (geometryPoints[i - 1].Z + geometryPoints[i].Z) * 0.5;
                }
            }
            return area;
        }
        #endregion
    }
}
