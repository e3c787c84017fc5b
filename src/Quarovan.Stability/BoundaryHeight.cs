namespace Quarovan.Stability
{
    /// <summary>
    /// A level of a tangent line.
    /// </summary>
    public class BoundaryHeight
    {
        public double Height { get; set; }
    }
}
