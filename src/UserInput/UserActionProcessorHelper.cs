using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.Common.Enumerations;
using System;
using System.Linq;
using System.Collections.Generic;
using Unity;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Resources;

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    public class UserActionProcessorHelper : IUserActionProcessorHelper
    {
        [Dependency]
        public IFbLogger Logger { get; set; }

        [Dependency]
        public IFunctionBuilderMetadata Metadata { get; set; }

        public void SpecialTokenHierarchyProcessingOnInitialization(IUserActionContext context)
        {
            // special handling for legacy annoyance of number of fields implying one time period.
            if (context.FunctionToken != null && string.Equals(context.FunctionToken.FunctionId, "BDH", StringComparison.InvariantCultureIgnoreCase))
            {
                // Only the first parameter value of Fields is tested there, and that method may
                // rename the function and drop multi-value support.
                SpecialTokenHierarchyProcessingOnInitialization_BDH(context);
            }
        }

        public void FixExtraQuotesInTextParameterValues(IUserActionContext context)
        {
            context.TokenHierarchy.GetAllSubTokens().OfType<IFbParameterToken>().SelectMany(p => p.Values).ForEach(pv =>
            {
                // Only single-part values that are not being edited are changed, so text under the
                // cursor is never rewritten while typing.
                if (pv.ValueParts.Count() == 1)
                {
                    var text = pv.ValueParts.First() as IFbTextToken;
                    if (text != null && !text.IsEdit && text.Text != null)
                    {
                        string parameterValueText = text.Text.Trim();
                        // A lone quote has length 1 and is skipped; a bare pair of two quotes
                        // becomes an empty string.
                        if (parameterValueText.Length > 1) // avoid empty quote pair
                        {
                            // balanced enclosing quotes removal (standard alone quotes stays)
                            if (parameterValueText.Count(c => (c == '"')) == 2 && parameterValueText.First() == '"' && parameterValueText.Last() == '"')
                            {
                                text.Text = parameterValueText.Substring(1, parameterValueText.Length - 2).Trim();
                                context.IsVmUpdateRequired = true;
                            }
                        }
                    }
                }
            });
        }

        public void SetInterlockedParameterValues(IUserActionContext context)
        {
            // unresolvable parameter values by performing asynchronous metadata form within model.
            // the connection must be done by from the core modeling side, because not all parameter values are loaded/acquired upon inicialization.
            // parameterToken: change happened in value-pair a.
            // parameter: the interlocked parameter - b.
            if (context.FunctionToken != null &&
                context.FunctionToken.Parameters.Any(pt => pt.ValueLockedToOtherParameterId != null))
            {
                context.FunctionToken.Parameters.Where(pt => pt.ValueLockedToOtherParameterId != null)
                                                .ToList()
                                                .ForEach(pt =>
                {
                    // find the other partner in the grip
                    IFbParameterToken otherParameterToken = context.FunctionToken.Parameters.FirstOrDefault(pt2 => pt2.ParameterId == pt.ValueLockedToOtherParameterId);

                    // Values are copied only from the parameter currently in context, so one
                    // change updates just the parameters locked to it.
                    if (otherParameterToken != null &&
                        otherParameterToken == context.ParameterToken)
                    {
                        pt.GetValueFrom(otherParameterToken);
                        context.IsVmUpdateRequired = true;
                    }
                });
            }
        }


        public void AdjustTokenStates(IUserActionContext context)
        {
            IFunctionMetadata functionMetadata;

            if (context.FunctionToken != null &&
                this.Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out functionMetadata))
            {
                // The flag is reset to false first, so a parameter that lost its content or
                // service provider also loses override support.
                context.FunctionToken.Parameters.Where(p => !p.IsUnassigned).ToList().ForEach(p =>
                {
                    p.IsSupportsOverrides = false;
                    IParameterMetadata pmd;

                    if (functionMetadata.TryGetParameterMetadata(p.ParameterId, out pmd))
                    {
                        // overriding parameters may only be set for asynchronous parameters with values
                        if (!string.IsNullOrWhiteSpace(pmd.AsyncOverridesServiceProviderName) && p.HasContent)
                        {
                            p.IsSupportsOverrides = true;
                            // The result depends only on whether the function has any
                            // override-type parameter, so every supporting parameter gets the same
                            // value.
                            bool hasOverrides = context.FunctionToken.Parameters.Any(p1 => p1.ParameterType == FbParameterTypeEnum.Override);
                            if (hasOverrides != p.HasOverrides)
                            {
                                p.HasOverrides = hasOverrides;
                                context.IsVmUpdateRequired = true;
                            }
                        }
                    }
                });
            }

            // recursively remember whether a function token contains selection tokens
            context.TokenHierarchy.GetAllSubTokens().OfType<IFbFunctionToken>().ToList().ForEach(f =>
                f.IsOrContainsSelection = f.GetAllSubTokens().Any(t => t.IsSelected)
            );
        }

        public void GetMetadataStateToContext(IUserActionContext context)
        {
            IFunctionMetadata functionMetadata;
            if (context.FunctionToken != null &&
                this.Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out functionMetadata))
            {
                // Left unchanged when there is no function or no metadata, so an earlier value can
                // remain.
                context.IsFunctionSupportsOverrides = functionMetadata.Parameters.Any(pmd => pmd.MayHaveOverrides || !string.IsNullOrWhiteSpace(pmd.AsyncOverridesServiceProviderName));
            }
        }

        /// <summary>
        /// Remove empty parameter values, unless they reserve the place for interlocked values.
        /// </summary>
        /// <param name="context"></param>
        public void RemoveEmptyTokensAndAdjustSelection(IUserActionContext context)
        {
            if (context.TokenHierarchy != null)
            {
                // remove blank parameter values unless placeholders or interlocked values
                IFbParameterValueToken parameterValueToken = context.TokenHierarchy.GetAllSubTokens().OfType<IFbParameterValueToken>().FirstOrDefault(t =>
                    !t.HasContent &&
                    !t.IsSelected &&
                    t.Parameter.IsSupportsMultiValue &&
                    !t.Parameter.IsSupportsPlaceholderValues &&
                    t.Parameter.Values.Count() > 1);

                if (parameterValueToken != null)
                {
                    parameterValueToken.Parameter.Remove(parameterValueToken);
                    parameterValueToken.Parent = null;
                    context.DereferenceToken(parameterValueToken);
                    context.IsVmUpdateRequired = true;
                }

                // if placeholders are supported, and has no content, not placeholder yet: make it placeholder.
                IFbParameterValueToken placeholderValueToken = context.TokenHierarchy.GetAllSubTokens().OfType<IFbParameterValueToken>().FirstOrDefault(t =>
                    !t.HasContent && // do not touch when there is any content
                    !t.IsSelected &&
                    t.Parameter.IsSupportsPlaceholderValues &&
                    !t.IsPlaceholderValue);

                if (placeholderValueToken != null)
                {
                    placeholderValueToken.IsPlaceholderValue = true;
                    context.IsVmUpdateRequired = true;
                }

                // Remove no-content, non-selected placeholders if there is another placeholder and the one is the first or the last.
                IFbParameterValueToken redundantPlaceholderValueToken = context.TokenHierarchy.GetAllSubTokens().OfType<IFbParameterValueToken>().FirstOrDefault(t =>
                    !t.HasContent &&
                    !t.IsSelected &&
                    t.IsPlaceholderValue &&
                    t.Parameter.Values.Count() > 1 &&
                    (t == t.Parameter.Values.FirstOrDefault() || t == t.Parameter.Values.LastOrDefault()));
                
                if (redundantPlaceholderValueToken != null)
                {
                    redundantPlaceholderValueToken.Parameter.Remove(redundantPlaceholderValueToken);
                    redundantPlaceholderValueToken.Parent = null;
                    context.DereferenceToken(redundantPlaceholderValueToken);
                    context.IsVmUpdateRequired = true;
                }

                // remove extra textblock tokens separating function tokens (standard without space is reproduced).
                context.TokenHierarchy.GetMatchingTokens(t => t is IFbTextBlockToken && string.IsNullOrWhiteSpace(((IFbTextBlockToken)t).Text))
                                      .OfType<IFbTextBlockToken>()
                                      .Where(t => !t.IsEdit && t.Parent is IFbPartsToken<IFbToken>)
                                      .Select(t => new Tuple<IFbTextBlockToken, IFbPartsToken<IFbToken>>(t, (IFbPartsToken<IFbToken>)t.Parent))
                                      .Where(tt => tt.Item2.Count > 1 && (tt.Item1 == tt.Item2.First() || tt.Item1 == tt.Item2.Last()))
                                      .ToList()
                                      .ForEach(tt =>
                                      {
                                          tt.Item2.Remove(tt.Item1);
                                          tt.Item1.Parent = null;
                                          context.DereferenceToken(tt.Item1);
                                      });
            }
        }

        /// <summary>
        /// This is really a simple insertion to the model. The command configures a link between UI controls and parameter,
        /// it has no special toknen instancing intelligence - the appropreate token (meta) structure has already been prepared,
        /// and this function just inserts the closing piece - the next parameter to the function token.
        /// </summary>
        /// <param name="context"></param>
        public void AddAndEditNextParameter(IUserActionContext context)
        {
            // validate arguments
            if (context == null) { throw new ArgumentNullException("context"); }
            if (context.FunctionToken == null) { throw new ArgumentNullException("context.FunctionToken"); }

            IFunctionMetadata functionMetadata;
            if (this.Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out functionMetadata))
            {
                var currentParameterIds = context.FunctionToken.Parameters.Select(p => p.ParameterId).ToList();

                // The result of this call is not used; the next line repeats it.
                functionMetadata.GetAbsentMandatoryParameters(currentParameterIds);

                var nextMandatoryParameter = functionMetadata.GetAbsentMandatoryParameters(currentParameterIds).FirstOrDefault();

                IFbParameterToken newParameterToken = null;
                if (nextMandatoryParameter != null)
                {
                    // normal scenario, one absent mandatory id has been found
                    newParameterToken = CreateParameterToken(functionMetadata, nextMandatoryParameter);
                }
                // append an empty parameter token
                else if (functionMetadata.GetAbsentOptionalParameters(currentParameterIds).Any())
                {
                    // add-place holder only
                    IFbParameterToken contextParameterToken = context.SelectedToken as IFbParameterToken;
                    // A new unassigned token is created only when the selected parameter is filled
                    // and is the last one.
                    if (contextParameterToken != null && contextParameterToken.HasContent && context.FunctionToken.Parameters.LastOrDefault() == contextParameterToken)
                    {
                        // place holder has been filled, and it is the last one - add a next, empty one.
                        newParameterToken = CreateParameterToken(functionMetadata);
                    }
                    else
                    {
                        // place-holder remains, or next parameter place-holder already exists
                        var parameterToken = context.FunctionToken.Parameters.FirstOrDefault(p => p.IsUnassigned);
                        // As elsewhere, only one empty placeholder may exist at a time.
                        if (parameterToken == null || parameterToken.HasContent)
                        {
                            // add-place holder only
                            if (functionMetadata.GetAbsentOptionalParameters(currentParameterIds).Any())
                            {
                                newParameterToken = CreateParameterToken(null);
                            }
                        }
                    }
                }

                if (newParameterToken != null)
                {
                    context.FunctionToken.Add(newParameterToken);

                    newParameterToken.BuildParentHierarchy(context.FunctionToken);

                    // Mandatory parameters get their first value text put into edit mode, while
                    // others get their id token edited so the override name can be typed.
                    if (newParameterToken.IsMandatory)
                    {
                        context.DoSelectToken(newParameterToken);

                        // prepare to edit, even if it is unreachable, position the mouse cursor at the first value.
                        // the value is not a structure, so it is certain, that every parameter will have one, or none existing.
                        IFbTextToken editableValue = newParameterToken.Values.Any() ? newParameterToken.Values.First().ValueParts.OfType<IFbTextToken>().FirstOrDefault() : null;
                        if (editableValue != null)
                        {
                            context.DoEditToken(editableValue);
                        }
                    }
                    else
                    {
                        // prepare to edit inplace, for putting the ID of override, if the next one is addid by return key / enter.
                        context.DoSelectToken(newParameterToken);
                        context.DoEditToken(newParameterToken.ParameterIdToken);
                    }
                }
            }
            else
            {
                Logger.GetLogger(this).Warn("AddAndEditNextParameter can't get metadata for function id {0}", context.FunctionToken.FunctionId ?? "UNKNOWN");
            }
        }


        public void SetInitialParameters(IUserActionContext context)
        {
            // ---------------------------------------
            // Validate arguments
            // ---------------------------------------
            IFunctionMetadata functionMetadata;

            if (context.FunctionToken == null) { throw new ArgumentNullException("functionToken"); }
            if (!string.IsNullOrWhiteSpace(context.FunctionToken.FunctionId) &&
                 this.Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out functionMetadata))
            {
            // ---------------------------------------
            // 1st phase - removing
            // ---------------------------------------

                // remove mandatory parameters that aren't fit into metadata (eg overloading the previous 'using' function, which is not a serial position based interface).
                context.FunctionToken.Parameters.Where(fp => fp.ParameterType == FbParameterTypeEnum.Mandatory && functionMetadata.Parameters.All(p => p.Id != fp.ParameterId)).ToList().ForEach(fp => context.FunctionToken.Remove(fp));

                // remove ALL OVERLOADED optional, not overloaded parameters (not in metadata list, or in the list, but without overload value)

                // find only distinct ids, beause there can be overloaded functions
                // see example below:
                // FUNCITON #12 - ORIGINAL, no dupclicates
                // FUNCITON #13a - overloads first
                // FUNCITON #13b - overloads second
                // SET = 12,13a, 13b
                // union'd parameter ids = 0, 1, 2. In this case 1 blocks once, and 2 blocks twice in the list.
                List<IFbParameterToken> notInheritedParameters = this.Metadata.GetOverloadSet(functionMetadata).SelectMany(fmd => fmd.GetOverloadedParameters()).Select(pmd => pmd.Id).Distinct().SelectMany(pid =>
                   context.FunctionToken.Parameters.Where(p => p.ParameterId == pid && !p.IsMandatory)
                ).ToList();

                // OR, if now is in the overloading function
                // eg now is in IBCN, so EDS should be removed.
                List<IParameterMetadata> notOverloadedParameters = functionMetadata.Parameters.Where(p => !p.IsMandatory && p.OverloadValue != null).ToList();

                // The collected tokens are removed only when this function itself defines
                // non-mandatory parameters with an overload value; these are then re-created fresh
                // in the adding phase below.
                if (notOverloadedParameters.Any())
                {
                    // near if the 2nd phase removes the proper ones.
                    // these blocked the inheritance to this point. - eg. these almost all the time gets removed.
                    notInheritedParameters.ForEach(fp => context.FunctionToken.Remove(fp));
                }

                // ---------------------------------------
                // 2nd phase - adding
                // ---------------------------------------

                // create absent mandatory parameters (eg. choose from menu 15. overloaded function none-mandatory param in the middle of the sequence of this function's mandatories)
                functionMetadata.Parameters.Where(p => p.IsMandatory && context.FunctionToken.Parameters.All(fp => fp.ParameterId != p.Id)).ToList().ForEach(p => context.FunctionToken.Add(CreateParameterToken(functionMetadata, p)));

                // create new overloaded optional/overriding parameters (from: menu choosing a parameter)
                notOverloadedParameters.ForEach(p => context.FunctionToken.Add(CreateParameterToken(functionMetadata, p)));

                // apply lock to other parameter where meta data defines it on fixed-value parameters
                functionMetadata.Parameters.ForEach(pmd =>
                {
                    IParameterMetadata lockingPmd;
                    // The lock is applied only to fixed-value parameters that metadata links to
                    // another parameter, and only when a token for that parameter exists.
                    if (pmd.IsFixedValue && functionMetadata.TryGetValueIsLockedToOtherParameter(pmd.Id, out lockingPmd))
                    {
                        IFbParameterToken parameterToken = context.FunctionToken.Parameters.FirstOrDefault(pt => pt.ParameterId == pmd.Id);
                        if (parameterToken != null)
                        {
                            parameterToken.IsFixedValue = true;
                            parameterToken.ValueLockedToOtherParameterId = lockingPmd.Id;
                        }
                    }
                });

            // ---------------------------------------
            // 3rd phase - reorder
            // ---------------------------------------

                // take out blobs and parameters, then put back the mandatory parameters known by the metadata,
                // the placeholder, the overriding parameters and finally the blobs.
                var blobs = context.FunctionToken.Blobs.ToList();
                // Blobs are taken out first and appended last so they always end up after every
                // parameter, whatever order the earlier phases added tokens in.
                blobs.ForEach(b => context.FunctionToken.Remove(b));

                List<IFbParameterToken> parameters = new List<IFbParameterToken>(context.FunctionToken.Parameters);
                // Every parameter is detached before re-adding, so the final order is decided only
                // by the three passes below, not by the order the tokens were found in.
                parameters.ForEach(pt => context.FunctionToken.Remove(pt));

                // Mandatory-type tokens whose id is absent from this function's metadata are
                // dropped here, because only the mandatory, unassigned and override groups are put
                // back.
                parameters.Where(p => p.ParameterType == FbParameterTypeEnum.Mandatory && functionMetadata.Parameters.Any(pmd => pmd.Id == p.ParameterId)).ForEach(p => context.FunctionToken.Add(p));

                IFbParameterToken placeholder = parameters.FirstOrDefault(p => p.IsUnassigned);
                // The membership check keeps a placeholder that was already re-added in the
                // mandatory pass from being added twice; an unassigned token has Unassigned type,
                // so that pass does not normally pick it up.
                if (placeholder != null && context.FunctionToken.All(p => p != placeholder)) { context.FunctionToken.Add(placeholder); }
                parameters.Where(p => p.ParameterType == FbParameterTypeEnum.Override).ForEach(p => context.FunctionToken.Add(p));

                blobs.ForEach(b => context.FunctionToken.Add(b));

            // ---------------------------------------
            // 4th phase - configurable post-processing of attributes
            // ---------------------------------------
                // update those attributes that are only configurable by parameter (eg: forms of a specific parameter value type)
                context.FunctionToken.Parameters.Where(pt =>
                        !pt.IsUnassigned &&
                        (string.IsNullOrWhiteSpace(pt.DisplayName) || string.IsNullOrWhiteSpace(pt.ValueDisplayName))
                    ).ToList().ForEach(pt =>
                    {
                        IParameterMetadata pmd;
                        // Both names are copied only when metadata has a display name, so a blank
                        // metadata name never overwrites an existing one.
                        if (functionMetadata.TryGetParameterMetadata(pt.ParameterId, out pmd) && !string.IsNullOrWhiteSpace(pmd.DisplayName))
                        {
                            pt.DisplayName = pmd.DisplayName;
                            pt.ValueDisplayName = pmd.ValueDisplayName;
                        }
                });

            // ---------------------------------------
            // 5th phase - add if more required
            // ---------------------------------------

                // optional parameters are iterated, so it is correct to always use the first one found.
                // optional parameter still can be added after the maximal priority parameter
                if (functionMetadata.GetAbsentOptionalParameters(context.FunctionToken.Parameters.Select(p => p.ParameterId)).Any())
                {
                    // create a place holder if a placeholder doesn't exist yet (it is less programming if thereis an always available place).
                    var parameterToken = context.FunctionToken.Parameters.FirstOrDefault(p => p.IsUnassigned);
                    // At most one empty placeholder is kept: a new one is added only when none
                    // exists or the existing one already has content.
                    if (parameterToken == null || parameterToken.HasContent)
                    {
                        context.FunctionToken.Add(CreateParameterToken(null));
                    }
                }
                // OverloadedFunctionId is first set to the id this function overloads, or null,
                // then replaced below by the current id when such an id exists.
                context.FunctionToken.OverloadedFunctionId = functionMetadata.OverloadsFunctionId;

                if (!string.IsNullOrWhiteSpace(functionMetadata.OverloadsFunctionId))
                {
                    // support for configurable overloaded function naming:
                    // 'using' can be configured to stay to display 'using' only, but the real output function id is 'bdh.s' (to support more fundamental syntax manipulation, also).
                    // The following code also cares to serialize even name security,
                    // when an overloaded function has to navigate back to the overloaded one on serialization, which is a natural need in Excel.
                    context.FunctionToken.OverloadedFunctionId = context.FunctionToken.FunctionId;
                    // FunctionId is switched to the overloaded id unless metadata asks to keep the
                    // overloading name; the original id stays in OverloadedFunctionId either way.
                    if (!functionMetadata.DoKeepOverloadFunctionName) { context.FunctionToken.FunctionId = functionMetadata.OverloadsFunctionId; }
                }

                context.FunctionToken.BbFunctionFlags = functionMetadata.BbFunctionFlags;
            }
            else
            {
                // Without usable metadata, or with a blank id, every parameter is removed, while
                // blobs stay in the token.
                context.FunctionToken.Parameters.ToList().ForEach(fp => context.FunctionToken.Remove(fp));
            }
            
            // ---------------------------------------
            // after insertion of parameters inside the insert function, remust update parenthood of the function token, thus, the whole hierarchy
            // ---------------------------------------
            context.FunctionToken.BuildParentHierarchy(context.TokenHierarchy);
        }


        /// <summary>
        /// This is really a simple insertion to the model. The command configures a link between UI controls and parameters,
        /// it has no special token instancing intelligence - the appropreate token (meta) structure has already been prepared,
        /// and this function just inserts the closing piece - the next value in a parameter.
        /// </summary>
        /// <param name="context"></param>
        public void AddAndEditParameterValue(IUserActionContext context)
        {
            // ---------------------------------------
            // Validate arguments
            // ---------------------------------------
            if (context == null) { throw new ArgumentNullException("context"); }
            if (context.FunctionToken == null) { throw new ArgumentNullException("context.FunctionToken"); }
            if (context.ParameterToken == null) { throw new ArgumentNullException("context.ParameterToken"); }
            
            IFunctionMetadata functionMetadata;
            IParameterMetadata parameterMetadata;
            if (this.Metadata.TryGetMetadata(context.ParameterToken.Function.FunctionId, context.ParameterToken.ParameterId, out functionMetadata, out parameterMetadata))
            {
                // add
                var newValueToken = CreateParameterValueToken(functionMetadata, parameterMetadata);
                context.ParameterToken.Add(newValueToken);

                // prepare to edit
                context.DoSelectToken(newValueToken);

                // prepare to edit, even if it is unreachable, position the mouse cursor at the first value.
                // the value is not a structure, so it is certain, that every parameter will have one, or none existing.
                var editableValue = newValueToken.ValueParts.OfType<IFbTextToken>().First();
                context.DoEditToken(editableValue);

                // update hierarchical structure (spanned structures connected)
                newValueToken.BuildParentHierarchy(context.ParameterToken);
            }
        }

        public void AddAndSelectParameterValue(IUserActionContext context)
        {
            // ---------------------------------------
            // Validate arguments
            // ---------------------------------------
            if (context == null) { throw new ArgumentNullException("context"); }
            if (context.FunctionToken == null) { throw new ArgumentNullException("context.FunctionToken"); }
            if (context.ParameterToken == null) { throw new ArgumentNullException("context.ParameterToken"); }

            IFunctionMetadata functionMetadata;
            IParameterMetadata parameterMetadata;
            if (this.Metadata.TryGetMetadata(context.ParameterToken.Function.FunctionId, context.ParameterToken.ParameterId, out functionMetadata, out parameterMetadata))
            {
                // add
                var newValueToken = CreateParameterValueToken(functionMetadata, parameterMetadata);
                context.ParameterToken.Add(newValueToken);

                // select
                context.DoSelectToken(newValueToken);

                // update hierarchical structure (spanned structures connected)
                newValueToken.BuildParentHierarchy(context.ParameterToken);
            }
        }

        public void InsertOrAppendAndSelectParameterValue(IUserActionContext context, bool doInsert, out IFbParameterValueToken parameterValueToken)
        {
            // Validate arguments
            if (context == null) { throw new ArgumentNullException("context"); }
            if (context.FunctionToken == null) { throw new ArgumentNullException("context.FunctionToken"); }
            if (context.ParameterToken == null) { throw new ArgumentNullException("context.ParameterToken"); }
            if (context.SelectedToken == null) { throw new ArgumentNullException("context.SelectedToken"); }

            IFbParameterValueToken aValueToken = context.SelectedToken as IFbParameterValueToken;
            if (aValueToken == null)
            {
                // Only value tokens can be the reference point for the insert position.
                throw new ApplicationException("The selected token must be a IFbParameterValueToken");
            }

            IFunctionMetadata functionMetadata;
            IParameterMetadata parameterMetadata;
            if (this.Metadata.TryGetMetadata(context.ParameterToken.Function.FunctionId, context.ParameterToken.ParameterId, out functionMetadata, out parameterMetadata))
            {
                // No parameter metadata is passed, so the new value gets the generic override
                // watermark and no overload value or literal flag.
                parameterValueToken = CreateParameterValueToken(functionMetadata);

                // insert
                int position = aValueToken.Parameter.IndexOf(aValueToken);
                if (!doInsert) { position++; } // if appending instead of an insert

                aValueToken.Parameter.Insert(position, parameterValueToken);

                // select the new value.
                // the mouse cursor position on an parameter-value change does not change with the model change in the UI.
                context.DoSelectToken(parameterValueToken);                

                // update hierarchical structure (spanned structures connected)
                parameterValueToken.BuildParentHierarchy(context.ParameterToken);
            }
            else
            {
                // The out value must be assigned on every path; null means no metadata was found
                // and nothing was inserted.
                parameterValueToken = null;
            }
        }

        public void UpdateOverrides(IUserActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentException("context");
            }

            if (context.FunctionToken == null)
            {
                throw new ArgumentException("context.FunctionToken");
            }

            if (context.AutocompleteActionOnSelect == null)
            {
                throw new ArgumentException("context.AutocompleteActionOnSelect");
            }

            if (context.AutocompleteActionOnSelect.Overrides == null)
            {
                throw new ArgumentException("context.AutocompleteActionOnSelect.Overrides");
            }

            IFunctionMetadata functionMetadata;
            if (this.Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out functionMetadata))
            {
                // Only the first parameter that supports overrides is considered.
                IFbParameterToken overridableParameterToken = context.FunctionToken.Parameters.FirstOrDefault(p => p.IsSupportsOverrides);

                IParameterMetadata pmd;
                if (overridableParameterToken != null && functionMetadata.TryGetParameterMetadata(overridableParameterToken.ParameterId, out pmd))
                {
                    // Per-value overrides need the value token to be selected; otherwise the whole
                    // function token receives the overrides.
                    if (pmd.IsPerValueOverrides)
                    {
                        // update overrides of a specific value token
                        IFbParameterValueToken hasOverrides = context.SelectedToken as IFbParameterValueToken;
                        if (hasOverrides != null)
                        {
                            hasOverrides.UpdateOverrides(context.AutocompleteActionOnSelect.Overrides);
                        }
                        else
                        {
                            Logger.GetLogger(this).Warn("In UpdateOverrides on a IsPerValueOverrides parameter the value token is not selected.");
                        }
                    }
                    else
                    {
                        // update overrides of the parameter
                        context.FunctionToken.UpdateOverrides(context.AutocompleteActionOnSelect.Overrides);
                    }
                }
            }
        }

        public bool RemoveTrailingEmptyFunction(IUserActionContext context, IFbPartsToken<IFbToken> partsToken)
        {
            if (context == null) { throw new ArgumentNullException("context"); }
            if (partsToken == null) { throw new ArgumentNullException("partsToken"); }

            IFbFunctionToken functionToken;
            IFbTextBlockToken precedingTextBlock;
            if (TryGetTrailingEmptyFunctionWithPrecedingTextBlock(partsToken, out functionToken, out precedingTextBlock))
            {
                // remove
                partsToken.Remove(functionToken);
                functionToken.Parent = null;

                // edit
                context.DoSelectToken(precedingTextBlock);
                context.DoEditToken(precedingTextBlock);

                return true;
            }
            else
            {
                return false;
            }
        }

        public IFbParameterToken CreateParameterToken(IFunctionMetadata functionMetadata, IParameterMetadata parameterMetadata = null)
        {
            // With metadata the token is typed Mandatory even when metadata marks it optional;
            // without metadata it is an unassigned placeholder.
            var newParameter = parameterMetadata != null ? new FbParameterToken()
            {
                ParameterId = parameterMetadata.Id,
                ParameterType = FbParameterTypeEnum.Mandatory,
                BbParameterDataType = parameterMetadata.BbParameterDataType,
                DisplayName = parameterMetadata.DisplayName,
                ValueDisplayName = parameterMetadata.ValueDisplayName,
                IsMandatory = parameterMetadata.IsMandatory,
                IsNoAutocomplete = parameterMetadata.NoAutocomplete,
                UniqueIdentifier = Guid.NewGuid(),
                IsSupportsMultiValue = parameterMetadata.MaxValueCount > 1,
                IsSupportsOverrides = false,
                IsSupportsPlaceholderValues = parameterMetadata.IsSupportsPlaceholderValues,
                IsPerValueOverrides = parameterMetadata.IsPerValueOverrides,
                IsFixedValue = parameterMetadata.IsFixedValue,
                FunctionFlavorVisibility = parameterMetadata.FunctionFlavorVisibility,
                QuoteMode = parameterMetadata.QuoteMode
            } : new FbParameterToken()
            {
                ParameterId = null,
                ParameterType = FbParameterTypeEnum.Unassigned,
                DisplayName = null,
                ValueDisplayName = null,
                IsMandatory = false,
                IsNoAutocomplete = false,
                UniqueIdentifier = Guid.NewGuid(),
                IsSupportsMultiValue = false,
                IsSupportsOverrides = false,
                IsSupportsPlaceholderValues = false,
                IsPerValueOverrides = false,
                IsFixedValue = false,
                FunctionFlavorVisibility = null
            };

            // a new unique id for the watermark text token
            newParameter.ParameterIdToken.UniqueIdentifier = Guid.NewGuid();
            // Mandatory parameters show no id watermark, since their id is fixed; others show a
            // prompt to type the override name.
            newParameter.ParameterIdToken.WatermarkText = (parameterMetadata != null && parameterMetadata.IsMandatory) ? string.Empty : CommonResources.OverrideNameWatermarkText;

            // add at least one mandatory value token
            var newValueToken = CreateParameterValueToken(functionMetadata, parameterMetadata);
            newParameter.Add(newValueToken);

            newValueToken.BuildParentHierarchy(newParameter);

            return newParameter;
        }

        private IFbParameterValueToken CreateParameterValueToken(IFunctionMetadata functionMetadata, IParameterMetadata parameterMetadata = null)
        {
            IFbParameterValueToken valueToken = new FbParameterValueToken()
            {
                UniqueIdentifier = Guid.NewGuid()
            };

            IFbTextToken textToken = new FbTextToken()
            {
                UniqueIdentifier = Guid.NewGuid()
            };

            if (parameterMetadata != null)
            {
                valueToken.IsValueLiteral = parameterMetadata.QuoteMode == QuoteModeEnum.Literal;
                textToken.WatermarkText = parameterMetadata.IsMandatory ? parameterMetadata.DisplayName : CommonResources.OverrideValueWatermarkText;

                // assign an overloadValue if exists into the new parameter's first value token, with
                // the exception that this parameter is locked
                IParameterMetadata lockingPmd;
                // A parameter locked to another gets no overload value, because its value is
                // copied from the locking partner.
                if (parameterMetadata.OverloadValue != null && !functionMetadata.TryGetValueIsLockedToOtherParameter(parameterMetadata.Id, out lockingPmd))
                {
                    textToken.Text = parameterMetadata.OverloadValue;
                }
            }
            else
            {
                textToken.WatermarkText = CommonResources.OverrideValueWatermarkText;
            }

            valueToken.Add(textToken);

            return valueToken;
        }


        private bool TryGetTrailingEmptyFunctionWithPrecedingTextBlock(IFbPartsToken<IFbToken> partsToken, out IFbFunctionToken functionToken, out IFbTextBlockToken precedingTextBlock)
        {
            functionToken = partsToken.LastOrDefault() as IFbFunctionToken;
            precedingTextBlock = null;
            // Only a last function with a blank id counts, and only when a text block can be
            // selected to its left.
            if (functionToken != null && string.IsNullOrWhiteSpace(functionToken.FunctionId))
            {
                precedingTextBlock = functionToken.GetSelectable(FbTokenDirectionEnum.LEFT) as IFbTextBlockToken;
                return precedingTextBlock != null;
            }
            return false;
        }

        #region special token hierarchy manipulation methods
        private void SpecialTokenHierarchyProcessingOnInitialization_BDH(IUserActionContext context)
        {
            IFbParameterToken parameterFieldsToken = context.FunctionToken.Parameters.FirstOrDefault(pt => pt.ParameterId == "Fields");
            IFbParameterToken parameterStartDateToken = context.FunctionToken.Parameters.FirstOrDefault(pt => pt.ParameterId == "StartDate");
            IFbParameterToken parameterEndDateToken = context.FunctionToken.Parameters.FirstOrDefault(pt => pt.ParameterId == "EndDate");

            // The rename applies only with exactly one Fields value and a StartDate parameter.
            if (parameterFieldsToken != null && parameterStartDateToken != null && parameterFieldsToken.Values.Count() == 1)
            {
                // The start date is trimmed but the end date is not, so an end date with
                // surrounding spaces does not match.
                string startDate = parameterStartDateToken.GetStringValue().Trim();
                string endDate = (parameterEndDateToken != null) ? parameterEndDateToken.GetStringValue() : null;

                bool containsFunctionToken = null != parameterStartDateToken.GetFirstMatchingToken(t => t is IFbFunctionToken);

                // A start date that is blank or contains a nested function is left alone;
                // otherwise it must equal the end date, or EndDate must be absent, before the
                // single-period variant is used.
                if (!string.IsNullOrWhiteSpace(startDate) &&
                    !containsFunctionToken
                    &&
                    (null == parameterEndDateToken || string.Equals(startDate, endDate)))
                {
                    context.FunctionToken.FunctionId = "BDH.1pt";
                    parameterFieldsToken.IsSupportsMultiValue = false;
                }
            }
        }

        #endregion
    }
}
