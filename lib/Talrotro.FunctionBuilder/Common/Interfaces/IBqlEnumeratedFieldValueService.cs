namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    /// <summary>A search service over the enumerated values of a field, which can tell whether a field has them.</summary>
    public interface IBqlEnumeratedFieldValueService : ISearchService
    {
        bool GetIsEnumeratedField(string fieldId);
    }
}
