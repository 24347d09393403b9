/*
 * Formula text between function tokens that, unlike plain editable text, can be selected on its
 * own.
 */
using System;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Formula text around function tokens.
    /// </summary>
    public class FbTextBlockToken : FbTextToken, IFbTextBlockToken
    {
        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbTextBlockToken); }
        }

        public override bool IsSelectable
        {
            get { return true; }
        }
    }
}
