/*
 * A bounded local minimiser over ParameterCount doubles. The caller sets ParameterCount, calls
 * SetBounds for each index (which resets that start value to the middle of its range), may then
 * overwrite Parameters with a better start, assigns LevenbergMarquardtCalculation, and finally
 * calls Calculation. Each iteration takes finite-difference derivatives at the current point,
 * solves a damped Newton system in Step, and accepts the trial only if it lowers the value, with
 * lambda rising on failure and falling on success. The accepted point is left in Parameters.
 */
using System;
using Quarovan.Mathematics;

namespace Quarovan.Stability.Calculation2.Levenberg
{
    /// <summary>
    /// Minimises LevenbergMarquardtCalculation.ComputeExtremeResult by damped Newton (Levenberg-Marquardt) steps,
    /// with the gradient and the Hessian from finite differences; the parameters stay within their bounds.
    /// </summary>
    public class LevenbergMarquardtExtreme
    {
        /// <summary>
        /// Both arrays start empty and ParameterCount resizes them together, so bounds[i] always
        /// exists for every parameter index.
        /// </summary>
        private TBounds[] bounds = new TBounds[0];
        private double[] parameters = new double[0];

        public LevenbergMarquardtExtreme()
        {
            LevenbergMarquardtOptions = new LevenbergMarquardtOptions();
        }

        #region Properties

        public IExtremeCalculation LevenbergMarquardtCalculation { get; set; }

        public int ParameterCount
        {
            get { return parameters.Length; }
            // Array.Resize keeps the existing entries below the new length and zero-fills any new
            // ones, so SetBounds must follow.
            set
            {
                Array.Resize(ref parameters, value);
                Array.Resize(ref bounds, value);
            }
        }

        public int VariableCount { get; set; }

        public int IterationCount { get; set; }

        public double Shift { get; set; }

        public double DriftGrant { get; set; }

        public double LambdaLower { get; set; }

        public double LambdaUpper { get; set; }

        public double LambdaBoost { get; set; }

        /// <summary>
        /// The start point of the search, and its result after Calculation.
        /// </summary>
        public double[] Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Only copies the values, so later changes to the options object do not reach the search.
        /// The constructor applies the defaults: 100 iterations, Shift 0.01, DriftGrant 0.01,
        /// lambda from 1 to 4096, boost 4.
        /// </summary>
        public LevenbergMarquardtOptions LevenbergMarquardtOptions
        {
            set
            {
                IterationCount = value.IterationCount;
                Shift = value.Shift;
                DriftGrant = value.DriftGrant;
                LambdaLower = value.LambdaLower;
                LambdaUpper = value.LambdaUpper;
                LambdaBoost = value.LambdaBoost;
            }
        }

        #endregion

        /// <summary>
        /// Sets the range of a parameter and starts it in the middle.
        /// </summary>
        public void SetBounds(int index, TBounds bounds)
        {
            this.bounds[index] = bounds;
            // The range is Min to Min + Inc. For example, a grid from 34 to 46 gives Min 34 and
            // Inc 12, so the start value is 40.
            parameters[index] = bounds.Min + 0.5 * bounds.Inc;
        }

        public void Calculation()
        {
            int count = ParameterCount;
            // The start point is evaluated once; after that, value changes only when a trial beats
            // it.
            double value = Evaluate(parameters);
            double lambda = LambdaLower;
            // The inner loop multiplies lambda by the boost on each failure. With the defaults,
            // trials at lambda 1, 4, 16, 64, 256, 1024 and 4096 can all fail; lambda then becomes
            // 16384, which exceeds the upper limit and ends both loops.
            for (int iteration = 0; iteration < IterationCount && lambda <= LambdaUpper; iteration++)
            {
                double[] gradient;
                double[][] hessian;
                DetermineDerivatives(value, out gradient, out hessian);

                bool improved = false;
                while (!improved && lambda <= LambdaUpper)
                {
                    double[] trial = Step(gradient, hessian, lambda);
                    // When Step returns null, the trial counts as a failure through
                    // double.MaxValue.
                    double trialValue = trial != null ? Evaluate(trial) : double.MaxValue;
                    if (trialValue < value)
                    {
                        improved = true;
                        double gain = value - trialValue;
                        value = trialValue;
                        Array.Copy(trial, parameters, count);
                        // After a success, the damping is divided by the boost but never drops
                        // below LambdaLower.
                        lambda = Math.Max(LambdaLower, lambda / LambdaBoost);
                        // The accepted point is already stored before this check. For example, a
                        // drop from 1.234 to 1.228 gains 0.006, which is below 0.01, so the search
                        // ends.
                        if (gain < DriftGrant)
                        {
                            return;
                        }
                    }
                    else
                    {
                        lambda *= LambdaBoost;
                    }
                }
            }
        }

