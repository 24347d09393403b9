using System;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// The parameter id. Not selectable: moving stops on its parameter.
    /// </summary>
    public class FbParameterIdToken : FbTextToken, IFbParameterIdToken
    {
        public override Type PrimaryInterfaceType => typeof(IFbParameterIdToken);

        public IFbParameterToken Parameter => Parent as IFbParameterToken;

        public IFbFunctionToken Function => Parameter?.Function;
    }
}
