using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class ExtensionMethods
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// The product of all elements; 1 for an empty sequence.
        /// </summary>
        public static double MultiplyElements(this IEnumerable<double> source)
        {
            return source.Aggregate(1.0, (product, element) => product * element);
        }
    }
}
