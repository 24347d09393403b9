using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using Talrotro.FunctionBuilder.Services.BChain.Enumerations;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>
    /// A terminal of the predicate that plays a part in a term (field, relational operator, value) or
    /// joins terms (logical operator); parentheses are not relevant terminals. Checks after parsing
    /// may set an <see cref="Error"/> on it.
    /// </summary>
    public class RelevantNode : TerminalNodeImpl
    {
        internal RelevantNode(IToken symbol, PredicateElementTokenTypeEnum tokenType, RelevantNode associatedField)
            : base(symbol)
        {
            TokenType = tokenType;
            AssociatedField = associatedField ?? (tokenType == PredicateElementTokenTypeEnum.Field ? this : null);
        }

        public string Error { get; set; }

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(Error); }
        }

        internal PredicateElementTokenTypeEnum TokenType { get; }

        /// <summary>The field of the term this node belongs to (a field is its own).</summary>
        internal RelevantNode AssociatedField { get; }
    }
}
