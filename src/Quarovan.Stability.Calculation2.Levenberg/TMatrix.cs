/*
 * Holds a dense matrix with a right-hand-side vector (one entry per row) and solves square linear
 * systems with it by LU factorisation using scaled partial pivoting. The expected order is:
 * SetDimensions and fill a source; call Decomposition(source) on a second instance, which copies
 * the source and factors the copy in place while recording row swaps in FIndex; then call
 * ImprovedSolver(source), which solves against the copied vector and refines the answer once using
 * the unfactored source. GetFilteredMatrix drops all-zero rows and columns before solving, and
 * CombineVector writes the reduced result back into full-size positions.
 */
using System;
using System.Collections.Generic;
using Quarovan.Mathematics;

namespace Quarovan.Stability.Calculation2.Levenberg
{
	public class TMatrix
	{
		/// <summary>
		/// Row chosen as pivot for each column k by Decomposition; BackSubstitution replays these
		/// swaps on a right-hand side, so it only has meaning after Decomposition has run on this
		/// instance.
		/// </summary>
		private int[] FIndex;
		/// <summary>
		/// Set only by Decomposition: it starts at 1, changes sign on each row swap, and is then
		/// multiplied by every diagonal entry of U.
		/// </summary>
		private double determinant;

		public TMatrix()
		{
			// With zero tolerance the pivot threshold in Decomposition is 0, so a column counts as
			// singular only when every candidate pivot is exactly zero.
			Tolerance = 0.0;
		}

		public int RowCount {
			get {
				if (Matrix != null) {
					return Matrix.Length;
				}
				return 0;
			}
		}

		public int ColumnCount {
			get {
				if (RowCount <= 0) {
					return 0;
				}
				return Matrix [0].Length;
			}
		}

		public double[][] Matrix { get; private set; }

		public double[] Vector { get; private set; }

		/// <summary>
		/// Out-of-range reads return 0 and out-of-range writes are ignored, so IsRowAllZero and
		/// IsColumnAllZero report true for an index that does not exist.
		/// </summary>
		public double this [int aRowNumber, int aColumnNumber] {
			get {
				if (aRowNumber < 0 || aRowNumber >= RowCount || aColumnNumber < 0 || aColumnNumber >= ColumnCount) {
					return 0.0;
				}
				return Matrix [aRowNumber] [aColumnNumber];
			}
			set {
				if (aRowNumber >= 0 && aRowNumber < RowCount && aColumnNumber >= 0 && aColumnNumber < ColumnCount) {
					Matrix [aRowNumber] [aColumnNumber] = value;
				}
			}
		}

		public double Tolerance { get; set; }

		/// <summary>
		/// Replaces the matrix, vector and pivot array with new zero-filled ones, which discards
		/// any earlier contents and factorisation.
		/// </summary>
		public void SetDimensions (int rowCount, int columnCount)
		{
			if (rowCount < 0 || columnCount < 0) {
				throw new EDMatrixError ("MatrixErrorOutOfRange");
			}
			Matrix = ArraySupport.CreateJaggedArray (rowCount, columnCount);
			Vector = new double[rowCount];
			FIndex = new int[rowCount];
		}

