/*
 * Holds one token's text, stored in the base class Content, along with a watermark, and copies
 * both to and from an IFbTextToken model. GetValuesFrom loads from the model, setting
 * InhibitTextChangedEvents before Text is assigned, and SetValuesTo writes the same two values
 * back after the base values. IsInLiteralToken and IsYellowKeyProhibited are computed from the
 * token's own type and its Parent, and their setters do nothing.
 */
using System;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Services.BChain;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class FbTextTokenViewModel : FbTokenViewModel, IFbTextTokenViewModel
    {
        private PredicateElementTokenContext _predicateElementTokenContext;

        public FbTextTokenViewModel()
        {
            TextBoxState = new RetainedTextBoxState();
        }

        #region IFbTextToken Members

        public string Text
        {
            get { return Content; }
            set
            {
                // The comparison is ordinal, so a case-only change such as "a" to "A" still
                // updates Content and raises the notification, while identical text raises
                // nothing.
                if (string.Equals(Text, value, StringComparison.Ordinal)) return;
                Content = value;
                OnPropertyChanged("Text");
            }
        }

        private string _watermarkText;
        
        public string WatermarkText
        {
            get { return _watermarkText; }
            set
            {
                if (string.Equals(_watermarkText, value, StringComparison.Ordinal)) return;
                _watermarkText = value;
                OnPropertyChanged("WatermarkText");
            }
        }

        #endregion IFbTextToken Members

        public bool InhibitTextChangedEvents { get; set; }
        public RetainedTextBoxState TextBoxState { get; set; }

        /// <summary>
        /// A parameter id token answers with its own IsValueLiteral. Any other token answers true
        /// only when Parent is a parameter value token whose IsValueLiteral is true, so a null
        /// Parent gives false.
        /// </summary>
        public bool IsInLiteralToken
        {
            get
            {
                // A parameter id is always in a literal context.
                var idVM = this as IFbParameterIdTokenViewModel;
                if (idVM != null)
                    return idVM.IsValueLiteral;
                // A predicate value can be in a literal context.
                var valueVM = Parent as IFbParameterValueTokenViewModel;
                return valueVM != null && valueVM.IsValueLiteral;
            }
            set {}
        }

        /// <summary>
        /// True for every parameter id token, whatever its literal flag, and for any other token in
        /// a literal context.
        /// </summary>
        public bool IsYellowKeyProhibited
        {
            get
            {
                var idVM = this as IFbParameterIdTokenViewModel;
                return IsInLiteralToken || idVM != null;
            }
            set {}
        }
        
        public override bool HasContent
        {
            // Both null and empty Text count as no content.
            get { return !string.IsNullOrEmpty(Text); }
        }

        public override void GetValuesFrom(IFbToken fbToken)
        {
            if (fbToken == null)
                throw new ArgumentNullException("fbToken");

            // Both checks happen before base.GetValuesFrom, so a wrong token type throws before
            // any value is changed.
            IFbTextToken fbTextToken = fbToken as IFbTextToken;
            if (fbTextToken == null)
                throw new ArgumentException(string.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

            // When the text is loaded programmatically, inhibit the text changed events. 
            InhibitTextChangedEvents = true;

            // Get the generic stuff from the IFbText
            base.GetValuesFrom(fbToken);

            // Copy the text and the watermark text
            Text = fbTextToken.Text;
            WatermarkText = fbTextToken.WatermarkText;
        }

        public override void SetValuesTo(IFbToken fbToken)
        {
            if (fbToken == null)
                throw new ArgumentNullException("fbToken");

            IFbTextToken fbTextToken = fbToken as IFbTextToken;
            // The type test throws before fbTextToken, which is null for a non-text token, is used
            // below.
            if (fbToken is IFbTextToken == false)
                throw new ArgumentException(string.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

            // First handle the generic stuff
            base.SetValuesTo(fbToken);

            // Copy the text data
            fbTextToken.Text = Text;
            fbTextToken.WatermarkText = WatermarkText;
        }
    }
}
