/*
 * Wires the builder into the host's Unity container and builds the view the host shows. Register
 * must finish before the view model is resolved, because every dependency of the view model comes
 * from these registrations. Registrations with ContainerControlledLifetimeManager give one shared
 * instance per container; those without it give a new instance on each resolve. Named
 * registrations let code choose an implementation by a string key: set providers by parameter
 * kind, hint processors, analyzers by function id and autocomplete view models. The autocomplete
 * view models go through IUnityFactory rather than the container directly.
 */
using System;
using System.Collections.Generic;
using Markout.Input.Interfaces;
using Markout.Input.Parser;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Parsers;
using Talrotro.FunctionBuilder.DataServer;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Parsers;
using Talrotro.FunctionBuilder.Model.Analyzers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Services.BChain;
using Talrotro.FunctionBuilder.Services.DynamicParameter;
using Talrotro.FunctionBuilder.Services.FunctionDataResolver;
using Talrotro.FunctionBuilder.Services.Preferences;
using Talrotro.FunctionBuilder.Services.SetProvider;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.ExternalValueManagement;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.Hintage.Processor;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.MarkoutTagResolvers;
using Talrotro.FunctionBuilder.UI.Parser.ExpressionParser2;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Analyzers;
using Talrotro.FunctionBuilder.UI.UserInput.ErrorsAndWarnings;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Processor;
using Talrotro.FunctionBuilder.UI.View;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2;
using Talrotro.FunctionBuilder.UI.ViewModel.FilterUi;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Talrotro.FunctionBuilder.ValueService;
using Unity;
using Unity.Lifetime;

namespace Talrotro.FunctionBuilder.UI.DependencyInjection
{
    /// <summary>
    /// The start the host calls: registers the builder's classes, the product's services and the data
    /// server's stand-ins in the host's container, resolves the view model, which subscribes its events
    /// and creates the user action manager, and builds the panel the host shows.
    /// </summary>
    public static class FunctionBuilderStart
    {
        public static FunctionBuilderContainerView Start(IUnityContainer container, IHost host)
        {
            Register(container, host);
            // Registered as a singleton, so any later resolve of FunctionBuilderViewModel returns
            // this same instance.
            var viewModel = container.Resolve<FunctionBuilderViewModel>();
            // The container view's data context is the host; the builder view inside it gets the view model.
            var view = new FunctionBuilderContainerView { DataContext = host };
            view.FbView.DataContext = viewModel;
            return view;
        }

        public static void Register(IUnityContainer container, IHost host)
        {
            // Registered as an instance, so every class that asks for IHost receives the host
            // object passed in.
            container.RegisterInstance(host);
            // One aggregator for the whole builder, so publishers such as the token handlers,
            // which send through the view model's EventAggregator, and their subscribers meet on
            // the same instance.
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFbLogger, FbLogger>(new ContainerControlledLifetimeManager());
            // A singleton, because RegisterAutocompleteViewModels resolves it and registers
            // through it after the other registrations.
            container.RegisterType<IUnityFactory, UnityFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<FunctionBuilderViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<UserActionManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<DispatcherFunctionProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<EditCancellationDataHolder>(new ContainerControlledLifetimeManager());
            // The concrete helper is a singleton; the interface mapping below carries no lifetime
            // manager of its own.
            container.RegisterType<ModelMetadataHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IModelMetadataHelper, ModelMetadataHelper>();
            container.RegisterType<IAutocomplete, AutocompleteControllerViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPrompt, PromptViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IHintManager, HintManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IHintViewModel, HintViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IExternalValueManager, ExternalValueManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IErrorsAndWarningsProcessor, ErrorsAndWarningsProcessor>(new ContainerControlledLifetimeManager());
            // Analyzers, helpers, parsers and formatters from here down have no lifetime manager,
            // so each resolve creates a new one.
            container.RegisterType<IUserActionAnalyzer, UserActionAnalyzer>();
            container.RegisterType<IUserActionProcessorHelper, UserActionProcessorHelper>();
            container.RegisterType<IPrependAndAppendTokenAnalyzer, PrependAndAppendTokenAnalyzer>();
            container.RegisterType<IUiAutomationHelper, UiAutomationHelper>();
            container.RegisterType<IExpressionParser, FbExpressionParser2>();
            container.RegisterType<IExpressionFormatter, ExpressionFormatter>();
            container.RegisterType<IExcelEvaluator, ExcelEvaluator>();
            container.RegisterType<IExcelRefAndRangeParser, ExcelRefAndRangeParser>();

            // Order matters only for the last call, which resolves the factory registered above.
            RegisterTokens(container);
            RegisterServices(container);
            RegisterNamed(container);
            RegisterAutocompleteViewModels(container.Resolve<IUnityFactory>());
        }

