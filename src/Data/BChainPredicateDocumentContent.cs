/*
 * Pairs a WPF document Block with a caret position inside it.
 */
using System.Windows.Documents;

namespace Talrotro.FunctionBuilder.UI.Data
{
    public class BChainPredicateDocumentContent
    {
        public Block Content { get; set; }
        public int CaretIndex { get; set; }
    }
}
