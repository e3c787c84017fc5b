/*
 * Data holder for a circle: centre in the X–Z plane, radius, and X values of its left and right
 * sides.
 */
namespace Quarovan.Stability.Calculation2
{
    public class Circle
    {
        //----------------------------------------------------------------------
        #region Properties

        public double Xcentre { get; set; }
        public double Zcentre { get; set; }
        public double Radius { get; set; }
        public double XleftSide { get; set; }
        public double XrightSide { get; set; }
        #endregion
    }
}
