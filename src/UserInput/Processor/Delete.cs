/*
 * Handles a delete on the current selection by running a series of token-type checks in order. A
 * nested function is cut from its parent parts token. A text block is removed only when a
 * selectable neighbour can take the selection. A parameter, or the parameter enclosing a function
 * ID, is removed if optional or emptied if mandatory, and a parameter value is removed or emptied.
 * The checks re-read context.SelectedToken, so a selection set by an earlier branch is tested by
 * the later ones. DeleteAllOverrides strips Modify parameters after a lone value is cleared.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class Delete : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("Delete");
            
            if (context.SelectedToken != null)
            {
                // Handle functions
                if (context.SelectedToken is IFbFunctionToken functionToken)
                {
                    // If the function's parent is not a parts token, nothing is removed and the
                    // selection stays on the function.
                    if (functionToken.Parent is IFbPartsToken<IFbToken> parentPartsToken)
                    {
                        parentPartsToken.Remove(functionToken);
                        // When removing a nested function there are some basic cleanup operations to do
                        if (parentPartsToken is IFbParameterValueToken vToken)
                        {
                            // Any() guards First(); a value token left with no parts after the
                            // function is removed gets no replacement text.
                            if (vToken.Any())
                            {
                                // Restore this empty quoted string (which had a quoted function)...
                                if (vToken.First() is IFbTextBlockToken oldTextTok)
                                {
                                    // The leading text block left behind is swapped for an empty
                                    // FbTextToken and the value is marked non-literal, so the
                                    // value falls back to empty, non-literal text.
                                    vToken.Remove(oldTextTok);
                                    vToken.Add(new FbTextToken() { Text = string.Empty });
                                    vToken.IsValueLiteral = false;
                                }
                            }
                        }
                        context.DoSelectToken(parentPartsToken);
                    }
                }
                // Handle a string literal
                if (context.SelectedToken is IFbTextBlockToken textBlockToken)
                {
                    if (textBlockToken.Parent is IFbPartsToken<IFbToken> privParentPartsToken)
                    {
                        var preferenceOrder = new FbTokenDirectionEnum[] { FbTokenDirectionEnum.Right, FbTokenDirectionEnum.Left };
                        // Peers are tried to the right first, then to the left; e.g. a text block
                        // between two selectable peers hands the selection to its right-hand peer.
                        var newSelectedToken = privParentPartsToken.GetSelectablePeerOf(textBlockToken, preferenceOrder[0])
                                               ?? privParentPartsToken.GetSelectablePeerOf(textBlockToken, preferenceOrder[1]);

                        // A text block with no selectable peer on either side is neither removed
                        // nor deselected.
                        if (newSelectedToken != null)
                        {
                            privParentPartsToken.Remove(textBlockToken);
                            context.DoSelectToken(newSelectedToken);
                        }
                    }
                }
                // Handle a choice between parameters
                var prevselectedParameterToken = context.SelectedToken as IFbParameterToken;
                var selectedFunctionIdToken = context.SelectedToken as IFbFunctionIdToken;
                // A function ID token stands in for its enclosing parameter, found with SeekUp; if
                // that yields null, the value-token branch below is tried instead.
                if (selectedFunctionIdToken != null && prevselectedParameterToken == null)
                {
                    // When it's the function ID token we want the delete to act on the enclosing parameter
                    prevselectedParameterToken = selectedFunctionIdToken.SeekUp<IFbParameterToken>();
                }
                if (prevselectedParameterToken != null)
                {
                    if (!prevselectedParameterToken.IsMandatory)
                    {
                        // The replacement selection is chosen before the parameter is detached:
                        // the next selectable to the right, or else the owning function.
                        var newSelection = context.SelectedToken.GetSelectable(FbTokenDirectionEnum.Right) ?? prevselectedParameterToken.Function;
                        context.DoSelectToken(newSelection);
                        prevselectedParameterToken.Function.Remove(prevselectedParameterToken);
                    }
                    else if (!prevselectedParameterToken.IsSupportsMultiValue)
                    {
                        // Category 1 (single value non-enum quoted-only ID parameters)
                        prevselectedParameterToken.SetStringValue(string.Empty);

                        // Mandatory single-value parameters are kept and emptied instead; if a
                        // value token remains, its first text token is opened for editing and the
                        // value is marked non-literal.
                        if (prevselectedParameterToken.Values.Any())
                        {
                            context.DoSelectToken(prevselectedParameterToken);
                            context.DoEditToken(prevselectedParameterToken.Values.First().GetFirstFbTextToken());
                            prevselectedParameterToken.Values.First().IsValueLiteral = false;
                        }
                    }
                    // Every parameter case stops here, including a mandatory multi-value
                    // parameter, which the branches above leave unchanged.
                    return;
                }
                // Reached only when the selection is neither a parameter nor a function ID with an
                // enclosing parameter.
                var prevselectedParameterValueToken = context.SelectedToken as IFbParameterValueToken;
                if (prevselectedParameterValueToken != null)
                {
                    // Note: This code is equivalent to Escape - nothing and DeleteToSetEmptyValues, except that it
                    //       deletes all values if we get this deep into the code.

                    // Select the new Parameter (highest cardinality) or the left parameter value when moving within.
                    var newSelectedToken = context.SelectedToken.GetSelectable(FbTokenDirectionEnum.Right) ?? prevselectedParameterValueToken.Parameter;
                    // Selection moves first, to the selectable on the right or else to the
                    // parameter, so it does not rest on a value that may be detached next.
                    context.DoSelectToken(newSelectedToken);

                    // With three values, the selected one is detached and two remain; with a
                    // single value it is emptied instead, so the parameter keeps its value token.
                    if (prevselectedParameterValueToken.Parameter.Values.Count() > 1)
                    {
                        // Category 2 (multi-value quotes-optional or with-commas-optional ID, numeric and enum parameters)
                        prevselectedParameterValueToken.Parameter.Remove(prevselectedParameterValueToken);
                        return;
                    }

                    // Category 3 (single value optional with-commas-optional ID, numeric and enum parameters)
                    prevselectedParameterValueToken.SetStringValue(string.Empty);
                    // Clearing the last value also drops the function's Modify parameters when
                    // metadata says this parameter may have overrides.
                    DeleteAllOverrides(context);
                }
            }
        }

        /// <summary>
        /// Removes nothing unless both function and parameter tokens are set, metadata for their
        /// IDs is found, and MayHaveOverrides is true.
        /// </summary>
        private void DeleteAllOverrides(IUserActionContext context)
        {
            if (context.FunctionToken != null && context.ParameterToken != null
                && MetadataHelper.Metadata.TryGetMetadata(context.FunctionToken.FunctionId, context.ParameterToken.ParameterId, out _, out var paramMd, false)
                && paramMd.MayHaveOverrides)
            {
                // ToList takes a snapshot of the matching parameters, so Remove does not run while
                // Parameters is still being enumerated.
                context.FunctionToken.Parameters.Where(p => p.ParameterType == FbParameterTypeEnum.Modify)
                .ToList()
                .ForEach(p => context.FunctionToken.Remove(p));
            }
        }
    }
}
