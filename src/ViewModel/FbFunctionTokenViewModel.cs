using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>
    /// Class FbFunctionTokenViewModel.
    /// Implements the <see cref="FbPartsTokenViewModel" />
    /// Implements the <see cref="Interfaces.IFbFunctionTokenViewModel" />
    /// </summary>
    /// <seealso cref="FbPartsTokenViewModel" />
    /// <seealso cref="Interfaces.IFbFunctionTokenViewModel" />
    public class FbFunctionTokenViewModel : FbPartsTokenViewModel, IFbFunctionTokenViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the function identifier token.
        /// </summary>
        /// <value>The function identifier token.</value>
        public IFbFunctionIdTokenViewModel FunctionIdToken
        {
            get
            {
                // Gives the first identifier part, or null when there are no parts or none of them
                // is an identifier.
                return this.Parts.OfType<IFbFunctionIdTokenViewModel>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets or sets the overloaded function identifier used when a function is overloaded.  This identifier is used to determine
        /// when this function is no longer compatible with a previously chosen equation.
        /// </summary>
        /// <value>
        /// The overloaded function identifier.
        /// </value>
        public string OverloadedFunctionId
        {
            get
            {
                return this.m_overloadedFunctionId;
            }
            set
            {
                // Ordinal comparison, so an identifier that differs only in case counts as a
                // change and is notified.
                if (!String.Equals(this.m_overloadedFunctionId, value, StringComparison.Ordinal))
                {
                    this.m_overloadedFunctionId = value;
                    this.OnPropertyChanged("OverloadedFunctionId");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Talrotro function flags.
        /// </summary>
        /// <value>
        /// The function flags.
        /// </value>
        public BbFunctionFlagsEnum BbFunctionFlags
        {
            get
            {
                return this.m_bbFunctionFlags;
            }
            set
            {
                if (this.m_bbFunctionFlags != value)
                {
                    this.m_bbFunctionFlags = value;
                    this.OnPropertyChanged("BbFunctionFlags");
                }
            }
        }

        /// <summary>
        /// Gets the parameter tokens.
        /// </summary>
        /// <value>
        /// The parameter tokens.
        /// </value>
        public IEnumerable<IFbParameterTokenViewModel> ParameterTokens
        {
            get
            {
                // Computed from Parts each time and not stored, so it changes whenever Parts
                // changes.
                return this.Parts.OfType<IFbParameterTokenViewModel>();
            }
        }

        /// <summary>
        /// Gets or sets whether the function is part of a selection or should be used for highlighting.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is or contains selection; otherwise, <c>false</c>.
        /// </value>
        public bool IsOrContainsSelection
        {
            get
            {
                return this.m_isOrContainsSelection;
            }
            set
            {
                if (this.m_isOrContainsSelection != value)
                {
                    this.m_isOrContainsSelection = value;
                    // Notified only on an actual change, so setting the same value again does not
                    // refresh the highlighting.
                    OnPropertyChanged("IsOrContainsSelection");
                }
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the values from.
        /// </summary>
        /// <param name="fbToken">The token.</param>
        /// <exception cref="System.ArgumentNullException">fbToken</exception>
        /// <exception cref="System.ArgumentException"></exception>
        public override void GetValuesFrom(IFbToken fbToken)
        {
            if (fbToken == null) { throw new ArgumentNullException("fbToken"); }
            var fbFunctionToken = fbToken as IFbFunctionToken;
            // Rejects non-function tokens before any property is changed.
            if (fbFunctionToken == null) { throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, this.GetType().Name), "fbToken"); }

            // The scalar settings are copied before the parts are loaded.
            this.OverloadedFunctionId = fbFunctionToken.OverloadedFunctionId;
            this.BbFunctionFlags = fbFunctionToken.BbFunctionFlags;
            // get parts specific
            base.GetPartsFrom<IFbToken>(fbToken);
            // Selection is applied only after the parts are loaded, so the highlight notification
            // fires once the new parts are already in place.
            this.IsOrContainsSelection = fbFunctionToken.IsOrContainsSelection;
        }

        /// <summary>
        /// Sets the values to.
        /// </summary>
        /// <param name="fbToken">The token.</param>
        /// <exception cref="System.ArgumentNullException">fbToken</exception>
        /// <exception cref="System.ArgumentException"></exception>
        public override void SetValuesTo(IFbToken fbToken)
        {
            if (fbToken == null) { throw new ArgumentNullException("fbToken"); }
            var fbFunctionToken = fbToken as IFbFunctionToken; 
            // The type check comes before any write, so a token of the wrong kind is left
            // unchanged.
            if (!(fbToken is IFbFunctionToken)) { throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, this.GetType().Name), "fbToken"); }
            // IsOrContainsSelection is read from the token but never written back, so selection
            // state only flows from the token into the view model.
            fbFunctionToken.OverloadedFunctionId = this.OverloadedFunctionId;
            fbFunctionToken.BbFunctionFlags = this.BbFunctionFlags;

            // set parts specific
            base.SetPartsTo<IFbToken>(fbToken);
        }
     
        #endregion Methods

        #region Data Members

        private string m_overloadedFunctionId;
        private BbFunctionFlagsEnum m_bbFunctionFlags;
        private bool m_isOrContainsSelection;

        #endregion Data Members
    }
}