        /// <summary>
        /// Solves (H + lambda diag(H)) dp = -g and returns the parameters moved by dp, kept within their bounds;
        /// null when there is no finite step.
        /// </summary>
        private double[] Step(double[] gradient, double[][] hessian, double lambda)
        {
            int count = ParameterCount;
            var source = new TMatrix();
            source.SetDimensions(count, count);
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < count; j++)
                {
                    source[i, j] = hessian[i][j];
                }
                // The diagonal gets lambda times its own magnitude, floored at 1e-10, so even a
                // zero curvature receives some damping. A larger lambda gives a shorter step that
                // leans toward the negative gradient.
                source[i, i] += lambda * Math.Max(Math.Abs(hessian[i][i]), 1e-10);
                source.Vector[i] = -gradient[i];
            }
            var solver = new TMatrix();
            solver.SetDimensions(count, count);
            try
            {
                // The right-hand side, -gradient, is held in source.Vector, and the solution is
                // read from solver.Vector. Any EDMatrixError turns into "no step".
                solver.Decomposition(source);
                solver.ImprovedSolver(source);
            }
            catch (EDMatrixError)
            {
                return null;
            }

            var trial = new double[count];
            for (int i = 0; i < count; i++)
            {
                if (!double.IsFinite(solver.Vector[i]))
                {
                    return null;
                }
                // Each trial value is clamped to [Min, Min + Inc]. For example, Min 34, Inc 12, a
                // parameter of 44 and a step of +5 give 46.
                trial[i] = Math.Min(bounds[i].Min + bounds[i].Inc, Math.Max(bounds[i].Min, parameters[i] + solver.Vector[i]));
            }
            return trial;
        }

        /// <summary>
        /// Central differences around the parameters, with the differences of a parameter at a bound taken just
        /// inside it, so that every point evaluated lies within the bounds.
        /// </summary>
        private void DetermineDerivatives(double value, out double[] gradient, out double[][] hessian)
        {
            int count = ParameterCount;
            gradient = new double[count];
            hessian = ArraySupport.CreateJaggedArray(count, count);
            var steps = new double[count];
            var centre = (double[])parameters.Clone();
            for (int i = 0; i < count; i++)
            {
                // The difference step is Shift times the parameter's range, e.g. 0.01 · 12 = 0.12.
                // The centre is clamped to [Min + step, Min + Inc − step]: a parameter at 46 gets
                // centre 45.88 and probes at 45.76 and 46.
                steps[i] = Shift * bounds[i].Inc;
                centre[i] = Math.Min(bounds[i].Min + bounds[i].Inc - steps[i], Math.Max(bounds[i].Min + steps[i], parameters[i]));
                // The middle value is reused when the centre equals the parameter; otherwise it
                // costs one more evaluation.
                double middle = centre[i] == parameters[i] ? value : Evaluate(Shifted(centre, i, 0));
                double plus = Evaluate(Shifted(centre, i, steps[i]));
                double minus = Evaluate(Shifted(centre, i, -steps[i]));
                gradient[i] = (plus - minus) / (2 * steps[i]);
                hessian[i][i] = (plus - 2 * middle + minus) / (steps[i] * steps[i]);
            }
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    // Each pair of parameters costs four evaluations. With 5 parameters that is 10
                    // · 4 = 40, plus 10 to 15 from the first loop, so 50 to 55 evaluations per
                    // iteration.
                    double mixed = Evaluate(Shifted(centre, i, steps[i], j, steps[j])) - Evaluate(Shifted(centre, i, steps[i], j, -steps[j]))
                                   - Evaluate(Shifted(centre, i, -steps[i], j, steps[j])) + Evaluate(Shifted(centre, i, -steps[i], j, -steps[j]));
                    hessian[i][j] = mixed / (4 * steps[i] * steps[j]);
                    hessian[j][i] = hessian[i][j];
                }
            }
        }

        /// <summary>
        /// The parameters with parameter index (and otherIndex) moved from the centre by the step.
        /// </summary>
        private double[] Shifted(double[] centre, int index, double step, int otherIndex = -1, double otherStep = 0)
        {
            // Starts from the parameters rather than the centre, so only the named indices are
            // moved to their centre-based values; every other parameter keeps its current value.
            var point = (double[])parameters.Clone();
            point[index] = centre[index] + step;
            if (otherIndex >= 0)
            {
                point[otherIndex] = centre[otherIndex] + otherStep;
            }
            return point;
        }

        /// <summary>
        /// Hands the point to the calculation in a fresh array and takes back what it wrote into it.
        /// </summary>
        private double Evaluate(double[] point)
        {
            // Whatever the calculation writes into its array is copied back into point. For a
            // trial that is then accepted, those values end up in Parameters.
            var genome = (double[])point.Clone();
            double result = LevenbergMarquardtCalculation.ComputeExtremeResult(genome);
            Array.Copy(genome, point, point.Length);
            return result;
        }
    }
}
