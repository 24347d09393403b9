namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    /// <summary>An object that must be given these arguments once before it is used; VerifyIsInitialized throws until then.</summary>
    public interface IInitializable<in T1, in T2, in T3>
    {
        void Initialize(T1 arg1, T2 arg2, T3 arg3);

        void VerifyIsInitialized();
    }

    /// <summary>An object that must be given these arguments once before it is used; VerifyIsInitialized throws until then.</summary>
    public interface IInitializable<in T1, in T2, in T3, in T4>
    {
        void Initialize(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

        void VerifyIsInitialized();
    }
}
