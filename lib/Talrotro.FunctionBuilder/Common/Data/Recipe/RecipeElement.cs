namespace Talrotro.FunctionBuilder.Common.Data.Recipe
{
    /// <summary>One change of a recipe: delete or set the parameter <see cref="Name"/>, or set the function id to <see cref="Value"/>.</summary>
    public class RecipeElement
    {
        public RecipeVerb Verb { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
