using Quarovan.Geotechnics.Soils;

namespace Quarovan.Stability.Calculation2
{
    /// <summary>
    /// Fills the levels (BoundaryHeights) of the Bishop and the Uplift-Van tangent lines.
    /// </summary>
    public class RTOCalculationgrid
    {
        private readonly SoilProfile2D soilProfile;

        public RTOCalculationgrid(StabilityModel stabilityModel)
        {
            soilProfile = stabilityModel.SoilProfile;
        }

        public void CreateGrid(StabilityModel stabilityModel)
        {
            SlipCircleGrid bishopGrid = stabilityModel.SlipCircle.SlipCircleGrid;
            FillBoundaryHeights(stabilityModel.SlipCircle.SlipCircleTangentLine, GridMiddle(bishopGrid));

            SlipPlaneUpliftVan upliftVan = stabilityModel.SlipPlaneUpliftVan;
            FillBoundaryHeights(upliftVan.SlipPlaneTangentLine,
                                0.5 * (GridMiddle(upliftVan.SlipPlaneLeftGrid) + GridMiddle(upliftVan.SlipPlaneRightGrid)));
        }

        private static double GridMiddle(SlipCircleGrid grid)
        {
            return 0.5 * (grid.GridXLeft + grid.GridXRight);
        }

        /// <summary>
        /// Automatic at boundaries: the layer tops at x between the bottom and the top of the tangent line;
        /// else TangentLineNumber levels from the top down to the bottom.
        /// </summary>
        private void FillBoundaryHeights(SlipCircleTangentLine tangentLine, double x)
        {
            tangentLine.BoundaryHeights.Clear();
            if (tangentLine.IsAutomaticAtBoundaries())
            {
                foreach (SoilLayer1D layer in soilProfile.GetSoilProfile1D(x).Layers)
                {
                    if (layer.TopLevel >= tangentLine.TangentLineZBottom && layer.TopLevel <= tangentLine.TangentLineZTop)
                    {
                        tangentLine.BoundaryHeights.Add(new BoundaryHeight { Height = layer.TopLevel });
                    }
                }
                return;
            }
            double step = tangentLine.TangentLineNumber > 1
                ? (tangentLine.TangentLineZTop - tangentLine.TangentLineZBottom) / (tangentLine.TangentLineNumber - 1)
                : 0;
            for (int i = 0; i < tangentLine.TangentLineNumber; i++)
            {
                tangentLine.BoundaryHeights.Add(new BoundaryHeight { Height = tangentLine.TangentLineZTop - i * step });
            }
        }
    }
}