		/// <summary>
		/// Copies the source's matrix and vector, and overwrites the matrix with its factors: L
		/// (unit diagonal, not stored) below the diagonal and U on and above it, with rows
		/// permuted. The vector is copied but not permuted. Passing this as the source factors the
		/// matrix in place.
		/// </summary>
		public void Decomposition (TMatrix source)
		{
			int rowCount = RowCount;
			int columnCount = ColumnCount;
			if (rowCount != source.RowCount || columnCount != source.ColumnCount) {
				throw new EDMatrixError ("sMatrixErrorNoEqualSize");
			}
			if (rowCount != columnCount) {
				throw new EDMatrixError ("sMatrixErrorNotSquared");
			}
			int pivotRow = -1;
			double maxValue = 0.0;
			// Each row's scale is 1 over its largest absolute entry, so pivots are compared
			// relative to their row: for the row [2, -8] the scale is 0.125. An all-zero row
			// throws here.
			double[] scaling = new double[rowCount];
			for (int i = 0; i < rowCount; i++) {
				maxValue = 0.0;
				Vector [i] = source.Vector [i];
				for (int j = 0; j < columnCount; j++) {
					Matrix [i] [j] = source.Matrix [i] [j];
					maxValue = Math.Max (maxValue, Math.Abs (source.Matrix [i] [j]));
				}
				if (maxValue == 0.0) {
					throw new EDMatrixError ("sMatrixErrorSingular");
				}
				scaling [i] = 1.0 / maxValue;
			}
			// After the loop, maxValue holds the last row's largest absolute entry, so the
			// threshold is Tolerance times that value.
			double threshold = Tolerance * maxValue;
			determinant = 1.0;
			for (int k = 0; k < columnCount; k++) {
				// Completes column k of U above the diagonal, using the multipliers already stored
				// in earlier columns.
				for (int l = 0; l < k; l++) {
					double sum = Matrix [l] [k];
					for (int m = 0; m < l; m++) {
						sum -= Matrix [l] [m] * Matrix [m] [k];
					}
					Matrix [l] [k] = sum;
				}
				maxValue = threshold;
				// Computes entries on and below the diagonal and picks the row with the largest
				// scaled magnitude. Because the test is >=, a tie goes to the later row.
				for (int n = k; n < rowCount; n++) {
					double sum = Matrix [n] [k];
					for (int m = 0; m < k; m++) {
						sum -= Matrix [n] [m] * Matrix [m] [k];
					}
					Matrix [n] [k] = sum;
					double scaledValue = scaling [n] * Math.Abs (sum);
					if (scaledValue >= maxValue) {
						maxValue = scaledValue;
						pivotRow = n;
					}
				}
				// If no candidate rose above the threshold, no usable pivot exists for this
				// column.
				if (maxValue == threshold) {
					throw new EDMatrixError ("sMatrixErrorSingular");
				}
				// The pivot row's scale is overwritten with row k's scale because the swapped rows
				// trade places; row k's old scale is not needed again.
				if (k != pivotRow) {
					for (int column = 0; column < columnCount; column++) {
						double temp = Matrix [pivotRow] [column];
						Matrix [pivotRow] [column] = Matrix [k] [column];
						Matrix [k] [column] = temp;
					}
					determinant = -determinant;
					scaling [pivotRow] = scaling [k];
				}
				FIndex [k] = pivotRow;
				if (k != columnCount) {
					// Divides the entries below the pivot by it, turning them into L's
					// multipliers.
					double factor = 1.0 / Matrix [k] [k];
					for (int row = k + 1; row < rowCount; row++) {
						Matrix [row] [k] = Matrix [row] [k] * factor;
					}
				}
			}
			// Worked example: [[0,1],[2,3]] swaps its rows at k=0 (the scaled value 2/3 beats 0),
			// giving -1 · 2 · 1 = -2, which equals 0·3 − 1·2.
			for (int i = 0; i < rowCount; i++) {
				determinant *= Matrix [i] [i];
			}
		}

		/// <summary>
		/// Call this on a Decomposition copy, passing the unfactored original as ASource; a single
		/// instance cannot serve as both, because the residual needs the original entries.
		/// </summary>
		public void ImprovedSolver (TMatrix ASource)
		{
			if (this == ASource) {
				throw new EDMatrixError ("sMatrixErrorNoSource");
			}
			if (RowCount != ColumnCount) {
				throw new EDMatrixError ("sMatrixErrorNotSquared");
			}
			// Vector now holds the first solution x.
			BackSubstitution (Vector);
			double[] residuals = new double[RowCount];
			// The residual A·x − b is formed from the original matrix and vector.
			for (int i = 0; i < RowCount; i++) {
				double residual = -ASource.Vector [i];
				for (int j = 0; j < ColumnCount; j++) {
					residual += ASource.Matrix [i] [j] * Vector [j];
				}
				residuals [i] = residual;
			}
			// Solves A·d = r with the same factors and subtracts the correction d from x.
			BackSubstitution (residuals);
			for (int k = 0; k < RowCount; k++) {
				Vector [k] -= residuals [k];
			}
		}

