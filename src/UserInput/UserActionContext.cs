/*
 * Mutable state shared by all steps handling one user action: the tokens and mode derived from the
 * input, and the outputs steps accumulate such as autocomplete and view model actions, hint text
 * and flags. Its helpers keep the hierarchy's select, edit, focus and menu flags exclusive by
 * clearing them across the hierarchy before setting one token. It holds the running pipeline so a
 * step can stop it, and DereferenceToken drops stored references to a given token.
 */
using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    // ReSharper disable once UnusedMember.Global
    public class UserActionContext : IUserActionContext
    {
        public UserActionContext()
        {
            // Both action lists start empty rather than null so steps can add to them without
            // checks.
            AutocompleteActions = new List<AutocompleteViewModelAction>();
            ViewModelActions = new List<FunctionBuilderViewModelAction>();
        }

        /// <summary>
        /// Set by the ProcessActionPipeline constructor when it is given this context.
        /// </summary>
        public IProcessActionPipeline ActionPipeline { get; set; }

        public UserActionData UserActionData { get; set; }

        // Inputs
        public UserActionData SwitchActionTo { get; set; }
        public IFbToken OriginatingToken { get; set; }

        public IFbTokenHierarchy TokenHierarchy { get; set; }

        public bool DoClearTokenValue { get; set; }

        public UserInputModeEnum UserInputMode { get; set; }
        public string OptionalParameterId { get; set; }
        public string OptionalParameterValue { get; set; }

        public IFbToken SelectedToken { get; set; }

        public IFbFunctionToken FunctionToken { get; set; }

        public IFbParameterToken ParameterToken { get; set; }

        public IFbParameterValueToken ParameterValueToken { get; set; }

        public IFbTextToken EditToken { get; set; }
 
        public FbIntradayModeEnum IntradayMode { get; set; }

        /// <summary>
        /// Reads through AutocompleteContext on every access, so it needs that property to be set
        /// first.
        /// </summary>
        public AutocompleteDisplayEnum CurrentAutocompleteDisplay => AutocompleteContext.CurrentAutocompleteDisplay;

        // Outputs
        public IAutocompleteActionOnSelect AutocompleteActionOnSelect { get; set; }

        public List<AutocompleteViewModelAction> AutocompleteActions { get; set; }

        public bool AutocompleteHasSelection { get; set; }

        public bool GiveAutocompleteFocus { get; set; }

        public AutocompleteContext AutocompleteContext { get; set; }

        public bool IsVmUpdateRequired { get; set; }

        public List<FunctionBuilderViewModelAction> ViewModelActions { get; set; }

        public bool HostIsClosed { get; set; }

        public string HintText { get; set; }

        public bool IsTextMode { get; set; }

        public bool IsSaveEnabled { get; set; }

        public bool IsFunctionSupportsOverrides { get; set; }

        /// <summary>
        /// Unlike the focus and menu helpers, this one needs TokenHierarchy to be set. Passing null
        /// clears all selection and EditToken but keeps the previous SelectedToken value.
        /// </summary>
        public void DoSelectToken(IFbToken token)
        {
            TokenHierarchy.UnEditAll();
            TokenHierarchy.UnselectAll();
            EditToken = null;
            if (token != null)
            {
                token.IsSelected = true;
                SelectedToken = token;
            }
        }

        /// <summary>
        /// A token that is not an IFbTextToken throws, and in that case no edit flags are changed;
        /// the current selection is left as it is in both cases.
        /// </summary>
        public void DoEditToken(IFbToken token)
        {
            var textToken = token as IFbTextToken;
            if (textToken != null)
            {
                TokenHierarchy.UnEditAll();
                token.IsEdit = true;
                EditToken = textToken;
            }
            else
            {
                throw new InvalidOperationException(String.Format("You may only edit an IFbTextToken"));
            }
        }

        public void UnEditAll()
        {
            if (TokenHierarchy != null)
            {
                TokenHierarchy.UnEditAll();
            }
        }

        /// <summary>
        /// With a null token this only clears focus across the hierarchy, leaving no token focused.
        /// </summary>
        public void DoFocusToken(IFbToken token)
        {
            if (TokenHierarchy != null)
            {
                TokenHierarchy.UnFocusAll();
            }
            if (token != null)
            {
                token.IsFocus = true;
            }
        }

        public void DoShowMenuInToken(IFbToken token)
        {
            if (TokenHierarchy != null)
            {
                TokenHierarchy.UnShowMenuAll();
            }
            if (token != null)
            {
                token.IsShowMenu = true;
            }
        }

        /// <summary>
        /// Clearing the queue makes ProcessActionPipeline.Execute return after the current step;
        /// with no pipeline attached this does nothing.
        /// </summary>
        public void StopPipeline()
        {
            if (ActionPipeline != null)
            {
                ActionPipeline.ClearPipeline();
            }
        }

        /// <summary>
        /// Does nothing when analysis already set FunctionToken or when no token is selected.
        /// </summary>
        public void InferFunctionToken()
        {
            if (FunctionToken == null && SelectedToken != null)
            {
                FunctionToken = SelectedToken.SeekUp<IFbFunctionToken>();
            }
        }

        /// <summary>
        /// Clears each of the six stored token references that either is the given token or whose
        /// SeekUp search finds it.
        /// </summary>
        public void DereferenceToken(IFbToken token)
        {
            if (IsNotNullAndIsOrInheritsFrom(OriginatingToken, token))
            {
                OriginatingToken = null;
            }
            if (IsNotNullAndIsOrInheritsFrom(SelectedToken, token))
            {
                SelectedToken = null;
            }
            if (IsNotNullAndIsOrInheritsFrom(FunctionToken, token))
            {
                FunctionToken = null;
            }
            if (IsNotNullAndIsOrInheritsFrom(ParameterToken, token))
            {
                ParameterToken = null;
            }
            if (IsNotNullAndIsOrInheritsFrom(ParameterValueToken, token))
            {
                ParameterValueToken = null;
            }
            if (IsNotNullAndIsOrInheritsFrom(EditToken, token))
            {
                EditToken = null;
            }
        }

        private bool IsNotNullAndIsOrInheritsFrom(IFbToken propertyToken, IFbToken token)
        {
            // False for a null reference, so unset properties are never touched.
            return (propertyToken != null)
                   && (propertyToken == token || propertyToken.SeekUp<IFbToken>(t => t == token) == token);
        }
    }
}
