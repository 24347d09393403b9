using System;

using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>Fb parameter id token view model. Holds some user interface properties, and gets/sets
    /// their values from/into a Talrotro.FunctionBuilder.Model.DataModel.FbParameterIdToken.
    /// </summary>
    public class FbParameterIdTokenViewModel : FbTextTokenViewModel, IFbParameterIdTokenViewModel
    {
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
        /// of the given Talrotro.FunctionBuilder.Model.DataModel.FbParameterIdToken.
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
        /// shall be of type Talrotro.FunctionBuilder.Model.DataModel.FbParameterIdToken.
        /// </param>
        public override void GetValuesFrom(IFbToken fbToken)
        {
            // Rejects a null or wrong-type token before the base copy, so a failure never leaves
            // the model half updated.
            if (fbToken == null)
            {
                throw new ArgumentNullException("fbToken");
            }

            var parameterIdToken = fbToken as IFbParameterIdToken;
            if (parameterIdToken == null)
            {
                throw new ArgumentException(
                    String.Format(
                        "Token is of the wrong type: {0} in {1}",
                        fbToken.GetType().Name,
                        this.GetType().Name),
                    "fbToken");
            }

            // The shared text properties are copied by the base first, and the literal flag is
            // applied after them.
            base.GetValuesFrom(fbToken);

            // properties specific to this model
            this.IsValueLiteral = parameterIdToken.IsValueLiteral;
        }
        // GetValuesFrom

        /// <summary>Sets the values of the properties of the given 
        /// Talrotro.FunctionBuilder.Model.DataModel.FbParameterIdToken from the user interface properties'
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
        /// shall be of type Talrotro.FunctionBuilder.Model.DataModel.FbParameterIdToken.
        /// </param>
        public override void SetValuesTo(IFbToken fbToken)
        {
            // The type check comes before base.SetValuesTo, so the token is never partly written
            // when it has the wrong type.
            if (fbToken == null)
            {
                throw new ArgumentNullException("fbToken");
            }

            var parameterIdToken = fbToken as IFbParameterIdToken;
            if (fbToken as IFbParameterIdToken == null)
            {
                throw new ArgumentException(
                    String.Format(
                        "Token is of the wrong type: {0} in {1}",
                        fbToken.GetType().Name,
                        this.GetType().Name),
                    "fbToken");
            }

            // The base writes the shared fields first, and the literal flag is written last.
            base.SetValuesTo(fbToken);

            // properties specific to this model
            parameterIdToken.IsValueLiteral = this.IsValueLiteral;
        }
        // SetValuesTo
    }
    // FbParameterIdTokenViewModel
}
// Talrotro.FunctionBuilder.UI.ViewModel