        private static void RegisterTokens(IUnityContainer container)
        {
            // Token types are transient, so each token in a hierarchy gets its own instance.
            container.RegisterType<IFbTokenHierarchy, FbTokenHierarchy>();
            container.RegisterType<IFbFunctionToken, FbFunctionToken>();
            container.RegisterType<IFbFunctionIdToken, FbFunctionIdToken>();
            container.RegisterType<IFbParameterToken, FbParameterToken>();
            container.RegisterType<IFbParameterIdToken, FbParameterIdToken>();
            container.RegisterType<IFbParameterValueToken, FbParameterValueToken>();
            container.RegisterType<IFbParameterValueOverrideToken, FbParameterValueOverrideToken>();
            container.RegisterType<IFbTextBlockToken, FbTextBlockToken>();
            container.RegisterType<IFbTextToken, FbTextToken>();
            container.RegisterType<IFbLiteralToken, FbLiteralToken>();
            container.RegisterType<IFbBlobToken, FbBlobToken>();
        }

        private static void RegisterServices(IUnityContainer container)
        {
            // The metadata is given a lambda rather than the providers, so the name is resolved
            // when a provider is asked for. Providers registered further down are therefore found;
            // for example, "TimeZone" yields the shared TimeZoneService.
            container.RegisterInstance<IFunctionBuilderMetadata>(new FunctionBuilderMetadata(name => container.Resolve<IStandardSetProviderAsyncService>(name)));
            container.RegisterType<IExternalValueReferenceParser, ExternalValueReferenceParser>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPreferencesService, PreferencesService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFunctionDataResolverService, FunctionDataResolverService>(new ContainerControlledLifetimeManager());
            // RegisterFactory creates a new DynamicParameterService on each resolve, and its
            // resolver uses the container handed to the factory.
            container.RegisterFactory<IDynamicParameterService>(c => new DynamicParameterService(name => c.Resolve<IStandardSetProviderAsyncService>(name)));

            // The data server's and the spreadsheet's stand-ins.
            var spreadsheet = new Spreadsheet();
            // The one spreadsheet object serves both interfaces, so external values and literal
            // values share its state.
            container.RegisterInstance<IExternalValueService>(spreadsheet);
            container.RegisterInstance<ILiteralValueConcurrentDictionary>(spreadsheet);
            var savedSearches = new SavedSearchService();
            // One saved-search object under the same name for two interfaces, so both resolve to
            // the same instance.
            container.RegisterInstance<IStandardSetProviderAsyncService>("ScreenerCriteriaAsyncService", savedSearches);
            container.RegisterInstance<IAsyncService<int, IEnumerable<string>>>("ScreenerCriteriaAsyncService", savedSearches);
            // Named singletons: each name keeps one provider instance for the container's life.
            container.RegisterType<IStandardSetProviderAsyncService, SecuritySearchService>("SecurityEntitySetProvider", new ContainerControlledLifetimeManager());
            container.RegisterType<IStandardSetProviderAsyncService, FieldSearchService>("OverridableFieldMnemonics", new ContainerControlledLifetimeManager());
            container.RegisterType<IStandardSetProviderAsyncService, OverridesService>("KeyProvider", new ContainerControlledLifetimeManager());
            // SecurityMarketSectorService completes the typed security with each market sector,
            // and TimeZoneService gives the fixed zone list.
            container.RegisterType<IStandardSetProviderAsyncService, SecurityMarketSectorService>("SecurityMarketSector", new ContainerControlledLifetimeManager());
            container.RegisterType<IStandardSetProviderAsyncService, TimeZoneService>("TimeZone", new ContainerControlledLifetimeManager());
            container.RegisterType<ISearchService, BChainFieldsService>("BChainFieldsService", new ContainerControlledLifetimeManager());
            container.RegisterType<ISearchService, BqlEnumeratedFieldValueService>("BqlEnumeratedFieldValues", new ContainerControlledLifetimeManager());
            // These four search services have no lifetime manager, so each resolve by name creates
            // a new instance.
            container.RegisterType<ISearchService, BqlRelationalOperatorsService>("BqlRelationalOperators");
            container.RegisterType<ISearchService, BqlLogicalOperatorsService>("BqlLogicalOperators");
            container.RegisterType<ISearchService, BqlEqualityValuesService>("BqlEqualityValues");
            container.RegisterType<ISearchService, BqlDefaultValuesService>("BqlDefaultValues");
            container.RegisterType<IFieldValueLookupAsyncService, FieldValueLookupService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFieldOverridesLookupService, FieldOverridesLookupService>(new ContainerControlledLifetimeManager());
        }

