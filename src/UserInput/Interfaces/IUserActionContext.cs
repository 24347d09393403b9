using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.UI.UserInput.Interfaces
{
    /// <summary>
    /// Contract for the mutable user action context.
    /// </summary>
    public interface IUserActionContext
    {
        /// <summary>
        /// Pipeline the processors run in; StopPipeline ends execution of the remaining steps.
        /// </summary>
        IProcessActionPipeline ActionPipeline { get; set; }
        UserActionData UserActionData { get; set; }
        /// <summary>
        /// When set, the action being processed gives way to this one.
        /// </summary>
        UserActionData SwitchActionTo { get; set; }

        /// <summary>
        /// Token the action started from; SelectOriginatingToken returns selection to it.
        /// </summary>
        IFbToken OriginatingToken { get; set; }

        IFbTokenHierarchy TokenHierarchy { get; set; }

        /// <summary>
        /// Tells processing that the token value is to be cleared as part of this action.
        /// </summary>
        bool DoClearTokenValue { get; set; }

        // to screener service
        UserInputModeEnum UserInputMode { get; set; }

        /// <summary>
        /// Used for messaging only, so no selection or editing state should be read from it.
        /// </summary>
        string OptionalParameterId { get; set; }    // for messaging only, e.g. field id from screener service

        string OptionalParameterValue { get; set; }

        // selected object reference interfaces
        IFbToken SelectedToken { get; set; }

        // selected typed token objects

        // function
        IFbFunctionToken FunctionToken { get; set; }
        // parameter
        IFbParameterToken ParameterToken { get; set; }

        // parameter value (in reference to above)
        IFbParameterValueToken ParameterValueToken { get; set; }

        // text token
        IFbTextToken EditToken { get; set; }

        // screener service
        FbIntradayModeEnum IntradayMode { get; set; }

        /// <summary>
        /// What the autocomplete does when the user picks an entry.
        /// </summary>
        IAutocompleteActionOnSelect AutocompleteActionOnSelect { get; set; }
        /// <summary>
        /// Actions queued for the autocomplete view model; IsVmUpdateRequired says whether they
        /// must be applied.
        /// </summary>
        List<AutocompleteViewModelAction> AutocompleteActions { get; set; }
        /// <summary>
        /// Read-only here; the display mode comes from the view model, not from the action.
        /// </summary>
        AutocompleteDisplayEnum CurrentAutocompleteDisplay { get; }
        bool IsVmUpdateRequired { get; set; }

        /// <summary>
        /// Actions queued for the function builder view model once processing ends.
        /// </summary>
        List<FunctionBuilderViewModelAction> ViewModelActions { get; set; }

        /// <summary>
        /// Set when the host has closed, so later steps should not touch the UI.
        /// </summary>
        bool HostIsClosed { get; set; }

        string HintText { get; set; }

        bool IsTextMode { get; set; }

        bool AutocompleteHasSelection { get; set; }

        bool GiveAutocompleteFocus { get; set; }


        // Updated after processing completes
        AutocompleteContext AutocompleteContext { get; set; }           // returned all string/visibility props to set on update to autocomplete.this

        // Used within DS for particular business logic
        bool IsSaveEnabled { get; set; }                // used by key manager to allow going into save mode when on a literal value

        /// <summary>
        /// Read by the key manager to decide whether override keys are live.
        /// </summary>
        bool IsFunctionSupportsOverrides { get; set; }  // used by key manager, might also find use in processing

        // context helper methods
        void DoSelectToken(IFbToken token);

        /// <summary>
        /// Puts a token in edit mode, as opposed to DoSelectToken, which only selects it.
        /// </summary>
        void DoEditToken(IFbToken token);

        /// <summary>
        /// Takes every token out of edit mode, so only one editor is open at a time.
        /// </summary>
        void UnEditAll();

        void DoFocusToken(IFbToken token);

        void DoShowMenuInToken(IFbToken token);

        /// <summary>
        /// Stops the pipeline; later processors for this action do not run.
        /// </summary>
        void StopPipeline();

        /// <summary>
        /// Fills FunctionToken from the current selection when it was not set directly.
        /// </summary>
        void InferFunctionToken();

        /// <summary>
        /// Clears the context's references to a token, for example after it is deleted, so no stale
        /// selection remains.
        /// </summary>
        void DereferenceToken(IFbToken token);
    }
}
