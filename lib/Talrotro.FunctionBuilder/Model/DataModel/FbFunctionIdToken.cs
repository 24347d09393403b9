/*
 * The first part of a function token, holding the function's name as its text; unlike the
 * parameter id token it can be selected.
 */
using System;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// The function name; the formula text takes it from the function token.
    /// </summary>
    public class FbFunctionIdToken : FbTextToken, IFbFunctionIdToken
    {
        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbFunctionIdToken); }
        }

        public override bool IsSelectable
        {
            get { return true; }
        }

        /// <summary>
        /// Null while the token is not a part of a function token.
        /// </summary>
        public IFbFunctionToken Function
        {
            get { return Parent as IFbFunctionToken; }
        }

        public override void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg)
        {
            dispatchee.Receive((IFbFunctionIdToken)this, arg);
        }
    }
}
