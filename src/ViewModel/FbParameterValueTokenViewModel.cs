/*
 * Mirrors a parameter value token of the data model for binding. GetValuesFrom copies six scalar
 * settings from an IFbParameterValueToken and then its parts through the base class, and
 * SetValuesTo writes the same six back and then the parts. ExternalValue is held only on this view
 * model and is copied in neither direction. HasExternalValue, HasOverrides, NonOverrideParts and
 * OverrideParts are computed from ExternalValue or Parts on each read; their setters store nothing
 * and only raise change notifications when the assigned value differs from what the getter
 * computes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.Util;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class FbParameterValueTokenViewModel : FbPartsTokenViewModel, IFbParameterValueTokenViewModel
    {
        public bool IsValueLiteral
        {
            get
            {
                return this.m_isValueLiteral;
            }
            set
            {
                // The setter raises PropertyChanged only on an actual change, so assigning the
                // same value causes no notification; the other plain properties follow this
                // pattern.
                if (this.m_isValueLiteral != value)
                {
                    this.m_isValueLiteral = value;
                    this.OnPropertyChanged("IsValueLiteral");
                }
            }
        }

        public bool IsPlaceholderValue
        {
            get
            {
                return this.m_isPlaceholderValue;
            }
            set
            {
                if (this.m_isPlaceholderValue != value)
                {
                    this.m_isPlaceholderValue = value;
                    this.OnPropertyChanged("IsPlaceholderValue");
                }
            }
        }

        public string ExternalValue
        {
            get
            {
                return this.m_externalValue;
            }
            set
            {
                // The comparison is ordinal, so a change only in letter case counts as a change,
                // while null to null does not.
                if (!String.Equals(this.m_externalValue, value, StringComparison.Ordinal))
                {
                    this.m_externalValue = value;
                    // when external value is set or unset, then HasExternalValue will change
                    this.OnPropertyChanged("HasExternalValue");
                    this.OnPropertyChanged("ExternalValue");
                }
            }
        }

        public bool HasExternalValue
        {
            get
            {
                // True only when ExternalValue has a non-whitespace character; for example null,
                // an empty string or "  " all give false, and "A1" gives true.
                return Boolean.Equals(String.IsNullOrWhiteSpace(this.ExternalValue), false);
            }
            set
            {
                // its value is automatically associated with the value of ExternalValue,
                // so it is not really settable.
                if (Boolean.Equals(this.HasExternalValue, value))
                {
                    return; // do nothing
                }
                else
                {
                    // The assigned value is discarded; the notification makes bindings read the
                    // getter again, which restores the value that ExternalValue implies.
                    this.OnPropertyChanged("HasExternalValue");
                }
            }
        }

        public string FormatString
        {
            get
            {
                return this.m_formatString;
            }
            set
            {
                if (!String.Equals(this.m_formatString, value, StringComparison.Ordinal))
                {
                    this.m_formatString = value;
                    this.OnPropertyChanged("FormatString");
                }
            }
        }

        public FieldDataTypeEnum FieldDataType
        {
            get
            {
                return this.m_fieldDataType;
            }
            set
            {
                if (this.m_fieldDataType != value)
                {
                    this.m_fieldDataType = value;
                    this.OnPropertyChanged("FieldDataType");
                }
            }
        }

        public bool DoShowPrompt
        {
            get
            {
                return this.m_doShowPrompt;
            }
            set
            {
                if (this.m_doShowPrompt != value)
                {
                    this.m_doShowPrompt = value;
                    this.OnPropertyChanged("DoShowPrompt");
                }
            }
        }

        public FbUniverseFunctionEnum UniverseFunction
        {
            get
            {
                return this.m_universeFunction;
            }
            set
            {
                if (this.m_universeFunction != value)
                {
                    this.m_universeFunction = value;
                    this.OnPropertyChanged("UniverseFunction");
                }
            }
        }

        public bool HasOverrides
        {
            get
            {
                // True as soon as Parts holds at least one
                // IFbParameterValueOverrideTokenViewModel; an empty Parts gives false.
                return this.OverrideParts.Any();
            }
            set
            {
                // has been changed directly.  Countermand it.
                if (Boolean.Equals(this.HasOverrides, value))
                {
                    return;
                }
                else
                {
                    // As with HasExternalValue, the assigned value is dropped and only a
                    // notification is raised so that bindings re-read the computed value.
                    this.OnPropertyChanged("HasOverrides");
                }
            }
        }

        public IEnumerable<IFbTokenViewModel> NonOverrideParts
        {
            get
            {
                // Every part that is not an override token, in Parts order; the LINQ query is
                // evaluated lazily on each enumeration, so it reflects later changes to Parts.
                return this.Parts.Where(p => !(p is IFbParameterValueOverrideTokenViewModel));
            }
            set
            {
                // do nothing because this is a readonly keyed by internal state.
                if (Object.Equals(this.NonOverrideParts, value))
                {
                    return;
                }
                else
                {
                    // Object.Equals compares the assigned sequence with the one the getter builds;
                    // when they differ, only a notification is raised and nothing is stored.
                    this.OnPropertyChanged("NonOverrideParts");
                }
            }
        }

        public IEnumerable<IFbParameterValueOverrideTokenViewModel> OverrideParts
        {
            get
            {
                // Override tokens only, in Parts order; together with NonOverrideParts this splits
                // Parts into two disjoint groups.
                return this.Parts.OfType<IFbParameterValueOverrideTokenViewModel>();
            }
            set
            {
                // do nothing because this is a readonly keyed by internal state.
                if (Object.Equals(this.OverrideParts, value))
                {
                    return;
                }
                else
                {
                    // notify property change on HasOverrides also since it may have changed
                    this.OnPropertyChanged("HasOverrides");
                    this.OnPropertyChanged("OverrideParts");
                }
            }
        }
        #region UpdateValuesFrom/UpdateValuesTo

        /// <summary>
        /// Throws ArgumentNullException on null, and ArgumentException naming both types when the
        /// token is not an IFbParameterValueToken, before any property is touched.
        /// </summary>
        public override void GetValuesFrom(IFbToken fbToken)
        {
            if (fbToken == null) { throw new ArgumentNullException("fbToken"); }
            var fbValueToken = fbToken as IFbParameterValueToken;
            if (fbValueToken == null) { throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, this.GetType().Name), "fbToken"); }

            // Each assignment goes through its property setter, so only values that differ raise
            // PropertyChanged.
            this.IsValueLiteral = fbValueToken.IsValueLiteral;
            this.IsPlaceholderValue = fbValueToken.IsPlaceholderValue;
            this.FormatString = fbValueToken.FormatString;
            this.FieldDataType = fbValueToken.FieldDataType;
            this.DoShowPrompt = fbValueToken.DoShowPrompt;
            this.UniverseFunction = fbValueToken.UniverseFunction;

            // get parts specific
            base.GetPartsFrom<IFbToken>(fbToken);
        }

        /// <summary>
        /// Writes this view model's state into an existing model token; the type is checked before
        /// any write, so a wrong token type leaves the token unchanged.
        /// </summary>
        public override void SetValuesTo(IFbToken fbToken)
        {
            if (fbToken == null) { throw new ArgumentNullException("fbToken"); }
            var fbValueToken = fbToken as IFbParameterValueToken;
            // A token that fails this check throws here, so fbValueToken is never null in the
            // writes below.
            if (!(fbToken is IFbParameterValueToken)) { throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, this.GetType().Name), "fbToken"); }

            // Writes the same six settings as GetValuesFrom, in the same order, then the parts
            // through SetPartsTo.
            fbValueToken.IsValueLiteral = this.IsValueLiteral;
            fbValueToken.IsPlaceholderValue = this.IsPlaceholderValue;
            fbValueToken.FormatString = this.FormatString;
            fbValueToken.FieldDataType = this.FieldDataType;
            fbValueToken.DoShowPrompt = this.DoShowPrompt;
            fbValueToken.UniverseFunction = this.UniverseFunction;

            // set parts specific
            base.SetPartsTo<IFbToken>(fbToken);
        }
        #endregion

        #region Data Members

        private bool m_isValueLiteral;
        private bool m_isPlaceholderValue;
        /// <summary>
        /// The only field that neither GetValuesFrom nor SetValuesTo copies; it changes only
        /// through the ExternalValue setter.
        /// </summary>
        private string m_externalValue;
        private string m_formatString;
        private FieldDataTypeEnum m_fieldDataType;
        private bool m_doShowPrompt;
        private FbUniverseFunctionEnum m_universeFunction;

        #endregion Data Members
    }
}
