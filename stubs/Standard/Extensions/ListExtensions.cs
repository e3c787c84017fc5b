// Stand-in for the maker's Quarovan.Standard library: sorts any list in place by the items' own order.
using System.Collections.Generic;
using System.Linq;

namespace Quarovan.Standard.Extensions
{
    public static class ListExtensions
    {
        public static void Sort<T>(this IList<T> list)
        {
            var sorted = list.OrderBy(item => item).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                list[i] = sorted[i];
            }
        }
    }
}
