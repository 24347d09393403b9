using System;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// The parameter id. Not selectable: moving stops on its parameter.
    /// </summary>
    public class FbParameterIdToken : FbTextToken, IFbParameterIdToken
    {
        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbParameterIdToken); }
        }

        public IFbParameterToken Parameter
        {
            get { return Parent as IFbParameterToken; }
        }

        public IFbFunctionToken Function
        {
            get { return Parameter?.Function; }
        }
    }
}
