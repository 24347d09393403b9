namespace Talrotro.FunctionBuilder.Common.Parsers
{
    /// <summary>The cell reference and range parser the autocomplete update step is given; the code calls nothing on it yet.</summary>
    public interface IExcelRefAndRangeParser
    {
    }

    /// <summary>The class registered for <see cref="IExcelRefAndRangeParser"/>.</summary>
    public class ExcelRefAndRangeParser : IExcelRefAndRangeParser
    {
    }
}
