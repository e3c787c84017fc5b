using System.Collections.Generic;
using Quarovan.Geometry;

namespace Quarovan.Stability
{
    /// <summary>
    /// A slip surface, cut into slices, with its entry and exit point and its factor of safety.
    /// </summary>
    public class SlidingCurve
    {
        public List<Slice> Slices { get; } = new List<Slice>();

        public GeometryPoint LeftPoint { get; set; }

        public GeometryPoint RightPoint { get; set; }

        public double SafetyFactor { get; set; }

        public double MaximumSliceWidth { get; set; }

        /// <summary>
        /// Determines the indices of the slices that bound the parts of the curve.
        /// </summary>
        public virtual void SetSliceIndices()
        {
        }

        /// <summary>
        /// Every index must lie inside Slices or the list indexer throws; repeated indices only set
        /// the same value again.
        /// </summary>
        public void UpdateCohesionInSlices(double newCohesion, List<int> cohesionList)
        {
            foreach (int index in cohesionList)
            {
                Slices[index].Cohesion = newCohesion;
            }
        }

        /// <summary>
        /// Phi is in degrees; the uplift calculation converts it with π/180.
        /// </summary>
        public void UpdatePhiInSlices(double newPhi, List<int> phiList)
        {
            foreach (int index in phiList)
            {
                Slices[index].Phi = newPhi;
            }
        }
    }
}
