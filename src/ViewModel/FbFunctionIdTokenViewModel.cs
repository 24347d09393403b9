/*
 * Narrows the base text token copy to function identifier tokens: both directions reject a null
 * token with ArgumentNullException and any other token type with ArgumentException, then defer to
 * FbTextTokenViewModel.
 */
using System;

using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class FbFunctionIdTokenViewModel : FbTextTokenViewModel, IFbFunctionIdTokenViewModel
    {
        #region Method

        public override void GetValuesFrom(IFbToken fbToken)
        {
            if (fbToken == null) { throw new ArgumentNullException("fbToken"); }
            // The message names the token's runtime type and this view model's type, so the
            // mismatch can be traced from the exception alone.
            if (!(fbToken is IFbFunctionIdToken)) { throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, this.GetType().Name), "fbToken"); }

            base.GetValuesFrom(fbToken);
        }

        public override void SetValuesTo(IFbToken fbToken)
        {
            if (fbToken == null) { throw new ArgumentNullException("fbToken"); }
            if (!(fbToken is IFbFunctionIdToken)) { throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, this.GetType().Name), "fbToken"); }

            base.SetValuesTo(fbToken);
        }
        #endregion Method
    }
}
