// Stand-in for the maker's Quarovan.Mathematics library: the settings of the genetic search.
namespace Quarovan.Mathematics
{
    public enum InitializePopulationMethod
    {
        NewValues
    }

    public enum RandomFrequency
    {
        Integer
    }

    public class GeneticAlgorithmOptions
    {
        public int PopulationCount { get; set; } = 40;

        public int GenerationCount { get; set; } = 40;

        public int EliteCount { get; set; } = 2;

        public double MutationRate { get; set; } = 0.2;

        public int Seed { get; set; } = 1;
    }
}
