namespace Quarovan.Stability
{
    /// <summary>
    /// A grid of circle centres: its extent and the number of intervals in each direction.
    /// </summary>
    public class SlipCircleGrid
    {
        public double GridXLeft { get; set; }

        public double GridXRight { get; set; }

        public double GridZBottom { get; set; }

        public double GridZTop { get; set; }

        public int XIntervalNumber { get; set; }

        public int ZIntervalNumber { get; set; }
    }
}
