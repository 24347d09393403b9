namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Visitor of a token tree: IFbToken.Dispatch calls the overload for the token's own
    /// interface; tokens with no overload of their own (literals, overrides) come as IFbToken,
    /// text blocks and parameter ids as IFbTextToken.
    /// </summary>
    public interface IFbTokenDispatchee<T>
    {
        void Receive(IFbTokenHierarchy token, T arg);

        void Receive(IFbFunctionToken token, T arg);

        void Receive(IFbFunctionIdToken token, T arg);

        void Receive(IFbParameterToken token, T arg);

        void Receive(IFbParameterValueToken token, T arg);

        void Receive(IFbBlobToken token, T arg);

        void Receive(IFbTextToken token, T arg);

        void Receive(IFbToken token, T arg);
    }
}
