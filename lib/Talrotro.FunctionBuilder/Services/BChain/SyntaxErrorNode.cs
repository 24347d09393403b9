using Antlr4.Runtime;
using Antlr4.Runtime.Tree;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>A syntax error of the predicate, at the token where it was found (the end-of-text token when something is missing).</summary>
    public class SyntaxErrorNode : ErrorNodeImpl
    {
        public SyntaxErrorNode(IToken symbol)
            : base(symbol)
        {
        }
    }
}
