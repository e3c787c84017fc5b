/*
 * Checks the matrix class TMatrix and the statistical and geometric helpers of MStabDatafunctions
 * on small cases that can be worked by hand. Matrix builds a TMatrix from a two-dimensional array
 * plus its right-hand vector. Each test compares the results with exact values to 3 to 10
 * decimals.
 */
using Quarovan.Geometry;
using Quarovan.Mathematics;
using Quarovan.Stability.Calculation2;
using Quarovan.Stability.Calculation2.Levenberg;
using Xunit;

namespace Quarovan.Stability.Tests
{
    public class MathematicsTests
    {
        /// <summary>
        /// Takes one vector value per row; rows beyond the given values get 0, and any extra values
        /// are ignored.
        /// </summary>
        private static TMatrix Matrix(double[,] values, params double[] vector)
        {
            var matrix = new TMatrix();
            matrix.SetDimensions(values.GetLength(0), values.GetLength(1));
            for (int i = 0; i < values.GetLength(0); i++)
            {
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    matrix[i, j] = values[i, j];
                }
                matrix.Vector[i] = vector.Length > i ? vector[i] : 0;
            }
            return matrix;
        }

        [Fact]
        public void MatrixSolvesSystemWithPivotingAndGivesDeterminant()
        {
            // 2x + y - z = 8, -3x - y + 2z = -11, -2x + y + 2z = -3 has x = 2, y = 3, z = -1; det = -1
            var source = Matrix(new double[,] { { 2, 1, -1 }, { -3, -1, 2 }, { -2, 1, 2 } }, 8, -11, -3);
            // Solving takes two calls on a second matrix: Decomposition of the source, then
            // ImprovedSolver with the source's vector; the solution ends up in the solver's
            // Vector.
            var solver = new TMatrix();
            solver.SetDimensions(3, 3);
            solver.Decomposition(source);
            solver.ImprovedSolver(source);

            Assert.Equal(2, solver.Vector[0], 10);
            Assert.Equal(3, solver.Vector[1], 10);
            Assert.Equal(-1, solver.Vector[2], 10);
            Assert.Equal(-1, source.Duplicate().FetchDeterminant(), 10);
        }

        [Fact]
        public void MatrixTransposeAndMultiply()
        {
            var a = Matrix(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }, 1, 1);
            // The rows of a times the columns give [1+3, 2+3] = [4, 5] and [4+6, 5+6] = [10, 11];
            // the vector is a times the other matrix's vector [1, 2, 3], which gives 14 and 32.
            var product = a.Multiply(Matrix(new double[,] { { 1, 0 }, { 0, 1 }, { 1, 1 } }, 1, 2, 3));

            Assert.Equal(new[] { 4.0, 5.0 }, product.Matrix[0]);
            Assert.Equal(new[] { 10.0, 11.0 }, product.Matrix[1]);
            Assert.Equal(new[] { 14.0, 32.0 }, product.Vector);
            // The transpose has 3 rows and holds a[1, 2] = 6 at [2, 1]; Quadrature[0, 0] = 1*1 +
            // 4*4 = 17, the first column of a multiplied with itself.
            Assert.Equal(3, a.Transpose().RowCount);
            Assert.Equal(6, a.Transpose()[2, 1]);
            Assert.Equal(17, a.Quadrature()[0, 0]);
        }

        [Fact]
        public void SingularOrMismatchedMatrixThrows()
        {
            // The determinant is 1*4 - 2*2 = 0, and the multiply pairs 2 columns with 1 row.
            var singular = Matrix(new double[,] { { 1, 2 }, { 2, 4 } });
            Assert.Throws<EDMatrixError>(() => singular.FetchDeterminant());
            Assert.Throws<EDMatrixError>(() => singular.Multiply(Matrix(new double[,] { { 1, 2, 3 } })));
        }

        /// <summary>
        /// These are standard normal table values; the inverse is checked to only 3 decimals.
        /// </summary>
        [Theory]
        [InlineData(0.0, 0.5)]
        [InlineData(1.96, 0.9750021)]
        [InlineData(-1.0, 0.1586553)]
        [InlineData(3.0, 0.9986501)]
        public void NormalDistributionMatchesTable(double z, double probability)
        {
            Assert.Equal(probability, MStabDatafunctions.NormalDistribution(z), 6);
            Assert.Equal(z, MStabDatafunctions.NormalDistrInverse(probability), 3);
        }

        [Fact]
        public void LinesCrossOnlyWithinBothSegments()
        {
            double x = 0, z = 0;
            Assert.True(MStabDatafunctions.IntersectLines(0, 0, 2, 2, 0, 2, 2, 0, ref x, ref z));
            Assert.Equal(1, x, 10);
            Assert.Equal(1, z, 10);
            // This segment runs parallel to the first, so the two never cross.
            Assert.False(MStabDatafunctions.IntersectLines(0, 0, 2, 2, 0, 1, 2, 3, ref x, ref z));
            // The lines y = x and y = 3 - x meet at (1.5, 1.5), which lies outside both segments.
            Assert.False(MStabDatafunctions.IntersectLines(0, 0, 1, 1, 3, 0, 4, -1, ref x, ref z));
        }

        [Fact]
        public void CircleCutsLineTwice()
        {
            int count = 0;
            double x1 = 0, z1 = 0, x2 = 0, z2 = 0;
            // Cuts the circle of radius 5 at the origin with the horizontal line z = 3 from x =
            // -10 to 10, giving x = ±sqrt(25 - 9) = ±4.
            MStabDatafunctions.Intersect_Circle_line(0, 0, 5, -10, 10, 3, 3, ref count, ref x1, ref z1, ref x2, ref z2);

            Assert.Equal(2, count);
            Assert.Equal(0, x1 + x2, 8);
            Assert.Equal(8, System.Math.Abs(x1 - x2), 8);
            Assert.Equal(3, z1, 8);
            // At x = 3 the lower half of the circle gives -4.
            Assert.Equal(-4, MStabDatafunctions.ZAtXOnCircle(3, 0, 0, 5), 8);

            // a line of two segments that each cross the circle once
            var line = new GeometryPointString { Points = { new GeometryPoint(-10, 0, 3), new GeometryPoint(0, 0, 3), new GeometryPoint(10, 0, 3) } };
            var points = MStabDatafunctions.GetUniqueIntersectionPoints(0, 0, 5, line);
            Assert.Equal(2, points.Count);
            Assert.All(points, p => Assert.Equal(4, System.Math.Abs(p.X), 8));
        }

        [Fact]
        public void DistanceAlongSurfaceLineAndBack()
        {
            var surface = new GeometryPointString { Points = { new GeometryPoint(0, 0, 0), new GeometryPoint(3, 0, 4), new GeometryPoint(10, 0, 4) } };
            var start = new GeometryPoint(0, 0, 0);
            var end = new GeometryPoint(6, 0, 4);

            // The first segment is 5 long and the end lies 3 along the second, so the distance is
            // 8, and -8 when walked back; points are (x, 0, z) with z as the height.
            Assert.Equal(8, MStabDatafunctions.GetSignedDistanceOnBoundary(start, end, surface), 8);
            Assert.Equal(-8, MStabDatafunctions.GetSignedDistanceOnBoundary(end, start, surface), 8);

            var found = new GeometryPoint();
            MStabDatafunctions.GetPointOnBoundaryAtDistance(ref found, start, 8, surface);
            Assert.Equal(6, found.X, 8);
            Assert.Equal(4, found.Z, 8);
        }
    }
}
