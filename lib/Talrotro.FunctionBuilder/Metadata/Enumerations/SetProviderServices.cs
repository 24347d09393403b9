namespace Talrotro.FunctionBuilder.Metadata.Enumerations
{
    /// <summary>Names under which the value services are registered (the metadata names them by these strings).</summary>
    public enum SetProviderServices
    {
        KeyProvider,
        OverridableFieldMnemonics,
        SecurityMarketSector,
        TimeZone,
        ScreenerCriteriaAsyncService,
        SecurityEntitySetProvider
    }
}
