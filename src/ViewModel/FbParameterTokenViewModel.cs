/*
 * View model for one parameter token, exposing an IFbParameterToken model object's settings as
 * change-notifying properties for binding. GetValuesFrom copies a model token's parts and settings
 * in, and SetValuesTo writes them back out. The parameter id and the value tokens are not stored
 * in fields; they are read on demand from the inherited Parts collection. The first
 * IFbParameterIdTokenViewModel part carries the id text, and every other part counts as a value
 * token. Three commands publish the same EditOptionalParameter user action through the event
 * aggregator, told apart only by a Freight number. Display names fall back along a chain: value
 * display name, then display name, then parameter id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Microsoft.Practices.Prism.Commands;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class FbParameterTokenViewModel : FbPartsTokenViewModel, IFbParameterTokenViewModel
    {
        /// <summary>
        /// Null means "not set": DisplayName then reads ParameterId instead. SetValuesTo writes
        /// this field rather than the property, so the fallback is never saved into the model.
        /// </summary>
        private string _displayName;
        /// <summary>
        /// Null means "not set": ValueDisplayName then reads DisplayName, which may itself fall
        /// back to ParameterId. SetValuesTo writes only this raw field.
        /// </summary>
        private string _valueDisplayName;
        private FbParameterTypeEnum _parameterType;
        private bool _isMandatory;
        private BbParameterDataTypeEnum _bbParameterDataType;
        private bool _isNoAutocomplete;
        private bool _isNestingQuotes;
        private bool _isSupportsMultiValue;
        private bool _isSupportsNoValue;
        private bool _isSupportsPlaceholderValues;
        private bool _isPerValueOverrides;
        private bool _isSupportsOverrides;
        private QuoteModeEnum _quoteMode;
        private bool _hasOverrides;
        private bool _doShowPrompt;
        private bool _doShowParameterName;
        private bool _isFixedValue;
        /// <summary>
        /// Unlike the other fields, its setter has no equality check, so every assignment raises a
        /// notification.
        /// </summary>
        private FunctionFlavorEnum[] _flavorVisibility;
        private string _valueLockedToOtherParameterId;

        #region CommandProperty
        /// <summary>
        /// EditOptionalParameterCommand Command property
        /// </summary>
        public DelegateCommand EditOptionalParameterCommand
        {
            get
            {
                return _editOptionalParameterCommand;
            }
            set
            {
                // Reference comparison, so assigning the same command instance raises no
                // PropertyChanged.
                if (_editOptionalParameterCommand == value)
                    return;
                _editOptionalParameterCommand = value;
                OnPropertyChanged("EditOptionalParameterCommand");
            }
        }
        private DelegateCommand _editOptionalParameterCommand;

        /// <summary>
        /// EditOverrideCommand Command property
        /// </summary>
        public DelegateCommand EditOverrideCommand
        {
            get
            {
                return _editOverrideCommand;
            }
            set
            {
                if (_editOverrideCommand == value)
                    return;
                _editOverrideCommand = value;
                OnPropertyChanged("EditOverrideCommand");
            }
        }
        private DelegateCommand _editOverrideCommand;

        /// <summary>
        /// EditOptionalParameterOrOverrideCommand Command property
        /// </summary>
        public DelegateCommand EditOptionalParameterOrOverrideCommand
        {
            get
            {
                return _editOptionalParameterOrOverrideCommand;
            }
            set
            {
                if (_editOptionalParameterOrOverrideCommand == value)
                    return;
                _editOptionalParameterOrOverrideCommand = value;
                OnPropertyChanged("EditOptionalParameterOrOverrideCommand");
            }
        }
        private DelegateCommand _editOptionalParameterOrOverrideCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// All three commands send UserActionEnum.EditOptionalParameter with this token as
        /// OriginatingToken. Receivers must read Freight to tell them apart: 1 for
        /// EditOptionalParameterCommand, 2 for EditOverrideCommand, 3 for
        /// EditOptionalParameterOrOverrideCommand.
        /// </summary>
        public FbParameterTokenViewModel()
        {
            EditOptionalParameterCommand = new DelegateCommand(() =>
            {
                UserActionSender.SendUserAction(EventAggregator,new UserActionData { UserAction = UserActionEnum.EditOptionalParameter, Freight = 1, OriginatingToken = this });
                // Cleared after the action is sent, so the token's menu state is reset whichever
                // edit is requested.
                IsShowMenu = false;
            });

            EditOverrideCommand = new DelegateCommand(() =>
            {
                // Same action kind as the command above; only Freight 2 marks this request as
                // coming from EditOverrideCommand.
                UserActionSender.SendUserAction(EventAggregator,new UserActionData { UserAction = UserActionEnum.EditOptionalParameter, Freight = 2, OriginatingToken = this });
                IsShowMenu = false;
            });

            EditOptionalParameterOrOverrideCommand = new DelegateCommand(() =>
            {
                // Freight 3 pairs with EditOptionalParameterOrOverrideCommand, the third variant
                // of the same action.
                UserActionSender.SendUserAction(EventAggregator,new UserActionData { UserAction = UserActionEnum.EditOptionalParameter, Freight = 3, OriginatingToken = this });
                IsShowMenu = false;
            });
        }
        #endregion

        #region Properties
        /// <summary>
        /// Backed by the Text of the id part in Parts, not by a field. Both getter and setter need
        /// ParameterIdToken to be non-null, so Parts must hold an IFbParameterIdTokenViewModel
        /// before this is used.
        /// </summary>
        public string ParameterId
        {
            get { return ParameterIdToken.Text; }
            set
            {
                // Ordinal comparison, so ids differing only in case count as a change.
                if (string.Equals(ParameterId, value, StringComparison.Ordinal))
                    return;

                ParameterIdToken.Text = value;
                // Both names may be showing the id through their fallbacks, so both are notified.
                // Example: with _displayName and _valueDisplayName both null, changing the id from
                // "a" to "b" changes all three displayed values.
                OnPropertyChanged("DisplayName");
                OnPropertyChanged("ValueDisplayName");
                OnPropertyChanged("ParameterId");
            }
        }

        /// <summary>
        /// Recomputed on every read; if Parts holds several id parts, only the first is used.
        /// Returns null when there is none.
        /// </summary>
        public IFbParameterIdTokenViewModel ParameterIdToken
        {
            get { return Parts.OfType<IFbParameterIdTokenViewModel>().FirstOrDefault(); }
        }

        public FbParameterTypeEnum ParameterType
        {
            get { return _parameterType; }
            set
            {
                if (_parameterType == value)
                    return;
                _parameterType = value;
                OnPropertyChanged("ParameterType");
            }
        }

        /// <summary>
        /// Gets or sets the display name for the parameter's value.
        /// If not specified, then defaults to ParameterId.
        /// </summary>
        public string DisplayName
        {
            // Example: with _displayName null and ParameterId "count", this returns "count". Once
            // set to "Count", it returns "Count" whatever the id is.
            get => _displayName ?? ParameterId;
            set
            {
                if (string.Equals(_displayName, value, StringComparison.Ordinal))
                    return;
                _displayName = value;
                // ValueDisplayName is notified too, because it falls back to DisplayName while
                // _valueDisplayName is null.
                OnPropertyChanged("ValueDisplayName");
                OnPropertyChanged("DisplayName");
            }
        }

        public string ValueDisplayName
        {
            // Ends the fallback chain. Example: _valueDisplayName null, _displayName null, id "x"
            // gives "x"; setting _displayName to "X" gives "X".
            get { return _valueDisplayName ?? DisplayName; }
            set
            {
                if (string.Equals(_valueDisplayName, value, StringComparison.Ordinal))
                    return;
                _valueDisplayName = value;
                OnPropertyChanged("ValueDisplayName");
            }
        }

        /// <summary>
        /// A fresh filtered view over Parts on each read: every part except id parts, in Parts
        /// order.
        /// </summary>
        public IEnumerable<IFbTokenViewModel> ValueTokens
        {
            get
            {
                return this.Parts.Where(p => !(p is IFbParameterIdTokenViewModel));
            }

            // The assigned value is never stored; the setter only raises ValueTokens when the
            // value differs by reference from a newly built query.
            set
            {
                if (ValueTokens == value)
                    return;
                OnPropertyChanged("ValueTokens");
            }
        }

        public IFbParameterValueTokenViewModel FirstValue
        {
            get
            {
                // Returns null for empty Parts, and also when no part is an
                // IFbParameterValueTokenViewModel.
                if (Parts.Count <= 0)
                    return null;
                return Parts.OfType<IFbParameterValueTokenViewModel>().FirstOrDefault();
            }
            // Like ValueTokens, stores nothing and only raises a change notification when the
            // value differs from the current first value part.
            set
            {
                if (FirstValue == value)
                    return;
                OnPropertyChanged("FirstValue");
            }
        }

        public bool IsMandatory
        {
            get { return _isMandatory; }
            set
            {
                if (_isMandatory == value)
                    return;
                _isMandatory = value;
                OnPropertyChanged("IsMandatory");
            }
        }

        public BbParameterDataTypeEnum BbParameterDataType
        {
            get { return _bbParameterDataType; }
            set
            {
                if (_bbParameterDataType == value)
                    return;
                _bbParameterDataType = value;
                OnPropertyChanged("BbParameterDataType");
            }
        }

        public bool IsNoAutocomplete
        {
            get { return _isNoAutocomplete; }
            set
            {
                if (_isNoAutocomplete == value)
                    return;
                _isNoAutocomplete = value;
                OnPropertyChanged("IsNoAutocomplete");
            }
        }

        public bool IsNestingQuotes
        {
            get { return _isNestingQuotes; }
            set
            {
                if (_isNestingQuotes == value)
                    return;
                _isNestingQuotes = value;
                OnPropertyChanged("IsNestingQuotes");
            }
        }

        public bool IsSupportsMultiValue
        {
            get { return _isSupportsMultiValue; }
            set
            {
                if (_isSupportsMultiValue == value)
                    return;
                _isSupportsMultiValue = value;
                OnPropertyChanged("IsSupportsMultiValue");
            }
        }

        public bool IsSupportsNoValue
        {
            get { return _isSupportsNoValue; }
            set
            {
                if (_isSupportsNoValue == value)
                    return;
                _isSupportsNoValue = value;
                OnPropertyChanged("IsSupportsNoValue");
            }
        }

        public bool IsSupportsPlaceholderValues
        {
            get  { return _isSupportsPlaceholderValues; }
            set
            {
                if (_isSupportsPlaceholderValues == value)
                    return;
                _isSupportsPlaceholderValues = value;
                OnPropertyChanged("IsSupportsPlaceholderValues");
            }
        }

        public bool IsPerValueOverrides
        {
            get { return _isPerValueOverrides; }
            set
            {
                if (_isPerValueOverrides == value)
                    return;
                _isPerValueOverrides = value;
                OnPropertyChanged("IsPerValueOverrides");
            }
        }

        public bool IsSupportsOverrides 
        {
            get { return _isSupportsOverrides; }
            set
            {
                if (_isSupportsOverrides == value)
                    return;
                _isSupportsOverrides = value;
                OnPropertyChanged("IsSupportsOverrides");
            }
        }

        public QuoteModeEnum QuoteMode
        {
            get { return _quoteMode; }
            set
            {
                if (_quoteMode == value)
                    return;
                _quoteMode = value;
                OnPropertyChanged("QuoteMode");
            }
        }

        public bool HasOverrides
        {
            get { return _hasOverrides; }
            set
            {
                if (_hasOverrides == value)
                    return;
                _hasOverrides = value;
                OnPropertyChanged("HasOverrides");
            }
        }

        public bool DoShowPrompt
        {
            get { return _doShowPrompt; }
            set
            {
                if (_doShowPrompt == value)
                    return;
                _doShowPrompt = value;
                OnPropertyChanged("DoShowPrompt");
            }
        }

        public bool DoShowParameterName
        {
            get { return _doShowParameterName; }
            set
            {
                if (_doShowParameterName == value)
                    return;
                _doShowParameterName = value;
                OnPropertyChanged("DoShowParameterName");
            }
        }

        public bool IsFixedValue
        {
            get { return _isFixedValue; }
            set
            {
                if (_isFixedValue == value)
                    return;
                _isFixedValue = value;
                OnPropertyChanged("IsFixedValue");
            }
        }

        /// <summary>
        /// The array reference is taken as given, not copied, so later changes to its elements
        /// raise no notification.
        /// </summary>
        public FunctionFlavorEnum[] FunctionFlavorVisibility
        {
            get { return _flavorVisibility; }
            set
            {
                _flavorVisibility = value;
                OnPropertyChanged("FunctionFlavorVisibility");
            }
        }

        public string ValueLockedToOtherParameterId
        {
            get { return _valueLockedToOtherParameterId; }
            set
            {
                // Ordinal comparison, as for the other string properties; null and an empty string
                // count as different.
                if (string.Equals(_valueLockedToOtherParameterId, value, StringComparison.Ordinal))
                    return;
                _valueLockedToOtherParameterId = value;
                OnPropertyChanged("ValueLockedToOtherParameterId");
            }
        }
        #endregion


        /// <summary>
        /// Loads this view model from a model token, which must be non-null and an
        /// IFbParameterToken, otherwise it throws. Parts are copied first so that the id part
        /// exists before DisplayName and ValueDisplayName raise notifications that may read
        /// ParameterId. Each setting then goes through its setter, which raises PropertyChanged
        /// only for values that actually change.
        /// </summary>
        public override void GetValuesFrom(IFbToken fbToken)
        {
            if (fbToken == null)
                throw new ArgumentNullException("fbToken");
            
            var parameterToken = fbToken as IFbParameterToken;
            if (parameterToken == null)
                throw new ArgumentException(string.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

            // Replaces the view model's parts from the model token. ParameterId, ValueTokens and
            // FirstValue all read from them.
            this.GetPartsFrom<IFbToken>(fbToken);

            ParameterType = parameterToken.ParameterType;
            // A null display name from the model restores the ParameterId fallback rather than
            // storing a value.
            DisplayName = parameterToken.DisplayName;
            ValueDisplayName = parameterToken.ValueDisplayName;
            IsMandatory = parameterToken.IsMandatory;
            BbParameterDataType = parameterToken.BbParameterDataType;
            IsNoAutocomplete = parameterToken.IsNoAutocomplete;
            DoShowPrompt = parameterToken.DoShowPrompt;
            DoShowParameterName = parameterToken.DoShowParameterName;
            IsNestingQuotes = parameterToken.IsNestingQuotes;
            IsSupportsMultiValue = parameterToken.IsSupportsMultiValue;
            IsSupportsNoValue = parameterToken.IsSupportsNoValue;
            IsSupportsOverrides = parameterToken.IsSupportsOverrides;
            QuoteMode = parameterToken.QuoteMode;
            IsSupportsPlaceholderValues = parameterToken.IsSupportsPlaceholderValues;
            IsPerValueOverrides = parameterToken.IsPerValueOverrides;
            HasOverrides = parameterToken.HasOverrides;
            IsFixedValue = parameterToken.IsFixedValue;
            // Goes through a setter without an equality check, so this always raises
            // FunctionFlavorVisibility.
            FunctionFlavorVisibility = parameterToken.FunctionFlavorVisibility;
            ValueLockedToOtherParameterId = parameterToken.ValueLockedToOtherParameterId;

            // These three are computed from Parts and have no setter run during the copy, so
            // bindings on them are refreshed explicitly here.
            NotifyFor("ValueTokens", "FirstValue", "ParameterId");
        }

        /// <summary>
        /// The reverse of GetValuesFrom, with the same null and type checks. Parts are written
        /// first, then each setting is copied onto the model token.
        /// </summary>
        public override void SetValuesTo(IFbToken fbToken)
        {
            if (fbToken == null)
                throw new ArgumentNullException("fbToken");
            
            var parameterToken = fbToken as IFbParameterToken;
            if (parameterToken == null)
                throw new ArgumentException(string.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

            this.SetPartsTo<IFbToken>(fbToken);

            parameterToken.ParameterType = ParameterType;
            // Writes the raw field, so an unset name stays null in the model. Example:
            // _displayName null and id "count": DisplayName reads "count", but the model receives
            // null, and reloading keeps the fallback.
            parameterToken.DisplayName = _displayName;
            // Same as above: a ValueDisplayName that is only inherited from DisplayName or the id
            // is not saved.
            parameterToken.ValueDisplayName = _valueDisplayName;
            parameterToken.IsMandatory = IsMandatory;
            parameterToken.BbParameterDataType = BbParameterDataType;
            parameterToken.IsNoAutocomplete = IsNoAutocomplete;
            parameterToken.DoShowPrompt = DoShowPrompt;
            parameterToken.DoShowParameterName = DoShowParameterName;
            parameterToken.IsNestingQuotes = IsNestingQuotes;
            parameterToken.IsSupportsMultiValue = IsSupportsMultiValue;
            parameterToken.IsSupportsNoValue = IsSupportsNoValue;
            parameterToken.IsSupportsOverrides = IsSupportsOverrides;
            parameterToken.QuoteMode = QuoteMode;
            parameterToken.IsSupportsPlaceholderValues = IsSupportsPlaceholderValues;
            parameterToken.IsPerValueOverrides = IsPerValueOverrides;
            parameterToken.HasOverrides = HasOverrides;
            parameterToken.IsFixedValue = IsFixedValue;
            parameterToken.FunctionFlavorVisibility = FunctionFlavorVisibility;
            parameterToken.ValueLockedToOtherParameterId = ValueLockedToOtherParameterId;
        }

        /// <summary>
        /// Nothing to derive here. ParameterId, ValueTokens and FirstValue are already worked out
        /// from Parts on each read.
        /// </summary>
        protected override void SetDerivedPropertyValues()
        {
        }


    }
}
