namespace Talrotro.FunctionBuilder.Metadata.Enumerations
{
    public enum SetProviderServices
    {
        KeyProvider,
        OverridableFieldMnemonics,
        SecurityMarketSector,
        TimeZone,
        ScreenerCriteriaAsyncService
    }
}
