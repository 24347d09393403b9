/*
 * Builds the context for one user action by reading the marked, selected and editing tokens from
 * the token hierarchy and classifying the edit in progress into a UserInputMode.
 * CreateUserActionContext fills the inputs, runs Analyze, and then derives FunctionToken from the
 * selected token if Analyze left it empty. Analyze runs a series of independent type checks on the
 * selected token, each setting the function, parameter and value tokens that case implies. Last,
 * it copies typed text into the edit token and asks a function-specific analyzer, resolved from
 * the factory by function id, for the intraday mode.
 */
using System;
using System.Linq;
using Talrotro.FunctionBuilder.Model.Analyzers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

// ReSharper disable LoopCanBeConvertedToQuery

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    public class UserActionAnalyzer : IUserActionAnalyzer
    {
        /// <summary>
        /// Filled by the Unity container through property injection after construction, so it is
        /// null on an instance built without the container.
        /// </summary>
        [Dependency]
        public IUnityFactory Factory { get; set; }

        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }

        public UserActionContext CreateUserActionContext(IFbTokenHierarchy tokenHierarchy, UserActionData userActionData,
            IAutocompleteActionOnSelect acActionOnSelect, AutocompleteContext autocompleteContext,
            bool hostIsClosed)
        {
            var context = new UserActionContext
            {
                UserInputMode = UserInputModeEnum.Unknown,
                TokenHierarchy = tokenHierarchy,
                UserActionData = userActionData,
                AutocompleteActionOnSelect = acActionOnSelect,
                AutocompleteContext = autocompleteContext,
                HostIsClosed = hostIsClosed
            };
            // Analyze must come first: InferFunctionToken only fills FunctionToken when it is
            // still null, so a function token set during analysis takes precedence over the
            // inferred one.
            this.Analyze(context);
            context.InferFunctionToken();
            return context;
        }

        private UserActionContext Analyze(UserActionContext context)
        {
            if (context.TokenHierarchy != null)
            {
                // These reads happen before the Initialize check, so an Initialize context still
                // carries them whenever a hierarchy is supplied.
                context.OriginatingToken = context.TokenHierarchy.GetMarkedFbToken();
                context.SelectedToken = context.TokenHierarchy.GetSelectedFbToken();
                context.EditToken = context.TokenHierarchy.GetIsEditFbToken();
            }

            // Initialize is the only action accepted with a null hierarchy; any other action
            // without one reaches the exception below.
            if (context.UserActionData.UserAction == UserActionEnum.Initialize)
            {
                context.UserInputMode = UserInputModeEnum.Uninitialized;
                return context;
            }

            if (context.TokenHierarchy == null)
                throw new ApplicationException($"UserActionAnalyzer error: context.{nameof(context.TokenHierarchy)} is null!");

            // Classification only happens while some token is being edited; otherwise
            // UserInputMode stays Unknown and only the three tokens read above are set.
            if (context.EditToken != null)
            {
                // Edit text block
                if (context.SelectedToken is IFbTextBlockToken textBlockToken)
                {
                    context.EditToken = textBlockToken;
                    context.UserInputMode = UserInputModeEnum.EditTextBlock;
                }

                // Edit function id
                if (context.SelectedToken is IFbFunctionIdToken functionIdToken && context.EditToken == context.SelectedToken)
                {
                    context.FunctionToken = functionIdToken.Function;
                    context.SelectedToken = functionIdToken;
                    context.EditToken = functionIdToken;
                    context.UserInputMode = UserInputModeEnum.EditFunctionId;
                }

                // Edit parameter
                if (context.SelectedToken is IFbParameterToken parameterToken)
                {
                    context.FunctionToken = parameterToken.Function;
                    context.ParameterToken = parameterToken;

                    // For an optional parameter, the mode depends on whether the token under edit
                    // is the parameter's id token or something else, such as a value.
                    if (!parameterToken.IsMandatory)
                    {
                        if (context.EditToken is IFbParameterIdToken paramIdToken)
                        {
                            context.EditToken = paramIdToken;
                            context.UserInputMode = UserInputModeEnum.EditOptionalParameterId;
                        }
                        else
                        {
                            context.UserInputMode = UserInputModeEnum.EditOptionalParameterValue;
                        }
                        context.OptionalParameterId = parameterToken.ParameterId;
                        // Null when the optional parameter has no values yet.
                        context.OptionalParameterValue = parameterToken.Values.FirstOrDefault()?.GetStringValue();
                    }
                    else
                    {
                        // The value token is taken from the edit token's parent; the as-cast
                        // leaves it null when that parent is not a parameter value token.
                        context.ParameterValueToken = context.EditToken.Parent as IFbParameterValueToken;
                        context.UserInputMode = UserInputModeEnum.EditSingleValueParameter;
                    }
                }

                // Edit parameter value
                if (context.SelectedToken is IFbParameterValueToken valueToken)
                {
                    IFbParameterToken paramToken = valueToken.Parameter;

                    if (paramToken != null)
                    {
                        context.FunctionToken = paramToken.Function;
                        context.ParameterToken = paramToken;
                        context.ParameterValueToken = valueToken;
                        // The parameter's multi-value flag decides between the two value editing
                        // modes; a value token without a parent parameter leaves everything
                        // unchanged.
                        context.UserInputMode = paramToken.IsSupportsMultiValue ? UserInputModeEnum.EditMultiValueParameterValue : 
                            UserInputModeEnum.EditSingleValueParameter;
                    }
                }

                // Covers an optional parameter id that is both selected and under edit; the value
                // token becomes the parameter's first value, or null when it has none.
                if (context.SelectedToken is IFbParameterIdToken optionalParameterIdToken
                    && context.EditToken == context.SelectedToken && !optionalParameterIdToken.Parameter.IsMandatory)
                {
                    context.FunctionToken = optionalParameterIdToken.Parameter.Function;
                    context.ParameterToken = optionalParameterIdToken.Parameter;
                    context.ParameterValueToken = optionalParameterIdToken.Parameter.Values.FirstOrDefault();
                    context.UserInputMode = UserInputModeEnum.EditOptionalParameterId;
                }
            }

            // Only TextChanged with non-null text updates the edit token, so later steps see the
            // typed text already in the hierarchy; null text leaves the token unchanged.
            if (context.UserActionData.UserAction == UserActionEnum.TextChanged 
                && context.UserActionData.Text != null && context.EditToken != null)
            {
                context.EditToken.Text = context.UserActionData.Text;
            }

            // IsRegistered guards Create for function ids that have no analyzer; a null analyzer
            // or a null mode leaves IntradayMode at its current value.
            if (context.FunctionToken != null && Factory.IsRegistered<IFbFunctionAnalyzer>(context.FunctionToken.FunctionId))
            {
                var functionAnalyzer = Factory.Create<IFbFunctionAnalyzer>(context.FunctionToken.FunctionId);
                var intradayMode = functionAnalyzer?.GetIntradayMode(context.FunctionToken);
                if (intradayMode != null) context.IntradayMode = intradayMode.Value;
            }

            return context;
        }
    }
}
