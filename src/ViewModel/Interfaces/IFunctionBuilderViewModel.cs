using System.Collections.Generic;
using System.ComponentModel;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Programmatic/xunit test interface
    /// </summary>
    public interface IFunctionBuilderViewModel
    {
        /// <summary>
        /// Filled by Unity; used by tests and by code that drives the builder.
        /// </summary>
        [Dependency]
        IFbLogger Logger { get; set; }

        /// <summary>
        /// Injected Prism event bus.
        /// </summary>
        [Dependency]
        IEventAggregator EventAggregator { get; set; }

        // special access
        [Dependency]
        FbTokenHierarchyViewModel TokenHierarchyViewModel { get; set; }

        /// <summary>
        /// Handles the user actions that are dispatched.
        /// </summary>
        [Dependency]
        UserActionManager ActionManager { get; set; }

        /// <summary>
        /// Host of the builder, told about saves and exits.
        /// </summary>
        [Dependency]
        IHost Host { get; set; }

        /// <summary>
        /// Injected autocomplete control.
        /// </summary>
        [Dependency]
        IAutocomplete Autocomplete { get; set; }
        /// <summary>
        /// Read-only; changed through CycleDisplayMode.
        /// </summary>
        AutocompleteDisplayEnum CurrentAutocompleteDisplay { get; }

        /// <summary>
        /// Injected prompt service.
        /// </summary>
        [Dependency]
        IPrompt Prompt { get; set; }

        /// <summary>
        /// How tokens are displayed.
        /// </summary>
        TokenDisplayModeEnum TokenDisplayMode { get; set; }

        // DS
        IAutocompleteActionOnSelect AutocompleteActionOnSelect { get; set; }

        /// <summary>
        /// Holds the data used by tests.
        /// </summary>
        [Dependency]
        TestViewModel TestVm { get; set; }             // holder for all test data

        /// <summary>
        /// Whether the OK button is enabled.
        /// </summary>
        bool IsOkButtonEnabled { get; set; }

        // controls overall visibility of the adorner control containing the FB UI
        bool IsAdornerVisible { get; set; }

        /// <summary>
        /// Overload taking no hierarchy; it starts from an empty one.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Starts from an existing token hierarchy.
        /// </summary>
        void Initialize(IFbTokenHierarchy tokenHierarchy);

        /// <summary>
        /// Initializes without asynchronous steps, which makes it usable from tests.
        /// </summary>
        void InitializeSynchronous();

        // service populating meta fields for autocomplete display
        void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext);

        // essential dispatch interface for programmatic access - all message processing is surfaced through here
        void ApplyUserActionContext(UserActionContext context);

        // request values for external use - ticker strings, dates, expressions etc. passed in as exteranl values.
        void SetExternalValues(IEnumerable<ExternalValue> externalValues);

        // helper method
        void Dispose();

        // The property changed event is used on the outside by the IOC
        event PropertyChangedEventHandler PropertyChanged;
    }
}
