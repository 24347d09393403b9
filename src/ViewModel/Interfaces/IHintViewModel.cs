using Talrotro.FunctionBuilder.UI.Hintage;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Hint shown to the user, filled in from the builder context.
    /// </summary>
    public interface IHintViewModel
    {
        /// <summary>
        /// Gets or sets the hint text.
        /// </summary>
        /// <value>
        /// The hint text.
        /// </value>
        string HintText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is text mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is text mode; otherwise, <c>false</c>.
        /// </value>
        bool IsTextMode { get; set; }

        /// <summary>
        /// Whether the hint is shown.
        /// </summary>
        bool IsHintVisible { get; set; }

        /// <summary>
        /// Fills the hint from the current builder context.
        /// </summary>
        void SetFromContext(IFunctionBuilderViewModelContext context);

    }
}