		/// <summary>
		/// Besides the matrix product, the result's vector receives this matrix multiplied by the
		/// other operand's vector.
		/// </summary>
		public TMatrix Multiply (TMatrix other)
		{
			if (ColumnCount != other.RowCount) {
				throw new EDMatrixError ("sMatrixErrorNoEqualSize");
			}
			TMatrix tMatrix = new TMatrix ();
			tMatrix.SetDimensions (RowCount, other.ColumnCount);
			for (int i = 0; i < RowCount; i++) {
				for (int j = 0; j < ColumnCount; j++) {
					double value = Matrix [i] [j];
					for (int k = 0; k < other.ColumnCount; k++) {
						tMatrix.Matrix [i] [k] += value * other.Matrix [j] [k];
					}
					tMatrix.Vector [i] += value * other.Vector [j];
				}
			}
			return tMatrix;
		}

		public TMatrix Quadrature ()
		{
			// Transpose leaves its vector all zero, so Multiply fills the result vector with Aᵀ
			// times this vector, which gives the normal equations AᵀA·x = Aᵀb.
			return Transpose ().Multiply (this);
		}

		/// <summary>
		/// Changes the matrix only; the vector is left as it is, and MultiplyByFactor does the
		/// same.
		/// </summary>
		public void Add (TMatrix other)
		{
			int rowCount = RowCount;
			int columnCount = ColumnCount;
			if (rowCount != other.RowCount || columnCount != other.ColumnCount) {
				throw new EDMatrixError ("sMatrixErrorNoEqualSize");
			}
			for (int i = 0; i < rowCount; i++) {
				for (int j = 0; j < columnCount; j++) {
					Matrix [i] [j] += other.Matrix [i] [j];
				}
			}
		}

		public void MultiplyByFactor (double factor)
		{
			int rowCount = RowCount;
			int columnCount = ColumnCount;
			for (int i = 0; i < rowCount; i++) {
				for (int j = 0; j < columnCount; j++) {
					Matrix [i] [j] = factor * Matrix [i] [j];
				}
			}
		}

		public TMatrix Transpose ()
		{
			int columnCount = ColumnCount;
			int rowCount = RowCount;
			TMatrix tMatrix = new TMatrix ();
			tMatrix.SetDimensions (columnCount, rowCount);
			for (int i = 0; i < rowCount; i++) {
				for (int j = 0; j < columnCount; j++) {
					tMatrix.Matrix [j] [i] = Matrix [i] [j];
				}
			}
			return tMatrix;
		}

		/// <summary>
		/// Copies the matrix and vector but not the pivots or determinant, so the copy must be
		/// decomposed again before it can be solved.
		/// </summary>
		public TMatrix Duplicate ()
		{
			int rowCount = RowCount;
			int columnCount = ColumnCount;
			TMatrix tMatrix = new TMatrix ();
			tMatrix.SetDimensions (rowCount, columnCount);
			for (int i = 0; i < rowCount; i++) {
				for (int j = 0; j < columnCount; j++) {
					tMatrix.Matrix [i] [j] = Matrix [i] [j];
				}
				tMatrix.Vector [i] = Vector [i];
			}
			return tMatrix;
		}

		public void SetToNaught ()
		{
			int rowCount = RowCount;
			int columnCount = ColumnCount;
			for (int i = 0; i < rowCount; i++) {
				for (int j = 0; j < columnCount; j++) {
					Matrix [i] [j] = 0.0;
				}
				Vector [i] = 0.0;
			}
		}

		/// <summary>
		/// Replaces this matrix's entries with their LU factors; a singular matrix throws instead
		/// of returning 0.
		/// </summary>
		public double FetchDeterminant ()
		{
			Decomposition (this);
			return determinant;
		}

