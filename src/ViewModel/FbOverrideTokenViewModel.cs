using System;

using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>Fb override token view model. Holds some user interface properties, and gets/sets
    /// their values from/into a Talrotro.FunctionBuilder.Model.DataModel.FbOverrideToken.
    /// </summary>
    [Obsolete]
    public class FbOverrideTokenViewModel : FbTokenViewModel, IFbOverrideTokenViewModel
    {
        #region OverrideId property

        string overrideId;

        /// <summary>Gets or sets the override id</summary>
        public string OverrideId
        {
            get { return this.overrideId; }
            set
            {
                // Ordinal comparison means an id that differs only in letter case still counts as
                // a change and raises PropertyChanged.
                if (String.Equals(this.overrideId, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.overrideId = value;
                this.OnPropertyChanged("OverrideId");
            }
        }
        #endregion
        #region IsOverrideIdLiteral property

        bool isOverrideIdLiteral;

        /// <summary>Gets or sets a value indicating whether the override id is literal</summary>
        public bool IsOverrideIdLiteral
        {
            get { return this.isOverrideIdLiteral; }
            set
            {
                if (this.isOverrideIdLiteral == value)
                {
                    return;
                }
                this.isOverrideIdLiteral = value;
                this.OnPropertyChanged("IsOverrideIdLiteral");
            }
        }
        #endregion
        #region OverrideValue property

        string overrideValue;

        /// <summary>Gets or sets the value of the override</summary>
        public string OverrideValue
        {
            get { return this.overrideValue; }
            set
            {
                // A switch between null and an empty string counts as a change, because
                // String.Equals treats them as different.
                if (String.Equals(this.overrideValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.overrideValue = value;
                this.OnPropertyChanged("OverrideValue");
            }
        }
        #endregion
        #region IsOverrideValueLiteral property

        bool isOverrideValueLiteral;

        /// <summary>Gets or sets a value indicating whether this override is literal</summary>
        public bool IsOverrideValueLiteral
        {
            get { return this.isOverrideValueLiteral; }
            set
            {
                if (this.isOverrideValueLiteral == value)
                {
                    return;
                }
                this.isOverrideValueLiteral = value;
                this.OnPropertyChanged("IsOverrideValueLiteral");
            }
        }
        #endregion

        /// <summary>Sets the user interface properties' values from the values of the properties
        /// of the given Talrotro.FunctionBuilder.Model.DataModel.FbOverrideToken.
        /// </summary>
        /// 
        /// <exception cref="T:System.ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// Thrown when one or more arguments have unsupported or illegal values
        /// </exception>
        /// 
        /// <param name="fbToken">Token were the values are coming from. Shall not be null and
        /// shall be of type Talrotro.FunctionBuilder.Model.DataModel.FbOverrideToken.
        /// </param>
        public override void GetValuesFrom(IFbToken fbToken)
        {
            // Checks null first and then the type, before any copying, so a bad argument leaves
            // the model exactly as it was.
            if (fbToken == null)
            {
                throw new ArgumentNullException("fbToken");
            }

            var overrideToken = fbToken as IFbOverrideToken;
            if (overrideToken == null)
            {
                throw new ArgumentException(
                    String.Format(
                        "Token is of the wrong type: {0} in {1}",
                        fbToken.GetType().Name,
                        this.GetType().Name),
                    "fbToken");
            }

            // The base values are applied first, then the four override fields in the same order
            // used by SetValuesTo.
            base.GetValuesFrom(fbToken);

            // properties specific to this model
            this.OverrideId = overrideToken.OverrideId;
            this.IsOverrideIdLiteral = overrideToken.IsOverrideIdLiteral;
            this.OverrideValue = overrideToken.OverrideValue;
            this.IsOverrideValueLiteral = overrideToken.IsOverrideValueLiteral;
        }
        // GetValuesFrom

        /// <summary>Sets the values of the properties of the given 
        /// Talrotro.FunctionBuilder.Model.DataModel.FbOverrideToken from the user interface properties'
        /// values.
        /// </summary>
        /// 
        /// <exception cref="T:System.ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// Thrown when one or more arguments have unsupported or illegal values
        /// </exception>
        /// 
        /// <param name="fbToken">Token were the values are copied to. Shall not be null and
        /// shall be of type Talrotro.FunctionBuilder.Model.DataModel.FbOverrideToken.
        /// </param>
        public override void SetValuesTo(IFbToken fbToken)
        {
            // Validation happens before base.SetValuesTo, so a rejected token is never partly
            // overwritten.
            if (fbToken == null)
            {
                throw new ArgumentNullException("fbToken");
            }

            var overrideToken = fbToken as IFbOverrideToken;
            if (fbToken as IFbOverrideToken == null)
            {
                throw new ArgumentException(
                    String.Format(
                        "Token is of the wrong type: {0} in {1}",
                        fbToken.GetType().Name,
                        this.GetType().Name),
                    "fbToken");
            }

            // The shared base fields are written first, then every override field is copied
            // across, including nulls.
            base.SetValuesTo(fbToken);

            // properties specific to this model
            overrideToken.OverrideId = this.OverrideId;
            overrideToken.IsOverrideIdLiteral = this.IsOverrideIdLiteral;
            overrideToken.OverrideValue = this.OverrideValue;
            overrideToken.IsOverrideValueLiteral = this.IsOverrideValueLiteral;
        }
        // SetValuesTo
    }
    // FbOverrideTokenViewModel
}
// Talrotro.FunctionBuilder.UI.ViewModel
