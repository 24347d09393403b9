namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    /// <summary>
    /// The autocomplete panel now on screen; AcInactive means no panel is shown.
    /// </summary>
    public enum AutocompleteDisplayEnum
    {
        AcInactive,             // No autocomplete
        AcList,
        AcFunctionList,
        AcParameterIdList,
        AcFieldList,
        /// <summary>
        /// The date values below select date-entry panels, not list panels.
        /// </summary>
        AcPickDateFromCalendar,
        AcTypeADate,                // BQL's "AsOf" date
        AcCalendarOrFiscalPeriod,   // BDH's Start and EndDate.
        AcDateRelativeToToday,
        AcDateRelativeToStartDate,
        AcDateRelativeToEndDate,
        AcDeltaDate,
        AcDerivativeIdentifier,
        AcBqrWindowEditor,
        AcBqlPredicateEditor,
        // No action opens these displays here; ConditionalSwitchFromActionOk lists them.
        AcCurrencyRate,
        AcDateRange,
        AcDateRangeList,
        AcNybfeEntitiesList,
        AcNybfeFieldList,
        AcNybfeFieldListFilter,
        AcNybfeFundamentalsList,
        AcNybfeFundamentalsNumList,
    }
}
