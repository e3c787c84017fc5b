/*
 * Rejects a sliding curve when the bottom segment of any slice intersects any forbidden line. Only
 * the first two points of each forbidden line are used, so each line needs at least two points.
 * Slice corners give the level as Y, while the line points give it as Z. The check needs no filled
 * slices.
 */
using System.Collections.Generic;
using Quarovan.Geometry;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// A slip surface is not valid when the bottom of any of its slices crosses a forbidden line.
    /// </summary>
    public class IntersectsForbiddenLineValidation : ISlidingCurveValidator
    {
        private readonly List<GeometryPointString> forbiddenLines;

        public IntersectsForbiddenLineValidation(List<GeometryPointString> forbiddenLines)
        {
            this.forbiddenLines = forbiddenLines;
        }

        public bool IsValid(SlidingCurve slidingCurve)
        {
            // These variables only receive the intersection point that the ref parameters demand;
            // the result uses just the yes-or-no answer.
            double x = 0;
            double z = 0;
            foreach (GeometryPointString line in forbiddenLines)
            {
                foreach (Slice slice in slidingCurve.Slices)
                {
                    if (MStabDatafunctions.IntersectLines(slice.BottomLeft.X, slice.BottomLeft.Y, slice.BottomRight.X, slice.BottomRight.Y,
                                                          line.Points[0].X, line.Points[0].Z, line.Points[1].X, line.Points[1].Z, ref x, ref z))
                    {
                        return false;
                    }
                }
            }
            // With no forbidden lines, or with a curve that has no slices, every curve is valid.
            return true;
        }

        public bool SlicesMustBeFilled()
        {
            return false;
        }
    }
}
