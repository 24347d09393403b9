namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    /// <summary>
    /// Raw user gestures and commands, before they are turned into pipeline functions.
    /// </summary>
    public enum UserActionEnum
    {
        Up,
        Down,
        Left,
        CtrlLeft,
        Right,
        CtrlRight,
        Home,
        End,
        Enter,
        AltEnter,
        Tab,
        ShiftTab,
        CtrlTab,
        Comma,
        Escape,
        ControlSpacebar,
        TextChanged,
        Click,
        DoubleClick,
        RightClick,
        AutocompleteSelect,
        CycleDisplayMode,
        /// <summary>
        /// F4 key handling as done in Excel.
        /// </summary>
        ExcelF4Function,
        Delete,
        OpenParenthesis,
        CloseParenthesis,
        Equals,
        /// <summary>
        /// Raised when the selection changes in the host sheet, not in the panel.
        /// </summary>
        SelectionChangeInExcel,
        Exit,
        ToggleQuote,
        ToggleShowMore,
        InsertToken,
        AppendToken,
        SelectUniverseFunction,
        Ok,
        ContextMenu,
        ShowFunctionHelp,
        ShowHelp,
        TypeOnToken,
        EditOptionalParameter,
        GetExtendedDescription,
        DisplayExtendedDescription,
        AddChainElement,

        // Keep Initialize last user action - it's special case.
        // When UserActionEnum value >= Initialize (not very intuitive),
        // Model object will not be updated (by the user action of this type).
        Initialize, // Placeholder for initializatoin - not a real user action
        /// <summary>
        /// DoNothing sorts after Initialize, so it also never updates the model; any new real
        /// action must be added above Initialize.
        /// </summary>
        DoNothing
    }
}
