/*
 * A heading row placed between groups in an autocomplete list. It carries its display text and a
 * KeyDescriptionActionEnum value. Both properties raise PropertyChanged only when the new value
 * actually differs from the old one.
 */
using System;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class AutocompleteListSeparatorViewModel : BaseViewModel
    {
        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still raises a
                // notification.
                if (string.Equals(_text, value, StringComparison.Ordinal))
                {
                    return;
                }
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        private KeyDescriptionActionEnum _action;
        public KeyDescriptionActionEnum Action
        {
            get
            {
                return _action;
            }
            set
            {
                // Enum values are compared by their underlying value, so assigning the current
                // action again does nothing.
                if (_action == value)
                {
                    return;
                }
                _action = value;
                OnPropertyChanged("Action");
            }
        }
    }
}
