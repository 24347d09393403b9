using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Common.Data.Recipe
{
    /// <summary>
    /// Changes to apply to a function, in order, and its tags: keys wrapped in braces ("{SECURITY}")
    /// standing for the value of the parameter they name; an element value equal to a tag key takes
    /// the tag's value.
    /// </summary>
    public class Recipe
    {
        public List<RecipeElement> Elements { get; } = new List<RecipeElement>();

        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();
    }
}
