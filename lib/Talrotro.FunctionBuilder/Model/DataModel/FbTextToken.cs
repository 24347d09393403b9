using System;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Editable text, such as the text of a parameter value. A new one holds empty text.
    /// </summary>
    public class FbTextToken : FbToken, IFbTextToken
    {
        public string Text { get; set; } = string.Empty;

        public string WatermarkText { get; set; }

        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbTextToken); }
        }

        public override bool IsEditable
        {
            get { return true; }
        }

        public override void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg)
        {
            dispatchee.Receive((IFbTextToken)this, arg);
        }

        public override string GetStringValue()
        {
            return Text ?? string.Empty;
        }
    }
}
