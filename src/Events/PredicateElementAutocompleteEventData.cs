/*
 * Payload pairing an autocomplete action code and text with the ANTLR terminal parse-tree node in
 * context.
 */
using Antlr4.Runtime.Tree;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class PredicateElementAutocompleteEventData
    {
        public PredicateElementAutocompleteActionEnum PredicateElementAutocompleteAction { get; set; }
        public ITerminalNode CurrentTerminalNode { get; set; }
        public string Text { get; set; }
    }
}
