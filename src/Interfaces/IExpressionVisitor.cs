/*
 * Visitor that turns an Expression tree into a result of type T.
 */
namespace Optimization.Interfaces
{
    public interface IExpressionVisitor<T>
    {
        T Visit(Expression exp);
    }
}
