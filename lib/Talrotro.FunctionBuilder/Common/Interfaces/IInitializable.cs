namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    /// <summary>An object that must be given these arguments once before it is used.</summary>
    public interface IInitializable<in T1, in T2, in T3>
    {
    }

    /// <summary>An object that must be given these arguments once before it is used.</summary>
    public interface IInitializable<in T1, in T2, in T3, in T4>
    {
    }
}
