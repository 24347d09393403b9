/*
 * A text part of a function that the function token writes after all its parameters; dispatchees
 * receive it as an IFbBlobToken.
 */
using System;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    public class FbBlobToken : FbTextToken, IFbBlobToken
    {
        public bool IsVisible { get; set; }

        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbBlobToken); }
        }

        public override void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg)
        {
            dispatchee.Receive((IFbBlobToken)this, arg);
        }
    }
}
