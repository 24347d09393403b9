/*
 * Lists actions requested of the view model; several share names with IHost methods, such as
 * SaveFunctionToTarget and AbandonEditToTarget.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum ViewModelActionEnum
    {
        None,
        SaveFunctionToTarget,
        AbandonEditToTarget,
        Exit,
        CycleDisplayMode,
        SetAutocompleteText, 
        ShowHelp,
        SetPreferredWindowsDimensions,
        SwitchExcelTargetCell
    }
}
