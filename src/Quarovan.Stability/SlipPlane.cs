using Quarovan.Geometry;

namespace Quarovan.Stability
{
    /// <summary>
    /// A bounding slip plane of the Spencer search, from entry point to exit point.
    /// </summary>
    public class SlipPlane : GeometryPointString
    {
    }
}
