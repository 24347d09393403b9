/*
 * Carries an autocomplete view-model action code with optional text, a token and an untyped
 * payload.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Data {
    public class AutocompleteViewModelAction {
        public AutocompleteViewModelActionEnum Action { get; set; }
        public string Text { get; set; }
        public IFbToken Token { get; set; }
        /// <summary>
        /// Untyped, so the receiver must cast it to the type the action implies.
        /// </summary>
        public object Freight { get; set; }
    }
}
