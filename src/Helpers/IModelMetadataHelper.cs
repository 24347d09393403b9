/*
 * Answers metadata questions about the tokens being edited. It tells which autocomplete action
 * fits a text token and gives the function data behind a token. It also fetches display values and
 * looks for a custom parameter value editor. Unity injects Metadata through the Dependency
 * attribute, and HostingApp is settable state.
 */
using System;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Processor;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public interface IModelMetadataHelper
    {
        [Dependency]
        IFunctionBuilderMetadata Metadata { get; set; }
        HostingAppEnum HostingApp { get; set; }

        AutocompleteViewModelActionEnum GetAutocompleteViewModelAction(IFbTextToken editToken);
        FunctionData GetFunctionData(IFbToken editToken);
        void FilterFunctionDataForOverrides(IFunctionData functionData, string selectedField);
        /// <summary>
        /// Display values use the Begin/End asynchronous style: this returns a delegate that yields
        /// an IAsyncResult, and that result is what EndGetDisplayValues takes.
        /// </summary>
        Func<IAsyncResult> BeginGetDisplayValuesFunc(IFbToken editToken);
        DisplayValuesResult EndGetDisplayValues(IAsyncResult result);
        void FixLiteralValuesForWord(IFbTokenHierarchy tokenHierarchy);
        bool TryGetCustomParameterValueEditor(IFbTextToken editToken,
            out BaseUserActionProcessor userActionProcessor);

        void FormatExternalValue(Common.Data.ExternalValue ev,
            IFbParameterValueTokenViewModel parameterValueTokenViewModel);
    }
}
