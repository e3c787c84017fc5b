// Stand-in for the maker's Quarovan.Mathematics library: the error of a matrix operation.
using System;

namespace Quarovan.Mathematics
{
    public class EDMatrixError : Exception
    {
        public EDMatrixError(string message) : base(message)
        {
        }
    }
}
