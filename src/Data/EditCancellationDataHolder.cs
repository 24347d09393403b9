/*
 * Wraps one EditCancellationData in an object whose reference can be reassigned.
 */
namespace Talrotro.FunctionBuilder.UI.Data {
    public class EditCancellationDataHolder {
        public EditCancellationData Data { get; set; }
    }
}
