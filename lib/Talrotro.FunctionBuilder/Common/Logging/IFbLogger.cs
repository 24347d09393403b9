namespace Talrotro.FunctionBuilder.Common.Logging
{
    /// <summary>Hands out the logger of a class (owner is the object itself, or a name) or of the calling class.</summary>
    public interface IFbLogger
    {
        FbClassLogger GetLogger(object owner);

        FbClassLogger GetCurrentClassLogger();
    }
}
