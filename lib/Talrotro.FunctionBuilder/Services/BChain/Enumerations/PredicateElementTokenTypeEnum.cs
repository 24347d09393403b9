/*
 * Term parts; Field, the default value, is what a predicate starts with.
 */
namespace Talrotro.FunctionBuilder.Services.BChain.Enumerations
{
    public enum PredicateElementTokenTypeEnum
    {
        Field,
        FieldValue,
        LogicalOperator,
        RelationalOperator,
        Unknown
    }
}
