/*
 * Holds one FAQ group's name and its entries as child view-models, plus the expansion state that
 * FaqViewModel toggles to keep one group open at a time. SetFaqGroup copies the group name, then
 * builds a FaqEntryViewModel for each FaqEntry through the injected container. Each child
 * therefore receives its own injected dependencies before SetFaqEntry is called on it. Container
 * must be set before SetFaqGroup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Microsoft.Practices.Prism.Commands;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Overlay
{
    /// <summary>
    /// The view-model for each grouping of FAQ entries.
    /// </summary>
    public class FaqGroupViewModel : BaseViewModel
    {
        private DelegateCommand _expandContractEntryCommand;
        private IUnityContainer _container;
        private string _groupName;
        private ObservableCollection<FaqEntryViewModel> _faqEntries;
        private bool _isExpanded;

        #region Constructors

        public FaqGroupViewModel()
        {
            // Created in the constructor so SetFaqEntries always has a collection to add to.
            FaqEntries = new ObservableCollection<FaqEntryViewModel>();
        }

        #endregion

        #region Properties

        public DelegateCommand ExpandContractEntryCommand
        {
            get { return _expandContractEntryCommand; }
            set
            {
                if (_expandContractEntryCommand == value)
                {
                    return;
                }
                _expandContractEntryCommand = value;

                OnPropertyChanged("ExpandContractEntryCommand");
            }
        }

        /// <summary>
        /// Injected by Unity after construction and used only when the entries are built.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                if (_container == value)
                {
                    return;
                }
                _container = value;

                OnPropertyChanged("Container");
            }
        }

        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                // Ordinal comparison skips an identical name, so setting the same name again
                // raises no change.
                if (string.Equals(_groupName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _groupName = value;
                
                OnPropertyChanged("GroupName");
            }
        }
        
        public ObservableCollection<FaqEntryViewModel> FaqEntries
        {
            get
            {
                return _faqEntries;
            }
            set
            {
                if (_faqEntries == value)
                {
                    return;
                }
                _faqEntries = value;
                
                OnPropertyChanged("FaqEntries");
            }
        }

        /// <summary>
        /// Toggled by FaqViewModel.ExpandContractFaqGroup; changing it does not touch the entries'
        /// own IsExpanded values.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;

                OnPropertyChanged("IsExpanded");
            }
        }

        #endregion

        #region Public Methods

        public void SetFaqGroup(FaqGroup faqGroup)
        {
            GroupName = faqGroup.GroupName;
            SetFaqEntries(faqGroup.FaqEntries);
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Entries are appended in source order to the existing collection, which is not cleared,
        /// so a second SetFaqGroup adds the new entries after the old ones.
        /// </summary>
        private void SetFaqEntries(IEnumerable<FaqEntry> faqEntries)
        {
            faqEntries.ForEach(
                fe =>
                {
                    // Resolved rather than constructed so Unity fills the child's Dependency
                    // properties, which its markup processing needs.
                    var faqEntryVM = Container.Resolve<FaqEntryViewModel>();
                    faqEntryVM.SetFaqEntry(fe);
                    FaqEntries.Add(faqEntryVM);
                });
        }

        #endregion
    }
}
