// Stand-in for the maker's Quarovan.Geotechnics library: the hydraulic conditions of a location.
namespace Quarovan.Geotechnics.WaternetCreator
{
    public class Location
    {
        public double WaterLevelRiver { get; set; } = double.NaN;
    }
}
