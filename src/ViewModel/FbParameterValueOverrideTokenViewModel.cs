/*
 * Holds the editable state of a parameter value override token for the UI: an override id and an
 * override value, each with a flag marking it as literal. GetValuesFrom and SetValuesTo copy these
 * four fields between this view model and a model IFbParameterValueOverrideToken after the base
 * FbTokenViewModel has copied its shared state. Each setter raises a change notification only when
 * the value really changes, with strings compared ordinally.
 */
using System;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
	public class FbParameterValueOverrideTokenViewModel : FbTokenViewModel, IFbParameterValueOverrideTokenViewModel
	{
		private string _overrideId;
		private bool _isOverrideIdLiteral;
		private string _overrideValue;
		private bool _isOverrideValueLiteral;

		// override ID
		public string OverrideId
		{
			get
			{
				return _overrideId;
			}
			set
			{
				if (String.Equals(_overrideId, value, StringComparison.Ordinal))
					return;
				_overrideId = value;
				OnPropertyChanged("OverrideId");
			}
		}

		public bool IsOverrideIdLiteral
		{
			get
			{
				return _isOverrideIdLiteral;
			}
			set
			{
				if (_isOverrideIdLiteral == value)
					return;
				_isOverrideIdLiteral = value;
				OnPropertyChanged("IsOverrideIdLiteral");
			}
		}

		// override value
		public string OverrideValue
		{
			get
			{
				return _overrideValue;
			}
			set
			{
				if (String.Equals(_overrideValue, value, StringComparison.Ordinal))
					return;
				_overrideValue = value;
				OnPropertyChanged("OverrideValue");
			}
		}

		public bool IsOverrideValueLiteral
		{
			get
			{
				return _isOverrideValueLiteral;
			}
			set
			{
				if (_isOverrideValueLiteral == value)
					return;
				_isOverrideValueLiteral = value;
				OnPropertyChanged("IsOverrideValueLiteral");
			}
		}

		public IFbParameterValueTokenViewModel ParameterValueToken
		{
			get
			{
				// Null when there is no parent or the parent is not a parameter value token view
				// model; the as cast never throws.
				return Parent as IFbParameterValueTokenViewModel;
			}
		}

		public override void GetValuesFrom(IFbToken fbToken)
		{
			if (fbToken == null)
				throw new ArgumentNullException("fbToken");

			// Any token not implementing IFbParameterValueOverrideToken is rejected with an
			// ArgumentException naming both types, before any state is copied.
			IFbParameterValueOverrideToken fbParameterValueOverrideToken = fbToken as IFbParameterValueOverrideToken;
			if (fbParameterValueOverrideToken == null)
				throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

			// The base call runs first, so the common token state is in place before the override
			// fields change and raise their notifications.
			base.GetValuesFrom(fbParameterValueOverrideToken);

			OverrideId = fbParameterValueOverrideToken.OverrideId;
			IsOverrideIdLiteral = fbParameterValueOverrideToken.IsOverrideIdLiteral;
			OverrideValue = fbParameterValueOverrideToken.OverrideValue;
			IsOverrideValueLiteral = fbParameterValueOverrideToken.IsOverrideValueLiteral;
		}

		public override void SetValuesTo(IFbToken fbToken)
		{
			if (fbToken == null)
				throw new ArgumentNullException("fbToken");

			IFbParameterValueOverrideToken fbParameterValueOverrideToken = fbToken as IFbParameterValueOverrideToken;
			if (fbParameterValueOverrideToken == null)
				throw new ArgumentException(String.Format("Token is of the wrong type: {0} in {1}", 
					fbToken.GetType().Name, GetType().Name), "fbToken");

			// Writing back keeps the same order: base fields first, then the four override fields.
			base.SetValuesTo(fbParameterValueOverrideToken);
			fbParameterValueOverrideToken.OverrideId = OverrideId;
			fbParameterValueOverrideToken.IsOverrideIdLiteral = IsOverrideIdLiteral;
			fbParameterValueOverrideToken.OverrideValue = OverrideValue;
			fbParameterValueOverrideToken.IsOverrideValueLiteral = IsOverrideValueLiteral;
		}
	}
}
