/*
 * Names the processing steps that are handed to IProcessActionPipeline.Enqueue and later processed
 * by Execute. After None, the members are in alphabetical order and carry implicit values.
 * Inserting a member therefore shifts the numbers of every member after it, which matters to any
 * code that stores these values or compares them numerically.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum UserInputFunctionEnum
    {
        /// <summary>
        /// None is zero, the default, and is separate from DoNothing, which is a named step of its
        /// own.
        /// </summary>
        None,
        AbandonEditToTarget,
        AdjustTokenHierarchy,
        AnalyzeIsSaveEnabled, 
        AppendToken,
        AutocompleteNavigateDown,
        AutocompleteNavigateUp,
        AutocompleteSelect,
        AutocompleteSelectParameterId, 
        CancelEdit,
        CheckForExcelRefOrRange,
        ClearFunctionContent,
        CloseNestedFunctionBuilders,
        ConditionalSwitchFromActionOk,
        ConditionalSwitchFromSaveFunctionId,
        ContextMenu,
        CustomTokenProcessor,
        CycleDisplayMode,
        Delete,
        DisplayExtendedDescription,
        DoNothing,
        EditFirstSibling,
        EditFunctionId,
        EditLastSibling,
        EditOptionalParameter,
        EditOptionalParameterId,
        EditOrCreateFollowingSibling,
        EditOrCreatePrecedingSibling,
        EditOriginatingToken,
        EditOrSelectFirstChild,
        EditPrecedingSibling,
        EditTokenValue,
        EnableSpecialKeys,
        EnterInEdit,
        EscapeInEdit,
        ExcelF4Function,
        ExitFunctionBuilder,
        FinalProcessing,
        FixupTypeDateInFieldInBDH,
        GetExtendedDescription,
        IfOtherToken,
        /// <summary>
        /// This Initialize is a pipeline step and differs from UserActionEnum.Initialize, the user
        /// action of the same name.
        /// </summary>
        Initialize,
        InsertToken,
        ReplaceWithExcelReference,
        SaveFunctionToTarget,
        SelectFirstChild,
        SelectOriginatingToken,
        SelectUniverseFunction,
        SetInterlockedParameters,
        ShowFunctionHelp,
        ShowHelp,
        SplitOrRejoin,
        SwitchExcelTargetCell,
        TerminateEdit,
        TerminateFunctionIdEdit,
        ToggleAutocomplete,
        ToggleInsideAutocomplete,
        ToggleQuote,
        ToggleShowMore,
        UpdateAutocomplete,
        UpdateLiteralValueState,
        UpdatePunctuation,
    }
}
