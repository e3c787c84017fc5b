using System.Collections.Generic;

namespace Quarovan.Stability
{
    /// <summary>
    /// The tangent lines of the slip circles: TangentLineNumber levels from TangentLineZTop down to
    /// TangentLineZBottom, or, when automatic at boundaries, the layer boundaries in between.
    /// The levels themselves are filled in BoundaryHeights by RTOCalculationgrid.
    /// </summary>
    public class SlipCircleTangentLine
    {
        public double TangentLineZTop { get; set; }

        public double TangentLineZBottom { get; set; }

        public int TangentLineNumber { get; set; }

        public bool AutomaticAtBoundaries { get; set; }

        public List<BoundaryHeight> BoundaryHeights { get; } = new List<BoundaryHeight>();

        public bool IsAutomaticAtBoundaries()
        {
            return AutomaticAtBoundaries;
        }
    }
}
