/*
 * Names constraint categories from Aggregation through the knapsack forms to General and
 * LogicalConstraint, with implicit values from zero.
 */
namespace Optimization
{
    public enum ConstraintType
    {
        Aggregation,
        Variable_Bound,
        Set_Partition,
        Set_Packing,
        Set_Cover,
        Cardinality,
        Equality_Knapsack,
        Bin_Packing,
        Invariant_Knapsack,
        Knapsack,
        Integer_Knapsack,
        Mixed_Binary,
        General,
        LogicalConstraint
    }
}