        private static void RegisterNamed(IUnityContainer container)
        {
            // The first five names come from HintManager's constants, so the manager and these
            // registrations agree; the others are literal strings and must match the names used
            // when resolving.
            container.RegisterType<IHintProcessor, FunctionIdHintProcessor>(HintManager.NameOfFunctionIdProcessor);
            container.RegisterType<IHintProcessor, KnownParameterHintProcessor>(HintManager.NameOfKnownParameterIdProcessor);
            container.RegisterType<IHintProcessor, OptionalParameterIdHintProcessor>(HintManager.NameOfOptionalParameterIdProcessor);
            container.RegisterType<IHintProcessor, OptionalParameterHintProcessor>(HintManager.NameOfOptionalParameterProcessor);
            container.RegisterType<IHintProcessor, TextBlockHintProcessor>(HintManager.NameOfTextBlockProcessor);
            container.RegisterType<IHintProcessor, SecuritiesParameterHintProcessor>("SecuritiesParameterHintProcessor");
            container.RegisterType<IHintProcessor, FieldsParameterHintProcessor>("FieldsParameterHintProcessor");
            container.RegisterType<IHintProcessor, DateParameterHintProcessor>("DateParameterHintProcessor");
            container.RegisterType<IHintProcessor, OptionalParameterTogglableQuoteHintProcessor>("OptionalParameterTogglableQuoteHintProcessor");
            container.RegisterType<IHintProcessor, ListlessMandatoryParameterHintProcessor>("ListlessMandatoryParameterHintProcessor");
            container.RegisterType<IHintProcessor, ListlessOptionalParameterHintProcessor>("ListlessOptionalParameterHintProcessor");
            container.RegisterType<BaseUserActionProcessor, BDHFieldsParameterTokenProcessor>("BDHFieldsParameterTokenProcessor");
            // Flavor analyzers are keyed by the function id they handle.
            container.RegisterType<IFunctionFlavorAnalyzer, FunctionFlavorAnalyzerBdh>("BDH");
            container.RegisterType<IFunctionFlavorAnalyzer, FunctionFlavorAnalyzerBsrch>("BSRCH");
            container.RegisterType<IExternalTagResolver, CommodityTickerMarkoutTagResolver>("CommodityTickerMarkoutTagResolver");
            container.RegisterType<ViewModel.AC.AutocompleteListViewModel>("BChainPredicateAutocompleteList");
            // FaqViewModel sets the macros on the parser that FaqEntryViewModel parses with, so it is one instance.
            container.RegisterType<MarkoutParser>("FaqMarkoutParser", new ContainerControlledLifetimeManager());
            // Per resolve and under a different name, so hint parsing never gets the FAQ's shared
            // parser with its macros.
            container.RegisterType<MarkoutParser>("HintMarkoutParser");
        }

        private static void RegisterAutocompleteViewModels(IUnityFactory factory)
        {
            // Registered through the factory under "Ac" names; without a lifetime manager each
            // request creates a new view model.
            factory.Register<IAutocompleteViewModel, AutocompleteListViewModel>("AcList");
            factory.Register<IAutocompleteViewModel, AutocompleteFunctionListViewModel>("AcFunctionList");
            // Initialize resets the field list because the host keeps it between sessions.
            factory.Register<IAutocompleteViewModel, AutocompleteFieldListViewModel>("AcFieldList", new ContainerControlledLifetimeManager());
            factory.Register<IAutocompleteViewModel, PickFromCalendarViewModel>("AcPickDateFromCalendar");
            factory.Register<IAutocompleteViewModel, TypeADateViewModel>("AcTypeADate");
            factory.Register<IAutocompleteViewModel, CalendarOrFiscalPeriodViewModel>("AcCalendarOrFiscalPeriod");
            factory.Register<IAutocompleteViewModel, DateRelativeToTodayViewModel>("AcDateRelativeToToday");
            factory.Register<IAutocompleteViewModel, DateRelativeToStartDateViewModel>("AcDateRelativeToStartDate");
            factory.Register<IAutocompleteViewModel, DateRelativeToEndDateViewModel>("AcDateRelativeToEndDate");
            factory.Register<IAutocompleteViewModel, DeltaDateViewModel>("AcDeltaDate");
            factory.Register<IAutocompleteViewModel, AutocompleteDerivativeIdentifierViewModel>("AcDerivativeIdentifier");
            factory.Register<IAutocompleteViewModel, BqrWindowEditorViewModel>("AcBqrWindowEditor");
            // One editor: each instance subscribes the predicate events and keeps them.
            factory.Register<IAutocompleteViewModel, BChainPredicateAutocompleteViewModel>("AcBqlPredicateEditor", new ContainerControlledLifetimeManager());
            factory.Register<IAutocompleteFilterUiViewModel, AutocompleteParameterIdFilterUiViewModel>("AcFilterUiParameterId");
            // Each function analyzer is keyed by its own FunctionId constant.
            factory.Register<IFbFunctionAnalyzer, FunctionAnalyzerBDH>(FunctionAnalyzerBDH.FunctionId);
            factory.Register<IFbFunctionAnalyzer, FunctionAnalyzerBQR>(FunctionAnalyzerBQR.FunctionId);
            factory.Register<IFbFunctionAnalyzer, FunctionAnalyzerBTH>(FunctionAnalyzerBTH.FunctionId);
        }
    }
}
