/*
 * Exposes one FormatSpecEntry's Name and FormatString for binding, reading and writing straight
 * through to the wrapped entry. SetFormatSpecEntry must be called first, because both properties
 * dereference the entry and throw while it is null. After the entry is swapped, SetFormatSpecEntry
 * passes both property names to NotifyFor.
 */
using System;
using Talrotro.FunctionBuilder.Common.Data;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Content
{
    public class FormatSpecEntryViewModel : BaseViewModel
    {
        private FormatSpecEntry _formatSpecEntry;

        #region Properties

        public string Name
        {
            get
            {
                return _formatSpecEntry.Name;
            }
            set
            {
                // Ordinal comparison skips a write of an identical string, including null over
                // null, so no change is announced.
                if (string.Equals(Name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _formatSpecEntry.Name = value;

                OnPropertyChanged("Name");
            }
        }

        public string FormatString
        {
            get
            {
                return _formatSpecEntry.FormatString;
            }
            set
            {
                if (string.Equals(FormatString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _formatSpecEntry.FormatString = value;

                OnPropertyChanged("FormatString");
            }
        }

        #endregion

        #region Public Methods

        public void SetFormatSpecEntry(FormatSpecEntry fse)
        {
            _formatSpecEntry = fse;

            NotifyFor("Name", "FormatString");
        }

        #endregion
    }
}
