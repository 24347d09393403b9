/*
 * Adds a type check to the text token copy: both directions reject any token not implementing
 * IFbTextBlockToken, then leave all copying to FbTextTokenViewModel.
 */
using System;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
	public class FbTextBlockTokenViewModel : FbTextTokenViewModel, IFbTextBlockTokenViewModel
	{
		public override void GetValuesFrom(IFbToken fbToken)
		{
			if (fbToken == null)
				throw new ArgumentNullException("fbToken");

			IFbTextBlockToken fbTextBlockToken = fbToken as IFbTextBlockToken;
			if (fbTextBlockToken == null)
				throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

			// Nothing beyond the base state is copied; the check only guarantees the model is a
			// text block token.
			base.GetValuesFrom(fbToken);
		}

		public override void SetValuesTo(IFbToken fbToken)
		{
			if (fbToken == null)
				throw new ArgumentNullException("fbToken");

			IFbTextBlockToken fbTextBlockToken = fbToken as IFbTextBlockToken;
			if (fbTextBlockToken == null)
				throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

			base.SetValuesTo(fbToken);
		}
	}
}