		/// <summary>
		/// Scans the leading square block and excludes index i when row i or column i is entirely
		/// zero, removing both that row and that column. Example: a 3×3 block whose row 1 is zero
		/// gives excluded = [1] and a 2×2 result built from indices 0 and 2. When nothing is
		/// excluded, this instance itself is returned, not a copy.
		/// </summary>
		public TMatrix GetFilteredMatrix (out int[] excluded)
		{
			int size = Math.Min (RowCount, ColumnCount);
			List<int> excludedIndices = new List<int> ();
			for (int i = 0; i < size; i++) {
				bool rowIsZero = true;
				bool columnIsZero = true;
				for (int j = 0; j < size; j++) {
					if (this [i, j] != 0.0) {
						rowIsZero = false;
					}
					if (this [j, i] != 0.0) {
						columnIsZero = false;
					}
				}
				if (rowIsZero || columnIsZero) {
					excludedIndices.Add (i);
				}
			}
			if (excludedIndices.Count == 0) {
				excluded = new int[0];
				return this;
			}
			TMatrix tMatrix = new TMatrix ();
			int filteredSize = size - excludedIndices.Count;
			tMatrix.SetDimensions (filteredSize, filteredSize);
			int skippedRows = 0;
			// The skip counters shift kept entries left and up past excluded indices.
			for (int k = 0; k < size; k++) {
				if (excludedIndices.Contains (k)) {
					skippedRows++;
					continue;
				}
				tMatrix.Vector [k - skippedRows] = Vector [k];
				int skippedColumns = 0;
				for (int l = 0; l < size; l++) {
					if (excludedIndices.Contains (l)) {
						skippedColumns++;
					} else {
						tMatrix [k - skippedRows, l - skippedColumns] = this [k, l];
					}
				}
			}
			excluded = excludedIndices.ToArray ();
			return tMatrix;
		}

		public bool IsRowAllZero (int rowIndex)
		{
			for (int i = 0; i < ColumnCount; i++) {
				if (this [rowIndex, i] != 0.0) {
					return false;
				}
			}
			return true;
		}

		public bool IsColumnAllZero (int columnIndex)
		{
			for (int i = 0; i < RowCount; i++) {
				if (this [i, columnIndex] != 0.0) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reverses GetFilteredMatrix: each kept index i maps to i minus the number of excluded
		/// indices below it, so 4 rows with [1] excluded map to [0,-1,1,2]. Entries at excluded
		/// indices keep their current values.
		/// </summary>
		public void CombineVector (TMatrix matrix, int[] excludedRows)
		{
			int[] indexMap = new int[Vector.Length];
			for (int i = 0; i < Vector.Length; i++) {
				int shift = 0;
				for (int j = 0; j < excludedRows.Length; j++) {
					if (excludedRows [j] == i) {
						indexMap [i] = -1;
					} else if (excludedRows [j] < i) {
						shift++;
					}
				}
				if (indexMap [i] != -1) {
					indexMap [i] = i - shift;
				}
			}
			for (int k = 0; k < Vector.Length; k++) {
				if (indexMap [k] != -1) {
					Vector [k] = matrix.Vector [indexMap [k]];
					for (int l = 0; l < indexMap.Length; l++) {
						if (indexMap [l] != -1) {
							this [k, l] = matrix [indexMap [k], indexMap [l]];
						}
					}
				}
			}
		}

		/// <summary>
		/// Solves in place using the stored factors: a forward pass through L applies each recorded
		/// swap in turn, then a backward pass through U divides by its diagonal.
		/// </summary>
		private void BackSubstitution (double[] AVector)
		{
			double sum = 0.0;
			int firstNonZero = -1;
			for (int i = 0; i < RowCount; i++) {
				int index = FIndex [i];
				sum = AVector [index];
				AVector [index] = AVector [i];
				// Until the first nonzero value appears, the forward sums have nothing to
				// subtract, so those terms are skipped.
				if (firstNonZero != -1) {
					for (int j = firstNonZero; j < i; j++) {
						sum -= Matrix [i] [j] * AVector [j];
					}
				} else if (sum != 0.0) {
					firstNonZero = i;
				}
				AVector [i] = sum;
			}
			for (int row = RowCount - 1; row >= 0; row--) {
				sum = AVector [row];
				for (int k = row + 1; k < RowCount; k++) {
					sum -= Matrix [row] [k] * AVector [k];
				}
				AVector [row] = sum / Matrix [row] [row];
			}
		}
	}
}
