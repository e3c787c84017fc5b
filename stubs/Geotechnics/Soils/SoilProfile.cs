// Stand-in for the maker's Quarovan.Geotechnics library: soil profiles in one (a vertical) and two dimensions.
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;

namespace Quarovan.Geotechnics.Soils
{
    public class PreConsolidationStress
    {
        public double X { get; set; }

        public double Z { get; set; }

        public double StressValue { get; set; }
    }

    public class SoilProfile
    {
        public List<PreConsolidationStress> PreconsolidationStresses { get; } = new List<PreConsolidationStress>();
    }

    public class SoilLayer1D
    {
        public double TopLevel { get; set; }

        public double BottomLevel { get; set; }

        public Soil Soil { get; set; }

        public bool IsAquifer { get; set; }
    }

    public class SoilProfile1D
    {
        public List<SoilLayer1D> Layers { get; } = new List<SoilLayer1D>();

        public int LayerCount
        {
            get { return Layers.Count; }
        }

        public double TopLevel
        {
            get { return Layers[0].TopLevel; }
        }

        public List<SoilLayer1D> GetAquiferLayers()
        {
            return Layers.Where(l => l.IsAquifer).ToList();
        }

        public double GetTopLevelOfHighestAquifer()
        {
            var aquifer = Layers.FirstOrDefault(l => l.IsAquifer);
            return aquifer != null ? aquifer.TopLevel : double.NaN;
        }
    }

    public class SoilLayer2D
    {
        public GeometrySurface GeometrySurface { get; } = new GeometrySurface();

        public Soil Soil { get; set; }

        public bool IsAquifer { get; set; }
    }

    public class SoilProfile2D : SoilProfile
    {
        public List<SoilLayer2D> Surfaces { get; } = new List<SoilLayer2D>();

        private const double sideOffset = 1e-6;

        /// <summary>
        /// The layers that the vertical at x crosses, top down: a layer over each stretch where the vertical runs
        /// through its inside, seen just right of x (just left of it at the right end of the geometry), so that of
        /// two layers that meet along the vertical only one counts; a layer that only touches it is left out.
        /// </summary>
        public SoilProfile1D GetSoilProfile1D(double x)
        {
            SoilProfile1D profile = GetSoilProfile1D(x, x + sideOffset);
            return profile.LayerCount > 0 ? profile : GetSoilProfile1D(x, x - sideOffset);
        }

        private SoilProfile1D GetSoilProfile1D(double x, double xInside)
        {
            var profile = new SoilProfile1D();
            foreach (var layer in Surfaces)
            {
                var levels = layer.GeometrySurface.OuterLoop.GetAllZatXForSurface(x);
                levels.Sort((a, b) => b.CompareTo(a));
                for (int i = 1; i < levels.Count; i++)
                {
                    if (Contains(layer, xInside, (levels[i - 1] + levels[i]) / 2))
                    {
                        profile.Layers.Add(new SoilLayer1D { TopLevel = levels[i - 1], BottomLevel = levels[i], Soil = layer.Soil, IsAquifer = layer.IsAquifer });
                    }
                }
            }
            profile.Layers.Sort((a, b) => b.TopLevel.CompareTo(a.TopLevel));
            return profile;
        }

        public SoilLayer2D GetSoilLayer(GeometryPoint point)
        {
            return Surfaces.FirstOrDefault(layer => Contains(layer, point.X, point.Z));
        }

        /// <summary>
        /// Whether (x, z) lies inside the outline of the layer (crossings of a ray towards larger x).
        /// </summary>
        private static bool Contains(SoilLayer2D layer, double x, double z)
        {
            var points = layer.GeometrySurface.OuterLoop.Points;
            bool inside = false;
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                if ((points[i].Z > z) != (points[j].Z > z) &&
                    x < points[j].X + (z - points[j].Z) / (points[i].Z - points[j].Z) * (points[i].X - points[j].X))
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
