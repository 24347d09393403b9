/*
 * Captures a text value, the parameter id it belongs to and a placeholder flag.
 */
namespace Talrotro.FunctionBuilder.UI.Data {
    public class EditCancellationData {
        public string Text { get; set; }
        public string ParameterId { get; set; }
        public bool IsPlaceholderValue { get; set; }
    }
}
