using Force.DeepCloner;

namespace Optimization.Common
{
    public static class CloneExtension
    {
        /// <summary>
        /// A deep copy of the whole object graph.
        /// </summary>
        public static T Clone<T>(this T source)
        {
            return source.DeepClone();
        }
    }
}
