namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    /// <summary>An item identified by a key, as the autocomplete selection controller handles it.</summary>
    public interface IKeyed<out TKey>
    {
    }
}
