/*
 * Typed clone contract; implementers must also provide System.ICloneable's object-returning Clone.
 */
namespace Common
{
    public interface ICloneable<T> : System.ICloneable
    {
        T Clone();
    }
}
