// Stand-in for the maker's Quarovan.Geotechnics library: the phreatic line, waternet lines with their head lines,
// and the pore pressures they give.
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;

namespace Quarovan.Geotechnics
{
    public class HeadLine : GeometryPointString
    {
    }

    public class WaternetLine : GeometryPointString
    {
        public string Name { get; set; }

        public HeadLine HeadLine { get; set; }
    }

    public class GeotechnicsData
    {
        public Waternet CurrentWaternet { get; set; } = new Waternet();
    }

    public class Waternet
    {
        public class IntersectWaterLine
        {
            public double Z { get; set; }
        }

        public GeometryPointString PhreaticLine { get; set; }

        public List<WaternetLine> WaternetLineList { get; } = new List<WaternetLine>();

        public List<HeadLine> HeadLineList { get; } = new List<HeadLine>();

        public double UnitWeight { get; set; } = 9.81;

        /// <summary>
        /// The levels of the waternet lines at x.
        /// </summary>
        public List<IntersectWaterLine> IntersectListOnlyWaterlines(double x)
        {
            return LinesAt(x).Select(l => new IntersectWaterLine { Z = l.GetZAtX(x) }).ToList();
        }

        /// <summary>
        /// The pore pressure at (x, z): from the head line of the nearest waternet line above the point, else from the
        /// phreatic line; never below zero and zero above zLimit. With top, a waternet line exactly at z counts as above.
        /// </summary>
        public double GetPorePressure(double x, double z, double zLimit, bool top)
        {
            if (z > zLimit)
            {
                return 0;
            }
            var above = LinesAt(x).Where(l => l.HeadLine != null && (l.GetZAtX(x) > z + 1e-9 || (top && l.GetZAtX(x) >= z - 1e-9)))
                                  .OrderBy(l => l.GetZAtX(x)).FirstOrDefault();
            GeometryPointString head = above != null ? above.HeadLine : PhreaticLine;
            if (head == null)
            {
                return 0;
            }
            return Math.Max(0, UnitWeight * (head.GetZAtX(x) - z));
        }

        private IEnumerable<WaternetLine> LinesAt(double x)
        {
            return WaternetLineList.Where(l => l.Points.Count > 1 && x >= l.GetMinX() && x <= l.GetMaxX());
        }
    }
}
