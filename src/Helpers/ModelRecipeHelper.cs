using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Data.Recipe;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Resources;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    #region ModelRecipeHelper

    /// <summary>
    /// Applies a recipe to the single function token of a token hierarchy by reading tags, applying
    /// each element, then reordering parameters.
    /// </summary>
    public class ModelRecipeHelper
    {
        public ModelRecipeHelper(IFbTokenHierarchy tokenHierarchy, Recipe recipe, IModelMetadataHelper metadataHelper)
        {
            _tokenHierarchy = tokenHierarchy;
            _recipe = recipe;
            _metadataHelper = metadataHelper;
        }

        /// <summary>
        /// Apply the provided Recipe to the SynchroTokenHierarchy
        /// </summary>
        public void ApplyRecipeToTokenHierarchy()
        {
            // With zero or several function tokens, or an empty recipe, the hierarchy is left
            // untouched.
            if (GetFunctionToken() != null && _recipe.Elements.Any())
            {
                // if any tags are provided read their current values
                GetTagValues();
                // Elements are applied in recipe order, so a later Set on the same name overwrites
                // an earlier one, and a Delete removes whatever has been set before it.
                _recipe.Elements.ToList().ForEach(ApplyElement);
                // Runs last so that parameters added by Set end up in metadata order.
                ReorderParameters();
            }
        }

        #region private methods

        /// <summary>
        /// Apply an element of the Recipe to the appropriate token
        /// </summary>
        /// <param name="recipeElement"></param>
        private void ApplyElement(RecipeElement recipeElement)
        {
            var functionToken = GetFunctionToken();

            // Verbs not listed here are ignored without error.
            switch (recipeElement.Verb)
            {
                case RecipeVerb.Delete:
                    // REMOVE a specified Override
                    ApplyDeleteElement(functionToken, recipeElement);
                    break;

                case RecipeVerb.Set:
                    // SET a specified value
                    ApplySetElement(functionToken, recipeElement);
                    break;

                case RecipeVerb.SetFunction:
                    // SET the FUNCTION
                    ApplySetFunctionElement(functionToken, recipeElement);
                    break;
            }
        }


        /// <summary>
        /// Delete a token element of the Recipe to the appropriate token
        /// </summary>
        /// <param name="functionToken"></param>
        /// <param name="recipeElement"></param>
        private void ApplyDeleteElement(IFbFunctionToken functionToken, RecipeElement recipeElement)
        {
            // The match on parameter id ignores case, and only the first matching token is
            // removed; deleting a name that is not present does nothing.
            var parameterToken = functionToken.Parameters.Where(p => !string.IsNullOrWhiteSpace(p.ParameterId)).FirstOrDefault(p => p.ParameterId.Equals(recipeElement.Name, StringComparison.InvariantCultureIgnoreCase));
            if (parameterToken != null)
            {
                functionToken.Remove(parameterToken);
            }
        }


        /// <summary>
        /// Apply an element of the Recipe to the appropriate token
        /// </summary>
        /// <param name="functionToken"></param>
        /// <param name="recipeElement"></param>
        private void ApplySetElement(IFbFunctionToken functionToken, RecipeElement recipeElement)
        {
            var parameterToken = functionToken.Parameters.Where(p => !string.IsNullOrWhiteSpace(p.ParameterId)).FirstOrDefault(p => p.ParameterId.Equals(recipeElement.Name, StringComparison.InvariantCultureIgnoreCase));
            string tagValue;
            // A value equal to a tag key is replaced by that tag's current value; any other value
            // is used literally.
            if (!_recipe.Tags.TryGetValue(recipeElement.Value, out tagValue))
            {
                tagValue = recipeElement.Value;
            }

            // if parameterToken does not exist - look it up in the FunctionMetaData and add it
            if (parameterToken == null)
            {
                IFunctionMetadata functionMetadata;
                IParameterMetadata parameterMetadata;
                // If the function or parameter is unknown, parameterMetadata stays null and the
                // token is added as an optional override.
                _metadataHelper.Metadata.TryGetMetadata(functionToken.FunctionId, recipeElement.Name, out functionMetadata, out parameterMetadata);

                // create a parameterToken, based on parameterMetadata if it exists, and set value
                parameterToken = functionToken.CreateParameterToken();
                int insertIndex = -1;

                if (parameterMetadata != null)
                {
                    parameterToken.ParameterType = FbParameterTypeEnum.Required;
                    parameterToken.IsMandatory = parameterMetadata.IsMandatory;
                    if (parameterToken.IsMandatory)
                    {
                        // A mandatory parameter is inserted at its position in the metadata list;
                        // other parameters are placed by InsertNewParameter.
                        insertIndex = functionMetadata.Parameters.IndexOf(parameterMetadata);
                    }
                    parameterToken.SetStringValue(tagValue);
                }
                else
                {
                    parameterToken.ParameterType = FbParameterTypeEnum.Optional;
                    // Only override values are normalised as dates; known parameters keep the tag
                    // value unchanged.
                    parameterToken.SetStringValue(GetOverrideValue(tagValue));
                }

                parameterToken.ParameterId = recipeElement.Name;
                // Only mandatory metadata parameters lose the override-name watermark.
                parameterToken.ParameterIdToken.WatermarkText = parameterMetadata != null && parameterMetadata.IsMandatory ? string.Empty : CommonResources.OverrideNameWatermarkText;

                if (insertIndex >= 0)
                {
                    functionToken.InsertParameterAtIndex(parameterToken, insertIndex);
                }
                else
                {
                    functionToken.InsertNewParameter(parameterToken);
                }
            }
            else
            {
                parameterToken.SetStringValue(tagValue);
            }
        }


        /// <summary>
        /// Order is all mandatory ids, then all optional ids, each in metadata order, then any
        /// tokens with unknown ids in their existing order.
        /// </summary>
        private void ReorderParameters()
        {
            var functionToken = GetFunctionToken();
            if (functionToken != null)
            {
                IFunctionMetadata functionMetadata;
                if (_metadataHelper.Metadata.TryGetFunctionMetadata(functionToken.FunctionId, out functionMetadata))
                {
                    var orderedParameterIds = functionMetadata.Parameters.Where(pmd => pmd.IsMandatory).Select(pmd => pmd.Id).Concat(functionMetadata.Parameters.Where(pmd => !pmd.IsMandatory).Select(pmd => pmd.Id)).ToList();
                    var parameterTokens = functionToken.Parameters.Select(pt => pt).ToList();
                    var reorderedParameterTokens = new List<IFbParameterToken>();
                    orderedParameterIds.ForEach(pid =>
                    {
                        // This id comparison is case-sensitive, unlike the lookups used by Set and
                        // Delete, so an id that differs only in case is placed among the unknown
                        // tokens.
                        var parameterToken = parameterTokens.FirstOrDefault(pt => pt.ParameterId == pid);
                        if (parameterToken != null)
                        {
                            parameterTokens.Remove(parameterToken);
                            reorderedParameterTokens.Add(parameterToken);
                        }
                    });
                    reorderedParameterTokens.AddRange(parameterTokens);
                    functionToken.Parameters = reorderedParameterTokens;
                }
            }
        }


        /// <summary>
        /// Any text that DateTime.TryParse accepts under the current culture is rewritten, so
        /// "3/4/2020" becomes "20200304" in a US culture; all other text is returned unchanged.
        /// </summary>
        private string GetOverrideValue(string originalValue)
        {
            DateTime dateTime;
            if (DateTime.TryParse(originalValue, out dateTime))
            {
                // overrides in format: yyyyMMdd are treated as dates
                return dateTime.ToString("yyyyMMdd");
            }
            return originalValue;
        }


        /// <summary>
        /// Apply a SetFunction element of the Recipe to the appropriate token
        /// </summary>
        /// <param name="functionToken"></param>
        /// <param name="recipeElement"></param>
        private void ApplySetFunctionElement(IFbFunctionToken functionToken, RecipeElement recipeElement)
        {
            // set the Function
            functionToken.FunctionId = recipeElement.Value;
        }


        /// <summary>
        /// Grab the current values of the Tag Keys and store them in the Recipe
        /// </summary>
        private void GetTagValues()
        {
            var functionToken = GetFunctionToken();
            if (_recipe.Tags.Count > 0)
            {
                _recipe.Tags.Keys.ToList().ForEach(k =>
                {
                    // Keys of two characters or fewer have no label inside the wrapping characters
                    // and are skipped.
                    if (k.Length > 2)
                    {
                        // tag is fully wrapped with {...} and only the labelvalue should be used
                        // index 1 to length - 2
                        var tagLabel = k.Substring(1, k.Length - 2);
                        var parameterToken = functionToken.Parameters.Where(p => !string.IsNullOrWhiteSpace(p.ParameterId)).FirstOrDefault(p => p.ParameterId.Equals(tagLabel, StringComparison.InvariantCultureIgnoreCase));
                        // A tag whose parameter is missing or has no values keeps the value stored
                        // in the recipe.
                        if (parameterToken != null && parameterToken.Values.Any())
                        {
                            var tokenValue = parameterToken.Values.First().GetStringValue();
                            _recipe.Tags[k] = tokenValue;
                        }
                    }
                });
            }
        }


        /// <summary>
        /// Gets the FunctionToken for the CurrentSynchroTokenHierarchy if there is only one
        /// </summary>
        /// <returns></returns>
        private IFbFunctionToken GetFunctionToken()
        {
            // Returns null unless exactly one function token exists, so nested or multiple
            // functions are never modified.
            var functionTokens = _tokenHierarchy.GetTokensOfType<IFbFunctionToken>();
            if (functionTokens.Count() != 1)
                return null;
            return functionTokens.First();
        }

        #endregion

        #region private fields

        private IFbTokenHierarchy _tokenHierarchy = null;
        private Recipe _recipe = null;
        private IModelMetadataHelper _metadataHelper = null;

        #endregion
    }

    #endregion
}
