using System.Collections.Generic;
using System.Linq;

namespace Optimization.Common
{
    /// <summary>
    /// Compares arrays element by element, so that two index arrays with equal items are one key.
    /// </summary>
    public class ArrayEqualityComparer : IEqualityComparer<object[]>
    {
        public bool Equals(object[] x, object[] y)
        {
            if (x == null || y == null)
                return x == y;
            return x.SequenceEqual(y);
        }

        public int GetHashCode(object[] array)
        {
            var hash = 17;
            foreach (var item in array)
                hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
            return hash;
        }
    }
}
