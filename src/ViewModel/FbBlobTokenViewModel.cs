using System;

using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>Fb blob token view model. Holds some user interface properties, and gets/sets
    /// their values from/into a Talrotro.FunctionBuilder.Model.DataModel.FbBlobToken.
    /// </summary>
    public class FbBlobTokenViewModel : FbTextTokenViewModel, IFbBlobTokenViewModel
    {
        #region IsVisible property

        bool isVisible;

        /// <summary>Gets or sets a value indicating whether this token is visible</summary>
        public bool IsVisible
        {
            get { return this.isVisible; }
            set
            {
                if (this.isVisible == value)
                {
                    return;
                }
                this.isVisible = value;
                this.OnPropertyChanged("IsVisible");
            }
        }
        #endregion
        #region IsValueLiteral property

        bool isValueLiteral;

        /// <summary>Gets or sets a value indicating whether this token value is a literal value</summary>
        public bool IsValueLiteral
        {
            get { return this.isValueLiteral; }
            set
            {
                if (this.isValueLiteral == value)
                {
                    return;
                }
                this.isValueLiteral = value;
                this.OnPropertyChanged("IsValueLiteral");
            }
        }
        #endregion

        /// <summary>Sets the user interface properties' values from the values of the properties
        /// of the given Talrotro.FunctionBuilder.Model.DataModel.FbBlobToken.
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
        /// shall be of type Talrotro.FunctionBuilder.Model.DataModel.FbBlobToken.
        /// </param>
        public override void GetValuesFrom(IFbToken fbToken)
        {
            // Both checks run before the base copy, so a wrong token throws without changing any
            // property.
            if (fbToken == null)
            {
                throw new ArgumentNullException("fbToken");
            }

            var blobToken = fbToken as IFbBlobToken;
            if (blobToken == null)
            {
                throw new ArgumentException(
                    String.Format(
                        "Token is of the wrong type: {0} in {1}",
                        fbToken.GetType().Name,
                        this.GetType().Name),
                    "fbToken");
            }

            // The base runs first and this model's own flags are set after it, so these two always
            // end up taken from the token.
            base.GetValuesFrom(fbToken);

            // properties specific to this model
            this.IsVisible = blobToken.IsVisible;
            this.IsValueLiteral = blobToken.IsValueLiteral;
        }
        // GetValuesFrom

        /// <summary>Sets the values of the properties of the given 
        /// Talrotro.FunctionBuilder.Model.DataModel.FbBlobToken from the user interface properties'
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
        /// shall be of type Talrotro.FunctionBuilder.Model.DataModel.FbBlobToken.
        /// </param>
        public override void SetValuesTo(IFbToken fbToken)
        {
            // Both checks run before anything is written, so the token is left untouched when the
            // argument is rejected.
            if (fbToken == null)
            {
                throw new ArgumentNullException("fbToken");
            }

            var blobToken = fbToken as IFbBlobToken;
            if (fbToken as IFbBlobToken == null)
            {
                throw new ArgumentException(
                    String.Format(
                        "Token is of the wrong type: {0} in {1}",
                        fbToken.GetType().Name,
                        this.GetType().Name),
                    "fbToken");
            }

            // Writes the shared text state first and this class's flags last, mirroring the order
            // used in GetValuesFrom.
            base.SetValuesTo(fbToken);

            // properties specific to this model
            blobToken.IsVisible = this.IsVisible;
            blobToken.IsValueLiteral = this.IsValueLiteral;
        }
        // SetValuesTo
    }
    // FbBlobTokenViewModel
}
// Talrotro.FunctionBuilder.UI.ViewModel
