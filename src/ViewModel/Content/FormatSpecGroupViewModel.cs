/*
 * View model over a FormatSpecGroup. Name reads and writes the model's name directly. Entries
 * holds one FormatSpecEntryViewModel per model entry, resolved from the Unity container.
 * SetFormatSpecGroup must run before Name is read, because the getter dereferences the stored
 * group. TryFindFormat finds an entry by exact format string.
 */
using System.Collections.ObjectModel;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Logging;
using Unity;
using System;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Content
{
    public class FormatSpecGroupViewModel : BaseViewModel
    {
        #region DependencyInjection
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IFbLogger Logger { get; set; }

        #endregion

        #region Constructor

        public FormatSpecGroupViewModel()
        {
            Entries = new ObservableCollection<FormatSpecEntryViewModel>();
        }

        #endregion

        #region Properties

        private FormatSpecGroup _formatSpecGroup;

        /// <summary>
        /// Setting Name changes the underlying model group, not a copy held here.
        /// </summary>
        public string Name
        {
            get { return _formatSpecGroup.Name; }
            set
            {
                if (string.Equals(Name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _formatSpecGroup.Name = value;
                OnPropertyChanged("Name");
            }
        }

        private ObservableCollection<FormatSpecEntryViewModel> _entries; 
        public ObservableCollection<FormatSpecEntryViewModel> Entries
        {
            get { return _entries; }
            set
            {
                if (_entries == value)
                {
                    return;
                }
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }

        #endregion

        #region Methods

        public void SetFormatSpecGroup(FormatSpecGroup fsg)
        {
            _formatSpecGroup = fsg;

            // Cleared first so that calling this again replaces the entries instead of appending
            // to them.
            Entries.Clear();

            _formatSpecGroup.Entries.ForEach(fse =>
            {
                // Resolved through the container so the entry view model gets its dependency
                // properties injected.
                var entryViewModel = Container.Resolve<FormatSpecEntryViewModel>();
                entryViewModel.SetFormatSpecEntry(fse);
                Entries.Add(entryViewModel);
            });

            // Name now comes from the new group, so it is passed to NotifyFor to refresh bindings.
            NotifyFor(new[] {"Name"});
        }

        public bool TryFindFormat(string formatString, out FormatSpecEntryViewModel entry)
        {
            // The comparison is ordinal and case sensitive; with duplicates, the first entry in
            // list order wins.
            entry = Entries.FirstOrDefault(e => string.Equals(formatString, e.FormatString));
            return entry != null;
        }

        #endregion
    }
}
