// Stand-in for the maker's Quarovan.Mathematics library: a genetic minimisation of
// IExtremeCalculation.ComputeExtremeResult over genes Min + Inc * u, u in [0, 1].
// Tournament selection, blend cross-over, mutation and elitism, with a fixed seed so runs repeat.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quarovan.Mathematics
{
    public class GeneticAlgorithm
    {
        private readonly Dictionary<int, TBounds> bounds = new Dictionary<int, TBounds>();

        public GeneticAlgorithmOptions GeneticAlgorithmOptions { get; set; } = new GeneticAlgorithmOptions();

        public int GenomeCount { get; set; }

        public IExtremeCalculation GeneticCalculation { get; set; }

        public InitializePopulationMethod InitializePopulationMethod { get; set; }

        public RandomFrequency CrossOverRandomFrequency { get; set; }

        public RandomFrequency MutationRandomFrequency { get; set; }

        public void SetBounds(int index, TBounds bounds)
        {
            this.bounds[index] = bounds;
        }

        public void Calculation()
        {
            var options = GeneticAlgorithmOptions ?? new GeneticAlgorithmOptions();
            var random = new Random(options.Seed);
            int size = Math.Max(2, options.PopulationCount);

            var population = new List<double[]>();
            for (int i = 0; i < size; i++)
            {
                population.Add(Enumerable.Range(0, GenomeCount).Select(g => random.NextDouble()).ToArray());
            }
            var fitness = population.Select(Evaluate).ToList();

            for (int generation = 1; generation < options.GenerationCount; generation++)
            {
                var order = Enumerable.Range(0, size).OrderBy(i => fitness[i]).ToList();
                var next = order.Take(Math.Min(options.EliteCount, size)).Select(i => population[i]).ToList();
                var nextFitness = order.Take(next.Count).Select(i => fitness[i]).ToList();
                while (next.Count < size)
                {
                    double[] first = population[Tournament(random, fitness)];
                    double[] second = population[Tournament(random, fitness)];
                    var child = new double[GenomeCount];
                    for (int g = 0; g < GenomeCount; g++)
                    {
                        double share = random.NextDouble() * 1.5 - 0.25;
                        child[g] = share * first[g] + (1 - share) * second[g];
                        if (random.NextDouble() < options.MutationRate)
                        {
                            child[g] += (random.NextDouble() - 0.5) * 0.5;
                        }
                        child[g] = Math.Min(1, Math.Max(0, child[g]));
                    }
                    next.Add(child);
                    nextFitness.Add(Evaluate(child));
                }
                population = next;
                fitness = nextFitness;
            }
        }

        private static int Tournament(Random random, List<double> fitness)
        {
            int first = random.Next(fitness.Count);
            int second = random.Next(fitness.Count);
            return fitness[first] <= fitness[second] ? first : second;
        }

        /// <summary>
        /// Hands the genes to the calculation in a fresh array and takes back what it wrote into it.
        /// </summary>
        private double Evaluate(double[] genes)
        {
            var genome = new double[GenomeCount];
            for (int g = 0; g < GenomeCount; g++)
            {
                genome[g] = bounds[g].Min + bounds[g].Inc * genes[g];
            }
            double result = GeneticCalculation.ComputeExtremeResult(genome);
            for (int g = 0; g < GenomeCount; g++)
            {
                if (Math.Abs(bounds[g].Inc) > 0)
                {
                    genes[g] = Math.Min(1, Math.Max(0, (genome[g] - bounds[g].Min) / bounds[g].Inc));
                }
            }
            return result;
        }
    }
}
