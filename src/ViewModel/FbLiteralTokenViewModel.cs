using System;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>
    /// Wraps the data and functionality of <see cref="IFbLiteralToken"/> objects for use in the UI.
    /// </summary>
	public class FbLiteralTokenViewModel : FbTokenViewModel, IFbLiteralTokenViewModel
	{
		private FbLiteralTokenValueEnum _literalTokenValue;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FbLiteralTokenViewModel"/> class.
		/// </summary>
		public FbLiteralTokenViewModel()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the text of this object.
		/// </summary>
		public string Text
		{
			get
			{
				return GetTokenString(this.LiteralTokenValue);
			}
			// The setter never stores a value, because Text is always computed from
			// LiteralTokenValue. It only raises change notification when the given value differs.
			set
			{
				if (string.Equals(this.Text, value, StringComparison.Ordinal))
				{
					return;
				}
				
				this.OnPropertyChanged("Text");
			}
		}

		/// <summary>
		/// True if one or more attributes of this token is not the default, otherwise false.
		/// </summary>
		public override bool HasContent
		{
			// Empty literal text counts as no content.
			get { return !string.IsNullOrEmpty(this.Text); }
		}

        /// <summary>
        /// The type of literal the token represents.
        /// </summary>
        public FbLiteralTokenValueEnum LiteralTokenValue
        {
            get
            {
                return _literalTokenValue;
            }
            set
            {
                if (_literalTokenValue == value)
                {
                    return;
                }

                _literalTokenValue = value;
                // Text depends on LiteralTokenValue, so both notifications are raised.
                this.OnPropertyChanged("Text");
                OnPropertyChanged("LiteralTokenValue");
            }
        }
        
        #endregion
        
        #region Methods

        public override void GetValuesFrom(IFbToken fbToken)
		{
			if (fbToken == null)
			{
				throw new ArgumentNullException("fbToken");
			}

			var point = fbToken as IFbLiteralToken;
			if (point == null)
			{
				throw new ArgumentException(
					string.Format(
						"Token is of the wrong type: {0} in {1}",
						fbToken.GetType().Name,
						this.GetType().Name),
					"fbToken");
			}

			// The type is checked before the base copy, so an unsuitable token throws before any
			// state changes.
			base.GetValuesFrom(fbToken);

			this.LiteralTokenValue = point.LiteralTokenValue;
		}

		public override void SetValuesTo(IFbToken fbToken)
		{
			if (fbToken == null)
			{
				throw new ArgumentNullException("fbToken");
			}

			var point = fbToken as IFbLiteralToken;
			if (!(fbToken is IFbLiteralToken))
			{
				throw new ArgumentException(
					string.Format(
						"Token is of the wrong type: {0} in {1}",
						fbToken.GetType().Name,
						this.GetType().Name),
					"fbToken");
			}

			// The base values are written before the literal value, only after the type check has
			// passed.
			base.SetValuesTo(fbToken);

			point.LiteralTokenValue = this.LiteralTokenValue;
		}
        
        /// <summary>
        /// Builds the appropriate formatted string representation of a token for <see cref="Text" />.
        /// </summary>
        /// <param name="tokenValueEnum">The token value enumeration.</param>
        /// <returns>string.</returns>
        private string GetTokenString(FbLiteralTokenValueEnum tokenValueEnum)
        {
            var universeFunction = this.NavigateForUniverseFunction();

            // The dictionary indexer throws KeyNotFoundException for a value that has no defined
            // string.
            string tokenText = LiteralTokenStringDefinitions.LiteralTokenStrings[this.LiteralTokenValue];
            
            if (universeFunction == null)
            {
                return tokenText;
            }

            if (universeFunction.UniverseFunction == FbUniverseFunctionEnum.None)
            {
                return tokenText;
            }

            // Inside a universe function parameter, a single quote turns into "name('" after its
            // own text, and a close parenthesis gains "')" in front of it. The function name is
            // the enum name in lower case.
            var openUfunc = tokenValueEnum == FbLiteralTokenValueEnum.SingleQuote ? universeFunction.UniverseFunction.ToString().ToLower() + "('" : string.Empty;
            var closeUfunc = tokenValueEnum == FbLiteralTokenValueEnum.CloseParenthesis ? "')" : string.Empty;

            return closeUfunc + tokenText + openUfunc;
        }
        
        /// <summary>
        /// The third part of the parent parameter token holds the value, and that value carries the
        /// universe function. It returns null when there is no such parent, when there are fewer
        /// than three parts, or when the part is of another type.
        /// </summary>
        private IFbParameterValueTokenViewModel NavigateForUniverseFunction()
        {
            var currentCriterion = this.Parent as IFbParameterTokenViewModel;
            if (currentCriterion == null)
            {
                return null;
            }

            if (currentCriterion.Parts.Count < 3)
            {
                return null;
            }
            
            return currentCriterion.Parts[2] as IFbParameterValueTokenViewModel;
        }

        #endregion
    }
}
