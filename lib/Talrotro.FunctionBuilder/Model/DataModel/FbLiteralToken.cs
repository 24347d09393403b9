/*
 * A punctuation part of a formula whose kind, such as comma, divider or parenthesis, is held in
 * LiteralTokenValue.
 */
using System;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    public class FbLiteralToken : FbToken, IFbLiteralToken
    {
        public FbLiteralTokenValueEnum LiteralTokenValue { get; set; }

        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbLiteralToken); }
        }
    }
}
