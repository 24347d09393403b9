/*
 * Moves editing backwards. If no trailing empty function is removed first, it selects the previous
 * selectable sibling, or else the parent's previous sibling. It then descends into a parameter's
 * last value or a function's last parameter and edits through EditTokenValue. If that edit yields
 * no edit token, one more preceding sibling is tried.
 */
using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Parsers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	public class EditPrecedingSibling : BaseUserActionProcessor
	{
		[Dependency]
		public EditTokenValue EditTokenValue { get; set; }

		public override void UpdateContext(IUserActionContext context)
		{
            Logger.GetLogger(this).Info("EditPrecedingSibling");
			// When the helper removes a trailing empty function, that removal is the whole action
			// and selection does not move.
			if (Helper.RemoveTrailingEmptyFunction(context, context.TokenHierarchy))
			{
				return;
			}

			if (context.SelectedToken != null)
			{
				// if selected token find sibling that is selectable
				var token = context.SelectedToken.GetSelectable(FbTokenDirectionEnum.PreviousSibling);

				// if no selectable siblings search the siblings of the parent
				if (token == null)
				{
					token = context.SelectedToken.Parent.GetSelectable(FbTokenDirectionEnum.PreviousSibling);
				}

				if (token != null)
				{
					context.DoSelectToken(token);

					if (context.SelectedToken is IFbParameterToken p && p.IsSupportsMultiValue)
					{
                        // With more than one filled value, the last filled one is chosen; for
                        // example, values a, b and an empty one select b. With one or no filled
                        // values, an optional parameter selects its last value, even an empty one.
                        if (p.Values.Count(v => v.HasContent) > 1)
                        {
                            context.DoSelectToken(p.Values.Last(v => v.HasContent));
                        }
                        else if (p.Values.Any() && !p.IsMandatory)
                        {
                            context.DoSelectToken(p.Values.Last());
                        }
                        else if (context.SelectedToken is IFbFunctionToken f && f.Parameters.Any())
                        {
                            context.DoSelectToken(f.Parameters.Last());
                        }
                    }
					else if (context.SelectedToken is IFbParameterToken p2 && p2.Values.Any() && !p2.IsMandatory)
					{
						// An optional single-value parameter is entered at its last value, while a
						// mandatory one stays selected as a whole.
						context.DoSelectToken(p2.Values.Last());
                    }
					else if (context.SelectedToken is IFbFunctionToken f && f.Parameters.Any())
					{
						context.DoSelectToken(f.Parameters.Last());
					}

					EditTokenValue.UpdateContext(context);
                    // Only one retry is made; if that sibling also yields no edit token, the
                    // selection stays on it.
                    if (context.TokenHierarchy.GetIsEditFbToken() == null && context.SelectedToken.GetSelectable(FbTokenDirectionEnum.PreviousSibling) is { } searchAgain)
                    {
                        context.DoSelectToken(searchAgain);
                        EditTokenValue.UpdateContext(context);
                    }
                }
            }
        }
    }
}
