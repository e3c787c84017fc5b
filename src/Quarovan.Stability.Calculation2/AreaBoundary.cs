/*
 * Holds a boundary's left and right values plus a stored angle, which GetAngle returns scaled by
 * Constants.CDegree.
 */
namespace Quarovan.Stability.Calculation2
{
    internal class AreaBoundary
    {
        //----------------------------------------------------------------------
        #region Properties

        public double LeftValue { get; set; }
        public double RightValue { get; set; }

        public double AtanAngle { get; set; }

        #endregion Properties

        //----------------------------------------------------------------------
        #region Methods

        public double GetAngle()
        {
            // Computed on each call, so later changes to AtanAngle show up with no cached value to
            // refresh.
            return AtanAngle * Constants.CDegree;
        }

        #endregion Methods

    }
}
