using System.Collections.Generic;
using System.Linq;
using Antlr4.Runtime.Tree;
using Talrotro.FunctionBuilder.Services.BChain.Enumerations;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>
    /// What the predicate holds at a caret position or terminal: the terminal there and its part
    /// (<see cref="PredicateElementTokenTypeEnum.Unknown"/> when the caret is on none), the field of
    /// its term, the terminal left of the caret, and the parse's error counts.
    /// </summary>
    public class PredicateElementTokenContext
    {
        public ITerminalNode TerminalNode { get; internal set; }

        public ITerminalNode TerminalNodeLeftOfCaret { get; internal set; }

        public ITerminalNode AssociatedFieldTerminalNode { get; internal set; }

        public PredicateElementTokenTypeEnum PredicateElementTokenType { get; internal set; }

        /// <summary>True when the terminal is a cell reference standing for a value or for the whole predicate.</summary>
        public bool IsCellReference { get; internal set; }

        public int ErrorCount { get; internal set; }

        public int ExceptionCount { get; internal set; }

        public IEnumerable<string> ErrorMessages { get; set; } = Enumerable.Empty<string>();
    }
}
