using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;

namespace Talrotro.FunctionBuilder.UI.UserInput.Interfaces
{
    // public entry point - to service a user request
    public interface IUserActionProcessor
    {
        /// <summary>
        /// Runs first for every action, before any other processor step.
        /// </summary>
        void Initialize(IUserActionContext context);

        // autocomplete processing
        void AutocompleteNavigateUp(IUserActionContext context);
        /// <summary>
        /// Moves the autocomplete highlight; it does not select.
        /// </summary>
        void AutocompleteNavigateDown(IUserActionContext context);
        /// <summary>
        /// Refreshes the autocomplete matches from the current token text.
        /// </summary>
        void UpdateAutocomplete(IUserActionContext context);
        /// <summary>
        /// Selects an entry as a parameter id, not as a value.
        /// </summary>
        void AutocompleteSelectParameterId(IUserActionContext context);
        
        // Note: This currently adds and selects a value
        void AutocompleteSelect(IUserActionContext context);

        /// <summary>
        /// Copies the autocomplete text into the token being edited.
        /// </summary>
        void SetAutocompleteText(IUserActionContext context);

        // edit tokens
        void EditFunctionId(IUserActionContext context);

        // get token into selection and enable editing
        void SelectContainer(IUserActionContext context);
        /// <summary>
        /// Empties the value of the selected token without removing the token.
        /// </summary>
        void ClearTokenValue(IUserActionContext context);
        /// <summary>
        /// Puts the selected value token into edit mode.
        /// </summary>
        void EditTokenValue(IUserActionContext context);

        // selection/navigation processing
        void SelectFirstChild(IUserActionContext context);      // drill into a container - to first of children - parameters in the case of children
        /// <summary>
        /// Moves left; nothing is created when there is no preceding sibling.
        /// </summary>
        void SelectPrecedingSibling(IUserActionContext context);
        void SelectOrCreateFollowingSibling(IUserActionContext context);        // cursor right, select if sibling exists, create at end of enclosing hierarchy if not
        void SelectFollowingSibling(IUserActionContext context);                // only cursors over existing siblings
        /// <summary>
        /// Jumps to the first token at the current hierarchy level.
        /// </summary>
        void SelectFirstSibling(IUserActionContext context);
        /// <summary>
        /// Jumps to the last token at the current hierarchy level.
        /// </summary>
        void SelectLastSibling(IUserActionContext context);
        /// <summary>
        /// Returns selection to the context's OriginatingToken.
        /// </summary>
        void SelectOriginatingToken(IUserActionContext context);

        // token generation
        void CreateFollowingSibling(IUserActionContext context);
        /// <summary>
        /// Selects the function id token of the current function.
        /// </summary>
        void SelectFunctionId(IUserActionContext context);

        // exit editing
        void TerminateFunctionIdEdit(IUserActionContext context);
        // exit editing, and terminate tokenid and parameterid edits in one.
        void TerminateEdit(IUserActionContext context);

        /// <summary>
        /// Writes the finished function out to the target.
        /// </summary>
        void SaveFunctionToTarget(IUserActionContext context);
        /// <summary>
        /// Leaves the builder and does not write to the target.
        /// </summary>
        void AbandonEditToTarget(IUserActionContext context);
        /// <summary>
        /// Writes a nested function back into its enclosing hierarchy.
        /// </summary>
        void SaveFunctionToParentHierarchy(IUserActionContext context);
        /// <summary>
        /// Closes the builder completely.
        /// </summary>
        void ExitFunctionBuilder(IUserActionContext context);
        /// <summary>
        /// Leaves only the innermost nested function.
        /// </summary>
        void ExitNestedFunction(IUserActionContext context);

        /// <summary>
        /// Cancels the current token edit and keeps the builder open.
        /// </summary>
        void CancelEdit(IUserActionContext context);
        /// <summary>
        /// Closes every nested builder that is open.
        /// </summary>
        void CloseNestedFunctionBuilders(IUserActionContext context);

        // enhanced actions
        void TypeOnToken(IUserActionContext context);

        // misc actions. 
        void CycleDisplayMode(IUserActionContext context);

        // actions requiring service calls
        void Delete(IUserActionContext context);
        /// <summary>
        /// Needs a service call, as its group heading notes.
        /// </summary>
        void ShowHelp(IUserActionContext context);

        // used to terminate processing for 'other' tokens, contains default processing to stop pipeline execution
        void IfOtherToken(IUserActionContext context);

        /// <summary>
        /// Runs last in the pipeline, once every other step has finished.
        /// </summary>
        void FinalProcessing(IUserActionContext context);
    }

    // helper interface to facilitate overall clarity
    public interface IUserActionProcessorHelper
    {
        // initialization (default)
        void SpecialTokenHierarchyProcessingOnInitialization(IUserActionContext context);       // Ensures first initialization can process any special rules, like where first nested function should be hidden.

        // guard any fixes from cases outside of normal interface, plus generate error when inputs are bad
        void FixExtraQuotesInTextParameterValues(IUserActionContext context);

        // set value for vacant SetId token
        void SetInterlockedParameterValues(IUserActionContext context);     // This method is only for fixed/locked values.

        // maintain state as single point of touch
        void AdjustTokenStates(IUserActionContext context);

        // update caches (and to be centralization point for all matadata service calls) 
        void GetMetadataStateToContext(IUserActionContext context);

        // manage empty tokens and resultant selection and data states
        void RemoveEmptyTokensAndAdjustSelection(IUserActionContext context);

        // add new parameter token and then edit the id
        void AddAndEditNextParameter(IUserActionContext context);

        // insert or append and select a new parameter value token (insert if doInsert parameter is true)
        void InsertOrAppendAndSelectParameterValue(IUserActionContext context, bool doInsert, out IFbParameterValueToken parameterValueToken);

        // on entry only - fixed value processing
        void SetInitialParameters(IUserActionContext context);

        /// <summary>
        /// Adds a value token and opens it in edit mode.
        /// </summary>
        void AddAndEditParameterValue(IUserActionContext context);
        /// <summary>
        /// Adds a value token and selects it without opening an editor.
        /// </summary>
        void AddAndSelectParameterValue(IUserActionContext context);

        // call standalone method at appropriate time in pipeline to update overrides
        void UpdateOverrides(IUserActionContext context);

        // if the token hierarchy under a partstoken contains one or more trailing empty functions, remove them, (and select the lsat valid token) and return true. Otherwise return false.
        bool RemoveTrailingEmptyFunction(IUserActionContext context, IFbPartsToken<IFbToken> partsToken);

        // use metadata to initialize the parameter token
        IFbParameterToken CreateParameterToken(Metadata.Elements.Interfaces.IFunctionMetadata functionMetadata, Metadata.Elements.Interfaces.IParameterMetadata parameterMetadata = null);

    }


}
