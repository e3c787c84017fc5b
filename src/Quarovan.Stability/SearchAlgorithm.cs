namespace Quarovan.Stability
{
    /// <summary>
    /// The search for the slip surface with the lowest factor of safety; ControlRoom is the grid of centres and tangent lines.
    /// </summary>
    public enum SearchAlgorithm
    {
        GeneticAlgorithm,
        ControlRoom,
        LocalMinimization,
        ControlAndLocalMinimization
    }
}
