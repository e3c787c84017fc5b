namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Structure for storing coordinate points.
    /// </summary>
    public struct TPoints
    {
        /// <summary>
        /// The X coordinate.
        /// </summary>
        public double XCoor;

        /// <summary>
        /// The Z coordinate.
        /// </summary>
        public double ZCoor;

        /// <summary>
        /// Constructor for TPoints.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="z">The Z coordinate.</param>
        public TPoints(double x, double z)
        {
            // Being a struct, default(TPoints) and new TPoints() skip this constructor and leave
            // both coordinates at zero.
            XCoor = x;
            ZCoor = z;
        }
    }
}
