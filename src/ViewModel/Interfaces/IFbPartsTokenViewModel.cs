using Talrotro.FunctionBuilder.Model.DataModel;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Token that owns child tokens in Parts.
    /// </summary>
    public interface IFbPartsTokenViewModel : IFbTokenViewModel
    {
        // Commands that are used by the view
        DelegateCommand CycleDisplayModeCommand { get; set; }

        // Child Token display management
        bool IsMultiPart { get; }               // will generally toggle this member if there is more than one part, so ui can show start and end markers

        /// <summary>
        /// Ordered children; the view binds to them, so changes must be made on the UI thread.
        /// </summary>
        ObservableCollection<IFbTokenViewModel> Parts { get; set; }
        /// <summary>
        /// Counts the matching children, for example the parameters that already have values.
        /// </summary>
        int CountMatchingTokens(Predicate<IFbTokenViewModel> predicate);
        /// <summary>
        /// Enumerates the matching children.
        /// </summary>
        IEnumerable<IFbTokenViewModel> GetMatchingTokens(Predicate<IFbTokenViewModel> predicate);
        /// <summary>
        /// Returns the first matching child.
        /// </summary>
        IFbTokenViewModel GetFirstMatchingToken(Predicate<IFbTokenViewModel> predicate);

        // conversion processing - supporting
        void GetPartsFrom<T>(IFbToken fbToken) where T : IFbToken;
        /// <summary>
        /// Writes the children back to the model token; the reverse of GetPartsFrom.
        /// </summary>
        void SetPartsTo<T>(IFbToken fbToken) where T : IFbToken;

        /// <summary>
        /// All descendant tokens, not only the direct children.
        /// </summary>
        IEnumerable<IFbTokenViewModel> GetAllSubTokens();
    }
}
