/*
 * Answers the autocomplete questions of an expression editor for the token the user is editing. It
 * chooses which kind of popup to show and builds a FunctionData snapshot from the token tree plus
 * function and parameter metadata. It then returns a Func that reports an IAsyncResult for the
 * display values; EndGetDisplayValues finishes that work by checking which Tuple type was stored
 * in AsyncState. Callers must invoke the Func from BeginGetDisplayValuesFunc and pass its result
 * to EndGetDisplayValues, so the tuple shapes built in one method must match the casts in the
 * other. Services come from Unity property injection, HostingApp is set by the caller, and one
 * lock object serializes the metadata reads in GetFunctionData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Async;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Parsers;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.Services.FunctionDataResolver;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Processor;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Unity;
using FunctionData = Talrotro.FunctionBuilder.Metadata.Data.FunctionData;
using IFunctionData = Talrotro.FunctionBuilder.Metadata.Data.Interfaces.IFunctionData;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    /// <summary>
    /// Holds no per-edit state, so one instance can serve successive edits. Its only mutable
    /// members are the injected services, HostingApp and the lock object.
    /// </summary>
    public class ModelMetadataHelper : IModelMetadataHelper
    {
        #region Properties

        /// <summary>
        /// Resolves named registrations at call time: flavor analyzers, set-provider services,
        /// custom metadata filters, the literal value dictionary and custom token processors.
        /// </summary>
        [Dependency] public IUnityContainer Container { get; set; }

        [Dependency] public IFbLogger Logger { get; set; }

        [Dependency] public IFunctionBuilderMetadata Metadata { get; set; }

        [Dependency] public IFunctionDataResolverService FunctionDataResolverService { get; set; }

        /// <summary>
        /// Copied into every FunctionData that GetFunctionData builds. In
        /// MergeMatchingLiteralValues it chooses how literal values are described, and under
        /// CustomModelHost it limits literals to the SECURITY parameter.
        /// </summary>
        public HostingAppEnum HostingApp { get; set; }

        #endregion

        #region Thread synchronization

        /// <summary>
        /// Locked only in GetFunctionData, around the metadata lookups and the filling of
        /// FunctionData. The other methods query Metadata without taking it.
        /// </summary>
        private object _syncObject = new object();

        #endregion

        #region IModelMetadataHelper Members

        /// <summary>
        /// Checks run in a fixed order and the first match wins. A function-id token with blank
        /// text gives ShowFunctionList, and with text gives ShowList. A parameter-id token gives
        /// ShowParameterIdList. A token inside a parameter can give ShowFieldList or
        /// ShowBqlPredicateUi from its metadata. Anything else gives ShowList. For example, a
        /// function-id token whose text is "  " counts as blank and yields ShowFunctionList.
        /// </summary>
        public AutocompleteViewModelActionEnum GetAutocompleteViewModelAction(IFbTextToken editToken)
        {
            if (editToken == null)
            {
                throw new ArgumentNullException("editToken");
            }

            // editToken is a unique identifier token that represents a potential function name/FunctionId
            var functionIdToken = editToken as IFbFunctionIdToken;
            if (functionIdToken != null)
            {
                if (!string.IsNullOrWhiteSpace(functionIdToken.Text))
                {
                    return AutocompleteViewModelActionEnum.ShowList;
                }
                return AutocompleteViewModelActionEnum.ShowFunctionList;
            }

            if (editToken is IFbParameterIdToken)
            {
                // User is editing the function's parameter Id field so show that list.
                return AutocompleteViewModelActionEnum.ShowParameterIdList;
            }

            // SeekUp searches the token's ancestors, so this covers text nested anywhere under a
            // parameter and not only its direct children.
            if (editToken.SeekUp<IFbParameterToken>() != null)
            {
                // this token is being edited by the user
                // user is editing parameter value data, obtain the ParameterMetadata
                IParameterMetadata parameterMetadata;
                if (TryGetParameterMetadata(editToken, out parameterMetadata))
                {
                    // The null check must come before Contains. Contains is a substring test, so
                    // any provider name that includes the KeyProvider enum name qualifies.
                    if (parameterMetadata.AsyncOverridesServiceProviderName != null)
                    {
                        if (parameterMetadata.AsyncOverridesServiceProviderName.Contains(SetProviderServices.KeyProvider.ToString()))
                        {
                            return AutocompleteViewModelActionEnum.ShowFieldList;
                        }
                    }

                    // Both ids are compared case-insensitively, so "filter" under a function with
                    // id "bchain" also opens the predicate UI.
                    if (parameterMetadata.Id.Equals("Filter", StringComparison.InvariantCultureIgnoreCase) &&
                        parameterMetadata.Parent.Id.Equals("BChain", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return AutocompleteViewModelActionEnum.ShowBqlPredicateUi;
                    }
                }
            }

            // Also reached when parameter metadata cannot be found or matches neither rule above.
            return AutocompleteViewModelActionEnum.ShowList;
        }

        /// <summary>
        /// Never returns null. When the token has no enclosing function token, or the function has
        /// no metadata, the result holds only HostingApp and possibly CurrentParameterValue.
        /// Otherwise it also holds the function metadata, one ParameterData per parameter id that
        /// resolves, the parameter being edited and the function flavor.
        /// </summary>
        public FunctionData GetFunctionData(IFbToken editToken)
        {
            if (editToken == null)
            {
                throw new ArgumentNullException("editToken");
            }

            var functionData = new FunctionData {HostingApp = this.HostingApp};
            
            // Obtain the parent IFbFunctionToken undr which this IFbToken resides.
            var functionToken = editToken.SeekUp<IFbFunctionToken>();
            if (functionToken != null)
            {
                lock (_syncObject)
                {
                    functionData.UniqueIdentifier = functionToken.UniqueIdentifier;

                    // Obtain the metadata associated with this IFbFunctionToken
                    IFunctionMetadata functionMetadata;
                    // useCache is false here and in the lookups below, so metadata is read fresh
                    // on each call.
                    if (Metadata.TryGetFunctionMetadata(functionToken.FunctionId, out functionMetadata, useCache: false))
                    {
                        functionData.FunctionMetadata = functionMetadata;

                        // Parameters without an id are skipped. ToList fixes the id list before
                        // the loop body runs. The TryGetMetadata calls in the loop write to the
                        // same functionMetadata variable that is read after the loop.
                        foreach (var parameterId in functionToken.Parameters.Select(p => p.ParameterId).Where(pid => pid != null).ToList())
                        {
                            // Obtain the metadata associated with the given parameterId
                            // Don't use cache because we may have replaced the trees after initial load
                            IParameterMetadata parameterMetadata;
                            if (Metadata.TryGetMetadata(functionToken.FunctionId, parameterId, out functionMetadata, out parameterMetadata, useCache: false))
                            {
                                // When two parameter tokens share an id, this picks the first one
                                // both times, and the second pass lands in the duplicate branch
                                // below.
                                var parameterToken = functionToken.Parameters.FirstOrDefault(p => p.ParameterId == parameterId);
                                if (parameterToken != null)
                                {
                                    // CurrentParameter is set to the parameter whose subtree
                                    // contains the exact token being edited, found by reference
                                    // equality.
                                    if (parameterToken.GetFirstMatchingToken(t => t == editToken) != null)
                                    {
                                        functionData.CurrentParameter = parameterMetadata;
                                    }

                                    // Each value becomes (UniqueIdentifier, string of its first
                                    // value part, IsValueLiteral). First requires every value to
                                    // have at least one value part.
                                    var parameterValue = parameterToken.Values.Select(v => new Tuple<Guid, string, bool>(v.UniqueIdentifier, v.ValueParts.First().GetStringValue(), v.IsValueLiteral)).ToList();
                                    // Parameters is keyed by parameter metadata, so a second token
                                    // with the same parameter id is logged as an error and not
                                    // added.
                                    if (!functionData.Parameters.ContainsKey(parameterMetadata))
                                    {
                                        // Retrieve the key and description to be used in the function data, which will be used to update the external model underlying the spreadsheet cell.
                                        var keyDescriptionTuple = parameterMetadata.GetParameterValueData(parameterValue);
                                        functionData.Parameters.Add(parameterMetadata, new Talrotro.FunctionBuilder.Metadata.Data.ParameterData(keyDescriptionTuple)
                                            {
                                                UniqueIdentifier = parameterToken.UniqueIdentifier
                                            });
                                    }
                                    else
                                    {
                                        var msg = string.Format("Duplicate parameter id {0} in GetFunctionData", parameterMetadata.Id);
                                        Logger.GetLogger(this).Error(msg);
                                    }
                                }
                            }
                        }

                        // The analyzer is resolved by the function's base id as a Unity
                        // registration name. It receives the FunctionData built so far, which
                        // already includes the parameters.
                        if (functionMetadata.IsSupportsFunctionFlavor)
                        {
                            var functionFlavorAnalyzer = Container.Resolve<IFunctionFlavorAnalyzer>(functionMetadata.GetBaseFunctionId());
                            if (functionFlavorAnalyzer != null)
                            {
                                functionData.FunctionFlavor = functionFlavorAnalyzer.GetFunctionFlavor(functionMetadata, functionData);
                            }
                        }
                    }
                }
            }

            // User is editing the text for a parameter value.
            var textToken = editToken as IFbTextToken;
            // Runs outside the lock and whether or not a function was found, so a bare text token
            // still reports what the user typed.
            if (textToken != null)
            {
                functionData.CurrentParameterValue = textToken.Text;
            }

            return functionData;
        }

        /// <summary>
        /// Removes all but the selected field from the function Data. Necessary for overrides.
        /// </summary>
        /// <param name="functionData">Function Metadata</param>
        /// <param name="selectedField">Specified field name</param>
        public void FilterFunctionDataForOverrides(IFunctionData functionData, string selectedField)
        {
            // Only parameters that both may have overrides and use per-value overrides are
            // trimmed; all others keep their values. Matching is ordinal and case-sensitive. For
            // example, values "A", "B", "a" with selectedField "a" leave only "a".
            foreach (var parameter in functionData.Parameters.Keys)
            {
                //Any field can have overrides, but not any values can.
                if (parameter.MayHaveOverrides && parameter.IsPerValueOverrides)
                {
                    //Removes all but the selected overridden value (selectedField)
                    functionData.Parameters[parameter].Values.RemoveAll(pvd => !string.Equals(pvd.StringValue, selectedField));
                }
            }
        }

        /// <summary>
        /// Returns a function that starts retrieving the values to use for autocompletion of the expression being edited.
        /// </summary>
        /// <param name="editToken">The token representing current expression.</param>
        public Func<IAsyncResult> BeginGetDisplayValuesFunc(IFbToken editToken)
        {
            // The branches below are tried in order and the first that applies returns:
            // function-id token, optional parameter-id token, optional parameter value token, then
            // a text token under a parameter value. Anything else gets an empty list. Work that
            // starts a lookup runs now; the returned Func only packages its state.
            if (editToken == null)
            {
                throw new ArgumentNullException("editToken");
            }

            // editToken is a unique identifier token that represents a potential function name/FunctionId
            var functionIdToken = editToken as IFbFunctionIdToken;
            // Because the initializer sits inside the lambda, the visible-function list is queried
            // when the Func is invoked, using the text at that moment. InhibitAcLiteralValueEditor
            // keeps the literal-editor entry out of the final list.
            if (functionIdToken != null)
            {
                return () => GenericAsyncResult<DisplayValuesResult>.CreateImmediateResult(editToken, new DisplayValuesResult
                {
                    InhibitAcLiteralValueEditor = true,
                    AutocompleteValueType = AutocompleteValueTypeEnum.FunctionNames,
                    KeyDescriptionTuples = Metadata.GetFunctionListDisplayValues(functionIdToken.Text, f => f.IsVisible)
                });
            }

            var parameterIdToken = editToken as IFbParameterIdToken;
            IFbParameterValueToken parameterValueToken;

            // User is editing the function's ParameterId field.
            // Make sure the parameter is optional.
            IFunctionMetadata functionMetadata;
            // Applies only to optional parameters whose function metadata is found under
            // OverloadedFunctionIdOrFunctionId. Mandatory parameters, and types not handled by the
            // switch, fall through to the later branches.
            if (parameterIdToken != null && !parameterIdToken.Parameter.IsMandatory && Metadata.TryGetFunctionMetadata(parameterIdToken.Function.OverloadedFunctionIdOrFunctionId, out functionMetadata, useCache: false))
            {
                var parameterType = parameterIdToken.Parameter.ParameterType;
                var functionData = GetFunctionData(editToken);
                var functionFlavor = functionData.FunctionFlavor;
                // The ticker comes from the first value of the function's security parameter and
                // travels in AsyncState to EndGetDisplayValues as its last tuple item.
                var securityTicker = GetSecurityTicker(functionMetadata, functionData);
                
                var displayValues = new List<KeyDescriptionTuple>();
                // Comma builds the optional parameter names now and returns them at once.
                // Positional starts an asynchronous set lookup. Unassigned does both, and
                // EndGetDisplayValues later merges the names with the set values.
                switch (parameterType)
                {
                    case FbParameterTypeEnum.Comma:
                        functionMetadata.GetOptionalParameterDisplayValues(displayValues, functionData, functionFlavor, GetFunctionMetadataCustomFilter(functionMetadata));
                        return () => GenericAsyncResult<DisplayValuesResult>.CreateImmediateResult(editToken,
                                   new DisplayValuesResult
                                   {
                                       AutocompleteValueType = AutocompleteValueTypeEnum.ParameterNames,
                                       KeyDescriptionTuples = displayValues
                                   });
                    case FbParameterTypeEnum.Positional:
                        // External values are resolved into functionData before it is handed to
                        // the set provider.
                        FunctionDataResolverService.ResolveExternalValues(functionData);
                        var overridesFieldsLookupService = Container.Resolve<IStandardSetProviderAsyncService>(
                            functionMetadata.GetAsyncOverridesServiceProviderName());
                        // BeginGetValuesOfSet runs here, not inside the Func. The Func copies
                        // IsCompleted and CompletedSynchronously as they are when it is invoked.
                        var overridesFieldsLookupResult = overridesFieldsLookupService.BeginGetValuesOfSet(functionData, null);
                        // The four-item tuple (service, async result, typed parameter id text,
                        // ticker) is how EndGetDisplayValues recognises this case. Changing its
                        // shape or item order breaks that match.
                        return () => new GenericAsyncResult<DisplayValuesResult>
                            {
                                IsCompleted = overridesFieldsLookupResult.IsCompleted,
                                AsyncWaitHandle = overridesFieldsLookupResult.AsyncWaitHandle,
                                AsyncState = new Tuple<IStandardSetProviderAsyncService, IAsyncResult, string, string>(overridesFieldsLookupService, overridesFieldsLookupResult, parameterIdToken.Text, securityTicker),
                                CompletedSynchronously = overridesFieldsLookupResult.CompletedSynchronously
                            };
                    case FbParameterTypeEnum.Unassigned:
                        functionMetadata.GetOptionalParameterDisplayValues(displayValues, functionData, functionFlavor, GetFunctionMetadataCustomFilter(functionMetadata));

                        FunctionDataResolverService.ResolveExternalValues(functionData);
                        var setProviderService = Container.Resolve<IStandardSetProviderAsyncService>(
                            functionMetadata.GetAsyncOverridesServiceProviderName());
                        var setResult = setProviderService.BeginGetValuesOfSet(functionData, null);
                        // The five-item tuple adds the optional parameter names computed above as
                        // Item3. EndGetDisplayValues tells it apart from the four-item tuple by
                        // type.
                        return () => new GenericAsyncResult<DisplayValuesResult>
                            {
                                IsCompleted = setResult.IsCompleted,
                                AsyncWaitHandle = setResult.AsyncWaitHandle,
                                AsyncState = new Tuple<IStandardSetProviderAsyncService, IAsyncResult, List<KeyDescriptionTuple>, string, string>(setProviderService, setResult, displayValues, parameterIdToken.Text, securityTicker),
                                CompletedSynchronously = setResult.CompletedSynchronously
                            };
                }
            }

            // User is editing a parameter value.
            // Condition will be met when a user starts typing a parameter value for a function and editToken will be the textbox in which the text is being typed.  
            parameterValueToken = editToken as IFbParameterValueToken;
            // Only for parameter values of assigned, optional parameters. Mandatory and unassigned
            // parameters go to the text-token branch below.
            if (parameterValueToken != null && !parameterValueToken.Parameter.IsUnassigned && !parameterValueToken.Parameter.IsMandatory)
            {
                IParameterMetadata parameterMetadata;
                // If the function has no metadata, functionMetadata stays null. The override
                // branch below then requires it before it calls
                // GetAsyncOverridesServiceProviderName.
                if (Metadata.TryGetMetadata(parameterValueToken.Function.OverloadedFunctionIdOrFunctionId, parameterValueToken.Parameter.ParameterId, out functionMetadata, out parameterMetadata, useCache: false))
                {
                    var functionData = GetFunctionData(editToken);

                    // The parameter's own lookup starts here. Its result is recovered in
                    // EndGetDisplayValues through the metadata stored as Item1.
                    var parameterValueToAutocompleteResult = parameterMetadata.BeginGetDisplayValues(functionData);

                    // useDefaultResultsMode tells the AC popup to suggest the default value or to display the suggestions it has.
                    // If the value is not the first value in the list and it is empty, indicates it just switch from a text box to AC value editor
                    var useDefaultResultsMode = parameterValueToken != parameterValueToken.Parameter.Values.First() && string.IsNullOrWhiteSpace(parameterValueToken.GetStringValue());

                    // The search text in the tuple is null, so EndGetDisplayValues does not add
                    // literal values for this case. IsDefaultResults is true only when the
                    // underlying result is a GenericAsyncResult of tuples that reports default
                    // results and the mode above is set.
                    return () => new GenericAsyncResult<DisplayValuesResult>
                    {
                        IsCompleted = parameterValueToAutocompleteResult.IsCompleted,
                        AsyncWaitHandle = parameterValueToAutocompleteResult.AsyncWaitHandle,
                        AsyncState = new Tuple<IParameterMetadata, IAsyncResult, string>(parameterMetadata, parameterValueToAutocompleteResult, null),
                        CompletedSynchronously = parameterValueToAutocompleteResult.CompletedSynchronously,
                        IsDefaultResults = parameterValueToAutocompleteResult is GenericAsyncResult<IEnumerable<KeyDescriptionTuple>> &&
                                           ((GenericAsyncResult<IEnumerable<KeyDescriptionTuple>>)parameterValueToAutocompleteResult).IsDefaultResults &&
                                           useDefaultResultsMode
                    };
                }

                // Reached only when parameter metadata is not found. An override needs a
                // positional parameter with a non-blank id, and function metadata from the lookup
                // above.
                if (functionMetadata != null && parameterValueToken.Parameter.ParameterType == FbParameterTypeEnum.Positional && !string.IsNullOrWhiteSpace(parameterValueToken.Parameter.ParameterId))
                {
                    // Possible override
                    var canProcessParameterMetadataDisplayValues = Container.Resolve<IStandardSetProviderAsyncService>(functionMetadata.GetAsyncOverridesServiceProviderName()) as IOverrideCacheService;
                    KeyDescriptionTuple overrideKdt;
                    if (canProcessParameterMetadataDisplayValues != null && canProcessParameterMetadataDisplayValues.TryGetOverrideFromCache(parameterValueToken.Parameter.ParameterId, out overrideKdt))
                    {
                        // An empty list with a display text. The extended description is shown
                        // when present, otherwise the plain description.
                        return () =>
                               GenericAsyncResult<DisplayValuesResult>.CreateImmediateResult(editToken, new DisplayValuesResult
                               {
                                   AutocompleteValueType = AutocompleteValueTypeEnum.None,
                                   KeyDescriptionTuples = new KeyDescriptionTuple[] {},
                                   DisplayText = overrideKdt.ExtendedDescription ?? overrideKdt.Description
                               });
                    }
                }
            }

            // User is editing the AC list for a given parameter.
            var textToken = editToken as IFbTextToken;
            // The parent must be a parameter value token with a parameter. Otherwise the method
            // falls through to the empty result.
            if (textToken != null)
            {
                parameterValueToken = textToken.Parent as IFbParameterValueToken;
                if (parameterValueToken != null && parameterValueToken.Parameter != null)
                {
                    var parameterToken = parameterValueToken.Parameter;
                    if (Metadata.TryGetFunctionMetadata(parameterToken.Function.OverloadedFunctionIdOrFunctionId, out functionMetadata, useCache: false))
                    {
                        var searchText = textToken.Text;
                        IParameterMetadata parameterMetadata = null;
                        if (!parameterToken.IsUnassigned)
                        {
                            // Unassigned parameters skip this lookup, so parameterMetadata stays
                            // null and only the Comma branch below can answer. This is the one
                            // lookup here that uses the cache.
                            functionMetadata.TryGetParameterMetadata(parameterToken.ParameterId, out parameterMetadata, useCache: true);
                        }
                        // Passing the text token makes CurrentParameterValue hold the typed text.
                        var functionData = GetFunctionData(textToken);

                        var displayValues = new List<KeyDescriptionTuple>();
                        if (parameterMetadata != null)
                        {
                            var parameterValueToAutocompleteResult = parameterMetadata.BeginGetDisplayValues(functionData);

                            // useDefaultResultsMode tells the AC popup to suggest the default value or to display the suggestions it has.
                            // If the value is not the first value in the list and it is empty, indicates it just switch from a text box to AC value editor
                            var useDefaultResultsMode = parameterValueToken != parameterToken.Values.First() && string.IsNullOrWhiteSpace(parameterValueToken.GetStringValue());

                            // Unlike the parameter value branch, this tuple carries the search
                            // text. EndGetDisplayValues then filters by it and adds matching
                            // literal values.
                            return () => new GenericAsyncResult<DisplayValuesResult>
                            {
                                IsCompleted = parameterValueToAutocompleteResult.IsCompleted,
                                AsyncWaitHandle = parameterValueToAutocompleteResult.AsyncWaitHandle,
                                AsyncState = new Tuple<IParameterMetadata, IAsyncResult, string>(parameterMetadata, parameterValueToAutocompleteResult, searchText),
                                CompletedSynchronously = parameterValueToAutocompleteResult.CompletedSynchronously,
                                IsDefaultResults = parameterValueToAutocompleteResult is GenericAsyncResult<IEnumerable<KeyDescriptionTuple>> &&
                                                   ((GenericAsyncResult<IEnumerable<KeyDescriptionTuple>>)parameterValueToAutocompleteResult).IsDefaultResults &&
                                                   useDefaultResultsMode
                            };
                        }

                        // Names are built synchronously with no function flavor and filtered by
                        // the typed text before the Func is returned.
                        if (parameterToken.ParameterType == FbParameterTypeEnum.Comma)
                        {
                            functionMetadata.GetOptionalParameterDisplayValues(displayValues, functionData, null, GetFunctionMetadataCustomFilter(functionMetadata));
                            return () => GenericAsyncResult<DisplayValuesResult>.CreateImmediateResult(editToken,
                                       new DisplayValuesResult
                                       {
                                           AutocompleteValueType = AutocompleteValueTypeEnum.ParameterNames,
                                           KeyDescriptionTuples = KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(displayValues, searchText)
                                       });
                        }
                    }
                }
            }

            // This empty result does not set InhibitAcLiteralValueEditor, so EndGetDisplayValues
            // can still prepend the literal-editor entry.
            return () => GenericAsyncResult<DisplayValuesResult>.CreateImmediateResult(editToken,
                        new DisplayValuesResult
                        {
                            AutocompleteValueType = AutocompleteValueTypeEnum.None,
                            KeyDescriptionTuples = new KeyDescriptionTuple[] {}
                        });
        }

        /// <summary>
        /// Dispatches on the exact AsyncState tuple type: a three-item parameter-metadata tuple,
        /// the four-item set tuple, the five-item set-plus-names tuple, or otherwise the immediate
        /// Result. The tuple types are distinct, so at most one cast succeeds.
        /// </summary>
        public DisplayValuesResult EndGetDisplayValues(IAsyncResult result)
        {
            var baseResult = result as GenericAsyncResult<DisplayValuesResult>;
            if (baseResult != null)
            {
                // acResultState is from a parameter metadata list with drop down type other than AsyncStandardSetProvider (realtime server data source)
                var acResultState = baseResult.AsyncState as Tuple<IParameterMetadata, IAsyncResult, string>;
                if (acResultState != null)
                {
                    // The parameter's values are filtered by the search text with keys starting
                    // with it preferred. Literal values matching the same text are then placed in
                    // front.
                    var matchingTuples = KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(acResultState.Item1.EndGetDisplayValues(acResultState.Item2), acResultState.Item3).ToList();
                    // include literal values in result, if any
                    matchingTuples = MergeMatchingLiteralValues(acResultState.Item1, matchingTuples, acResultState.Item3).ToList();
                    return new DisplayValuesResult
                    {
                        AutocompleteValueType = AutocompleteValueTypeEnum.FunctionOptions,
                        KeyDescriptionTuples = PrependAcLiteralValueEditor(baseResult, matchingTuples),
                        IsDefaultResults = baseResult.IsDefaultResults,
                        DisplayText = GetDisplayText(acResultState.Item1, matchingTuples)
                    };
                }

                var defaultSetMetadataState = baseResult.AsyncState as Tuple<IStandardSetProviderAsyncService, IAsyncResult, string, string>;
                if (defaultSetMetadataState != null)
                {
                    // IsNotFilterable is set to false on every tuple the set service returns,
                    // before they are filtered by the typed parameter id text.
                    var matchingTuples = defaultSetMetadataState.Item1.EndGetValuesOfSet(defaultSetMetadataState.Item2).ToList();
                    matchingTuples.ForEach(kdt => kdt.IsNotFilterable = false);
                    matchingTuples = KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(matchingTuples, defaultSetMetadataState.Item3).ToList();
                    return new DisplayValuesResult
                    {
                        AutocompleteValueType = AutocompleteValueTypeEnum.ParameterNames,
                        KeyDescriptionTuples = PrependAcLiteralValueEditor(baseResult, matchingTuples),
                        SecurityTicker = defaultSetMetadataState.Item4,
                        IsDefaultResults = baseResult.IsDefaultResults
                    };
                }

                var setMetadataState = baseResult.AsyncState as Tuple<IStandardSetProviderAsyncService, IAsyncResult, List<KeyDescriptionTuple>, string, string>;
                if (setMetadataState != null)
                {
                    var unfilteredSetTuples = setMetadataState.Item1.EndGetValuesOfSet(setMetadataState.Item2).ToList();
                    unfilteredSetTuples.ForEach(kdt => kdt.IsNotFilterable = false);
                    // Set values that match the typed text come first. Optional parameter names
                    // are appended only when their key is not already present. For example, set
                    // keys {A, B} and names {B, C} give A, B, C.
                    var setTuples = KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(unfilteredSetTuples, setMetadataState.Item4).ToList();
                    var overrideKeys = new HashSet<string>(setTuples.Select(kdt => kdt.Key));
                    setTuples.AddRange(setMetadataState.Item3.Where(kdt => !overrideKeys.Contains(kdt.Key)));

                    // no sorting necessary for both showquery and GetValuesOfSet autocompletion, which
                    // allows GetValuesOfSet uses ranking to display best values first
                    var listViewItems = setMetadataState.Item3.Any(kdt => kdt.Key == "showquery") ?
                            setTuples : setTuples.OrderBy(rv => rv.Key).ToList();
                    return new DisplayValuesResult
                    {
                        AutocompleteValueType = AutocompleteValueTypeEnum.ParameterNames,
                        KeyDescriptionTuples = PrependAcLiteralValueEditor(baseResult, listViewItems),
                        SecurityTicker = setMetadataState.Item5,
                        IsDefaultResults = string.IsNullOrWhiteSpace(setMetadataState.Item4)
                    };
                }

                // Immediate results from CreateImmediateResult end here. Their values are passed
                // through unchanged apart from the literal-editor entry, and IsDefaultResults is
                // always false.
                return new DisplayValuesResult
                {
                    AutocompleteValueType = baseResult.Result.AutocompleteValueType,
                    KeyDescriptionTuples = PrependAcLiteralValueEditor(baseResult, baseResult.Result.KeyDescriptionTuples),
                    SecurityTicker = baseResult.Result.SecurityTicker,
                    DisplayText = baseResult.Result.DisplayText,
                    IsDefaultResults = false
                };
            }

            // Any IAsyncResult that is not a GenericAsyncResult of DisplayValuesResult yields
            // null.
            return null;
        }

        #endregion

        #region IModelMetadataHelper Members

        /// <summary>
        /// A null kdts throws. A blank search string returns kdts unchanged. Otherwise literal keys
        /// from the shared dictionary are sorted, kept when they start with the search text,
        /// compared case-insensitively, and placed before kdts. For example, keys "Beta", "alto",
        /// "Alpha" with search "al" put "Alpha" and "alto" in front.
        /// </summary>
        private IEnumerable<KeyDescriptionTuple> MergeMatchingLiteralValues(IParameterMetadata parameter, IEnumerable<KeyDescriptionTuple> kdts, string searchString)
        {
            if (kdts == null)
            {
                throw new ArgumentNullException("kdts");
            }
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return kdts;
            }
            var literalValueDictionary = Container.Resolve<ILiteralValueConcurrentDictionary>();
            var literalKdts = new List<KeyDescriptionTuple>();

            // show all literal values for most data bindings, but show only literal values
            // in Name cells for Bookmark data bindings
            if (HostingApp != HostingAppEnum.CustomModelHost || string.Equals(parameter.Id, "SECURITY", StringComparison.InvariantCultureIgnoreCase))
            {
                // AddRange enumerates the query at once, so each description is built from the
                // dictionary as it is during this call.
                literalKdts.AddRange(literalValueDictionary.Keys.OrderBy(k => k).Where(k => k.StartsWith(searchString, StringComparison.InvariantCultureIgnoreCase))
                    .Select(k =>
                    {
                        var kdt = new KeyDescriptionTuple { Key = k, Description = k,  Action = KeyDescriptionActionEnum.None, IsValueLiteral = true };
                        switch (HostingApp)
                        {
                            case HostingAppEnum.Excel:
                                // The description includes the dictionary's value for the key, or
                                // an empty string when that value is null.
                                kdt.Description = string.Format("Excel Named Range ({0})", literalValueDictionary[k] ?? string.Empty);
                                break;
                            case HostingAppEnum.CustomModelHost:
                                kdt.Description = string.Format("Talrotro Bookmark ({0})", literalValueDictionary[k] ?? string.Empty);
                                break;
                            default:
                                kdt.Description = k;
                                break;
                        }
                        return kdt;
                    }));
            }

            literalKdts.AddRange(kdts);
            return literalKdts.AsEnumerable();
        }

        /// <summary>
        /// Returns kdts unchanged for default results, or when the immediate result asked to
        /// suppress the editor. Otherwise it returns a new list with the literal-editor entry at
        /// index 0. For example, three tuples become four.
        /// </summary>
        private IEnumerable<KeyDescriptionTuple> PrependAcLiteralValueEditor(GenericAsyncResult<DisplayValuesResult> dvr, IEnumerable<KeyDescriptionTuple> kdts)
        {
            if (dvr == null)
            {
                throw new ArgumentNullException("dvr");
            }
            if (dvr.IsDefaultResults)
            {
                return kdts;
            }
            if (dvr.Result != null && dvr.Result.InhibitAcLiteralValueEditor)
            {
                return kdts;
            }


            var kdtList = new List<KeyDescriptionTuple>
            {
                new KeyDescriptionTuple
                {
                    Key = "AcLiteralValueEditor",
                    DisplayName = "A cell reference, range, or Excel Expression",
                    Action = KeyDescriptionActionEnum.AcLiteralValueEditor,
                    IsNotFilterable = true 
                }
            };
            kdtList.AddRange(kdts);
            return kdtList.AsEnumerable();
        }

        /// <summary>
        /// Returns null when the metadata names no filter. Otherwise it resolves the filter by its
        /// trimmed name, so surrounding spaces in the metadata do not change the registration name.
        /// </summary>
        private IFunctionMetadataCustomFilter GetFunctionMetadataCustomFilter(IFunctionMetadata functionMetadata)
        {
            IFunctionMetadataCustomFilter customFilter = null;
            if (!string.IsNullOrWhiteSpace(functionMetadata.CustomFunctionMetadataFilterName))
            {
                customFilter = Container.Resolve<IFunctionMetadataCustomFilter>(functionMetadata.CustomFunctionMetadataFilterName.Trim());
            }

            return customFilter;
        }

        /// <summary>
        /// Performs any necessary processing of the editToken's literal value in order to prevent or handle conflicts that
        /// arise when publishing programmatically with Word.
        /// </summary>
        /// <param name="tokenHierarchy" />
        public void FixLiteralValuesForWord(IFbTokenHierarchy tokenHierarchy)
        {
            // Every text part of every SECURITY parameter value (case-insensitive id) whose text
            // is a literal dictionary key is wrapped in square brackets, changing the tokens in
            // place. For example, a key "X" becomes "[X]". ToList materializes the matches before
            // any text is changed.
            var literalValueDictionary = Container.Resolve<ILiteralValueConcurrentDictionary>();
            tokenHierarchy.GetAllSubTokens().OfType<IFbParameterToken>()
                .Where(p => string.Equals("SECURITY", p.ParameterId, StringComparison.InvariantCultureIgnoreCase))
                .SelectMany(p => p.Values)
                .SelectMany(pv => pv.ValueParts)
                .OfType<IFbTextToken>()
                .ToList()
                .ForEach(vptt =>
                {
                    if (literalValueDictionary.ContainsKey(vptt.Text))
                    {
                        // Word drops the braces
                        vptt.Text = "[" + vptt.Text + "]";
                    }
                });
        }

        /// <summary>
        /// Returns false for a null token, for a parent that is not a parameter value token, or
        /// when no metadata matches. The lookup uses FunctionId, not
        /// OverloadedFunctionIdOrFunctionId, and bypasses the cache.
        /// </summary>
        public bool TryGetParameterMetadata(IFbTextToken editToken, out IParameterMetadata parameterMetadata)
        {
            parameterMetadata = null;
            var parameterValueToken = editToken?.Parent as IFbParameterValueToken;
            if (parameterValueToken != null && parameterValueToken.Parameter != null)
            {
                var parameterToken = parameterValueToken.Parameter;

                // Obtain the metadata associated with the given parameterId
                IFunctionMetadata functionMetadata;
                if (Metadata.TryGetMetadata(parameterToken.Function.FunctionId, parameterToken.ParameterId, out functionMetadata, out parameterMetadata, useCache: false))
                {
                    return true;
                }
            }
            return false;
        }

        [Obsolete]
        public bool TryGetCustomParameterValueEditor(IFbTextToken editToken, out BaseUserActionProcessor userActionProcessor)
        {
            IParameterMetadata parameterMetadata;
            // The processor is resolved by name only when the parameter's metadata names one.
            if (TryGetParameterMetadata(editToken, out parameterMetadata) && !string.IsNullOrWhiteSpace(parameterMetadata.CustomTokenProcessorName))
            {
                // might want to cache resolves in future, although Unity seems to be smart enough to do this on its own
                try
                {
                    userActionProcessor = Container.Resolve<BaseUserActionProcessor>(parameterMetadata.CustomTokenProcessorName);
                    return true;
                }
                catch (Exception exception)
                {
                    // A failed resolution is logged and treated like a missing processor, so
                    // callers get false with a null processor.
                    Logger.GetLogger(this).ErrorException(string.Format("Can't resolve CustomTokenProcessorName {0}", parameterMetadata.CustomTokenProcessorName), exception);
                }
            }
            userActionProcessor = null;
            return false;
        }

        public bool GetIsUnassignedParameterId(string functionId, string putativeOptionalParameterId)
        {
            IFunctionMetadata functionMetadata;
            IParameterMetadata parameterMetadata;
            // True only when metadata exists for the pair and the parameter is optional. An
            // unknown id gives false.
            return Metadata.TryGetMetadata(functionId, putativeOptionalParameterId, out functionMetadata, out parameterMetadata, useCache: false) && !parameterMetadata.IsMandatory;
        }

        /// <summary>
        /// Formats a date value to the appropriate format according to the metadata.
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="parameterValueTokenViewModel"></param>
        public void FormatExternalValue(ExternalValue ev, IFbParameterValueTokenViewModel parameterValueTokenViewModel)
        {
            // The function id comes from the function token view model's text. Nothing changes
            // when the resolved value is blank, the view models are not nested as expected, or
            // metadata is missing.
            if (parameterValueTokenViewModel == null)
            {
                return;
            }
            var parameterTokenViewModel = parameterValueTokenViewModel.Parent as IFbParameterTokenViewModel;
            if (!string.IsNullOrWhiteSpace(ev.ResolvedValue) && parameterTokenViewModel != null)
            {
                var functionTokenViewModel = parameterTokenViewModel.Parent as IFbFunctionTokenViewModel;
                if (functionTokenViewModel != null)
                {
                    IFunctionMetadata functionMetadata;
                    IParameterMetadata parameterMetadata;
                    if (Metadata.TryGetMetadata(functionTokenViewModel.FunctionIdToken.Text, parameterTokenViewModel.ParameterId, out functionMetadata, out parameterMetadata, useCache: false))
                    {
                        if (parameterMetadata.BbParameterDataType == BbParameterDataTypeEnum.Date ||
                            parameterMetadata.BbParameterDataType == BbParameterDataTypeEnum.DateTime)
                        {
                            DateTime date;
                            // Values that do not parse as dates are left as they are. Parsed ones
                            // use the current culture's short date for Date, and short date plus a
                            // space plus short time for DateTime.
                            if (ExcelDateTimeParser.TryGetExcelDate(ev.ResolvedValue, out date))
                            {
                                // Format date to what comes from metadata, since Excel does not know about Date/Time
                                ev.ResolvedValue = parameterMetadata.BbParameterDataType == BbParameterDataTypeEnum.Date 
                                    ? date.ToShortDateString()
                                    : date.ToShortDateString() + " " + date.ToShortTimeString();
                            }
                        }
                    }
                }
            }
        }

        #endregion
        #region Private methods 
        private string GetSecurityTicker(IFunctionMetadata functionMetadata, FunctionData functionData)
        {
            // The security parameter is the first metadata parameter whose values provider name
            // equals the SecurityEntitySetProvider enum name.
            var securityParameter = functionMetadata.Parameters.FirstOrDefault(pmd => SetProviderServices.SecurityEntitySetProvider.ToString() == pmd.AsyncValuesServiceProviderName);
            if (securityParameter != null)
            {
                Talrotro.FunctionBuilder.Metadata.Data.Interfaces.IParameterData parameterData;
                if (functionData.Parameters.TryGetValue(securityParameter, out parameterData))
                {
                    // Returns the first value's string, or null when that parameter is absent from
                    // FunctionData or has no values.
                    if(parameterData.Values.Any())
                    {
                        return parameterData.Values.First().StringValue;
                    }
                }
            }
            return null;
        }

        private static string GetDisplayText(IParameterMetadata parameterMetadata, IEnumerable<KeyDescriptionTuple> kdts)
        {
            // kdts must not be null. The long description is used only as a fallback when the
            // filtered list is empty.
            if (parameterMetadata != null && !kdts.Any())
            {
                return parameterMetadata.LongDescription;
            }
            return null;
        }

        #endregion

    }
}
