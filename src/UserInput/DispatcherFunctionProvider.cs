using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Processor;
using Unity;
using A = Talrotro.FunctionBuilder.UI.Enumerations.UserActionEnum;
using F = Talrotro.FunctionBuilder.UI.Enumerations.UserInputFunctionEnum;
using M = Talrotro.FunctionBuilder.UI.Enumerations.UserInputModeEnum;

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    /// <summary>
    /// The routing table: the steps that run, in order, for a user action in an input mode, and
    /// the processor that performs each step.
    /// </summary>
    public class DispatcherFunctionProvider
    {
        // Modes in which a token is in edit.
        private static readonly M[] EditModes = { M.EditTextBlock, M.EditFunctionId, M.EditSingleValueParameter, M.EditOptionalParameterId, M.EditOptionalParameterValue, M.EditMultiValueParameterValue };
        // TerminateEdit needs a parameter, or a text block, in edit: every edit mode but the function id.
        private static readonly M[] TerminateEditModes = { M.EditTextBlock, M.EditSingleValueParameter, M.EditOptionalParameterId, M.EditOptionalParameterValue, M.EditMultiValueParameterValue };
        // Modes whose text is accepted from the suggestion list as a value (the optional parameter id has its own step).
        private static readonly M[] AcceptValueModes = { M.EditTextBlock, M.EditSingleValueParameter, M.EditOptionalParameterValue, M.EditMultiValueParameterValue };
        // Enter takes a value's suggestion; on an optional parameter id or a text block it saves, as Ok does.
        private static readonly M[] ValueModes = { M.EditSingleValueParameter, M.EditOptionalParameterValue, M.EditMultiValueParameterValue };
        private static readonly M[] SaveOnEnterModes = { M.EditTextBlock, M.EditOptionalParameterId };
        // ReplaceWithExcelReference acts on an edited parameter id or value only.
        private static readonly M[] ReferenceModes = { M.EditSingleValueParameter, M.EditOptionalParameterId, M.EditOptionalParameterValue, M.EditMultiValueParameterValue };

        // Accept the suggestion, end the edit and edit the next token.
        private static readonly F[] NextFromFunctionId = { F.AutocompleteSelect, F.ClearFunctionContent, F.TerminateFunctionIdEdit, F.EditOrCreateFollowingSibling };
        private static readonly F[] NextFromValue = { F.AutocompleteSelect, F.FixupTypeDateInFieldInBDH, F.CustomTokenProcessor, F.TerminateEdit, F.EditOrCreateFollowingSibling };

        private static readonly F[] FinalFunctions = { F.AdjustTokenHierarchy, F.SetInterlockedParameters, F.UpdatePunctuation, F.EnableSpecialKeys, F.AnalyzeIsSaveEnabled, F.FinalProcessing };

        private static readonly Table Functions = new Table
        {
            { A.Initialize, M.Uninitialized, F.Initialize },
            { A.DoNothing, M.Any, F.DoNothing },

            // Tab accepts the suggestion, ends the edit and moves on; Comma is the argument separator.
            { A.Tab, M.EditFunctionId, NextFromFunctionId },
            { A.Tab, M.EditOptionalParameterId, F.AutocompleteSelectParameterId },
            { A.Tab, AcceptValueModes, NextFromValue },
            { A.Tab, M.Any, F.EditOrCreateFollowingSibling },
            { A.Comma, M.EditFunctionId, NextFromFunctionId },
            { A.Comma, M.EditOptionalParameterId, F.AutocompleteSelectParameterId },
            { A.Comma, AcceptValueModes, NextFromValue },
            { A.OpenParenthesis, M.EditFunctionId, NextFromFunctionId },
            { A.ShiftTab, M.EditFunctionId, F.AutocompleteSelect, F.ClearFunctionContent, F.TerminateFunctionIdEdit, F.EditOrCreatePrecedingSibling },
            { A.ShiftTab, M.EditOptionalParameterId, F.AutocompleteSelectParameterId },
            { A.ShiftTab, AcceptValueModes, F.AutocompleteSelect, F.FixupTypeDateInFieldInBDH, F.CustomTokenProcessor, F.TerminateEdit, F.EditOrCreatePrecedingSibling },
            { A.ShiftTab, M.Any, F.EditOrCreatePrecedingSibling },

            // Enter on a value replays as Tab while suggestions show, else it saves like Ok.
            { A.Enter, ValueModes, F.EnterInEdit, F.ConditionalSwitchFromActionOk, F.TerminateEdit, F.SaveFunctionToTarget, F.ExitFunctionBuilder },
            { A.Enter, SaveOnEnterModes, F.ConditionalSwitchFromActionOk, F.TerminateEdit, F.SaveFunctionToTarget, F.ExitFunctionBuilder },
            { A.Enter, M.EditFunctionId, F.EnterInEdit, F.ConditionalSwitchFromSaveFunctionId, F.SaveFunctionToTarget, F.ExitFunctionBuilder },
            { A.Enter, M.Any, F.ConditionalSwitchFromActionOk, F.SaveFunctionToTarget, F.ExitFunctionBuilder },
            { A.Ok, TerminateEditModes, F.ConditionalSwitchFromActionOk, F.TerminateEdit, F.SaveFunctionToTarget, F.ExitFunctionBuilder },
            { A.Ok, M.EditFunctionId, F.ConditionalSwitchFromSaveFunctionId, F.SaveFunctionToTarget, F.ExitFunctionBuilder },
            { A.Ok, M.Any, F.ConditionalSwitchFromActionOk, F.SaveFunctionToTarget, F.ExitFunctionBuilder },

            { A.Escape, EditModes, F.EscapeInEdit },
            { A.Escape, M.Any, F.AbandonEditToTarget, F.ExitFunctionBuilder },
            { A.Exit, M.Any, F.AbandonEditToTarget, F.ExitFunctionBuilder },

            { A.TextChanged, M.EditOptionalParameterId, F.EditOptionalParameterId, F.UpdateAutocomplete, F.CheckForExcelRefOrRange },
            { A.TextChanged, M.Any, F.UpdateAutocomplete, F.CheckForExcelRefOrRange },
            { A.Up, M.Any, F.AutocompleteNavigateUp },
            { A.Down, M.Any, F.AutocompleteNavigateDown },
            { A.CtrlTab, M.Any, F.ToggleInsideAutocomplete },
            { A.ControlSpacebar, M.Any, F.ToggleAutocomplete },
            { A.AutocompleteSelect, M.EditFunctionId, NextFromFunctionId },
            { A.AutocompleteSelect, M.EditOptionalParameterId, F.AutocompleteSelectParameterId },
            { A.AutocompleteSelect, M.Any, F.AutocompleteSelect },

            // Moving between tokens.
            { A.Left, M.Any, F.EditPrecedingSibling },
            { A.CtrlLeft, M.Any, F.EditPrecedingSibling },
            { A.Right, M.Any, F.EditOrCreateFollowingSibling },
            { A.CtrlRight, M.Any, F.EditOrCreateFollowingSibling },
            { A.Home, M.Any, F.EditFirstSibling },
            { A.End, M.Any, F.EditLastSibling },
            { A.Click, TerminateEditModes, F.IfOtherToken, F.TerminateEdit, F.EditOriginatingToken },
            { A.Click, M.EditFunctionId, F.IfOtherToken, F.ClearFunctionContent, F.EditOriginatingToken },
            { A.Click, M.Any, F.IfOtherToken, F.EditOriginatingToken },
            { A.DoubleClick, M.Any, F.IfOtherToken, F.EditOriginatingToken },
            { A.TypeOnToken, M.Any, F.EditTokenValue },

            { A.SelectionChangeInExcel, ReferenceModes, F.ReplaceWithExcelReference },
            { A.SelectionChangeInExcel, M.Any, F.SwitchExcelTargetCell },
            { A.RightClick, M.Any, F.ContextMenu },
            { A.ContextMenu, M.Any, F.ContextMenu },
            { A.InsertToken, M.Any, F.InsertToken },
            { A.AppendToken, M.Any, F.AppendToken },
            // Delete leaves a token selected; editing it keeps a token in edit, as FinalProcessing requires.
            { A.Delete, M.Any, F.Delete, F.EditTokenValue },
            { A.EditOptionalParameter, M.Any, F.EditOptionalParameter },
            { A.SelectUniverseFunction, M.Any, F.SelectUniverseFunction },
            { A.ToggleQuote, M.Any, F.ToggleQuote },
            { A.ToggleShowMore, M.Any, F.ToggleShowMore },
            { A.CycleDisplayMode, M.Any, F.CycleDisplayMode },
            { A.ExcelF4Function, M.Any, F.ExcelF4Function },
            { A.ShowFunctionHelp, M.Any, F.ShowFunctionHelp },
            { A.ShowHelp, M.Any, F.ShowHelp },
            { A.GetExtendedDescription, M.Any, F.GetExtendedDescription },
            { A.DisplayExtendedDescription, M.Any, F.DisplayExtendedDescription },

            // Sent by the code, but no processor acts on them.
            { A.OpenParenthesis, M.Any, F.DoNothing },
            { A.CloseParenthesis, M.Any, F.DoNothing },
            { A.Equals, M.Any, F.DoNothing },
            { A.AltEnter, M.Any, F.DoNothing },
            { A.AddChainElement, M.Any, F.DoNothing },
        };

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// The steps for the action in exactly this mode; false when the table has none.
        /// </summary>
        public bool TryGetFunctions(A action, M mode, out F[] functions)
        {
            return Functions.TryGetValue((action, mode), out functions);
        }

        /// <summary>
        /// The steps that run after every action; FinalProcessing is the last.
        /// </summary>
        public F[] GetFinalProcessingFunctions()
        {
            return FinalFunctions;
        }

        /// <summary>
        /// UpdateContext of the processor class named after the step, built by the container so its
        /// dependencies are filled; null for a step with no class.
        /// </summary>
        public Action<IUserActionContext> GetFunctionOrNull(F function)
        {
            if (function == F.None)
            {
                return null;
            }
            Type type = typeof(BaseUserActionProcessor).Assembly.GetType($"{typeof(BaseUserActionProcessor).Namespace}.{function}");
            if (type == null || type.IsAbstract || !typeof(BaseUserActionProcessor).IsAssignableFrom(type))
            {
                return null;
            }
            return ((BaseUserActionProcessor)Container.Resolve(type)).UpdateContext;
        }

        /// <summary>
        /// Lets one line of the table give the same steps to several modes.
        /// </summary>
        private class Table : Dictionary<(A, M), F[]>
        {
            public void Add(A action, M mode, params F[] functions)
            {
                Add((action, mode), functions);
            }

            public void Add(A action, M[] modes, params F[] functions)
            {
                foreach (M mode in modes)
                {
                    Add((action, mode), functions);
                }
            }
        }
    }
}
