// Stand-in for the maker's Quarovan.Mathematics library: array helpers.
namespace Quarovan.Mathematics
{
    public static class ArraySupport
    {
        public static double[][] CreateJaggedArray(int rowCount, int columnCount)
        {
            var result = new double[rowCount][];
            for (int i = 0; i < rowCount; i++)
            {
                result[i] = new double[columnCount];
            }
            return result;
        }
    }
}
