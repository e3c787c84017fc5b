// Stand-in for the maker's Quarovan.Geotechnics library: how the dilatancy angle follows the friction angle.
namespace Quarovan.Geotechnics
{
    public enum DilatancyType
    {
        Normal,
        Zero,
        Inverse
    }
}
