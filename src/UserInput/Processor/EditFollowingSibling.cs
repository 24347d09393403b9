/*
 * Two processors move editing forward. EditFollowingSibling selects and edits the next selectable
 * sibling, tries one more sibling when no edit token results, and from an empty or literal value
 * steps out to the parameter's next sibling. EditOrCreateFollowingSibling runs it first and, if
 * the selection did not move, may retry from the parameter or fall back to
 * CreateAndEditFollowingSibling.
 */
using System.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	public class EditOrCreateFollowingSibling : BaseUserActionProcessor
	{
		[Dependency]
		public EditFollowingSibling EditFollowingSibling { get; set; }
		[Dependency]
		public CreateAndEditFollowingSibling CreateAndEditFollowingSibling { get; set; }

		public override void UpdateContext(IUserActionContext context)
		{
			LogAndDebugWrite("EditOrCreateFollowingSibling(V30)");
			if (context.SelectedToken != null)
			{
				var p = context.SelectedToken as IFbParameterToken;
				// When the last parameter is optional and has no id, selection moves up to the
				// function token, so the following sibling is searched at function level.
				if (p != null && p == context.FunctionToken.Parameters.Last() && !p.IsMandatory && string.IsNullOrWhiteSpace(p.ParameterId))
				{
					context.DoSelectToken(context.FunctionToken);
				}
                IFbToken prevContextToken = context.SelectedToken;
				EditFollowingSibling.UpdateContext(context);
                // An unchanged selection means EditFollowingSibling found nothing, and only then
                // do the fallbacks below run.
                if (context.TokenHierarchy.GetSelectedFbToken() == prevContextToken)
                {
                    if (prevContextToken is IFbParameterValueToken vt && vt.Parameter.IsSupportsMultiValue && !vt.Parameter.IsSupportsPlaceholderValues)
                    {
                        // While a multi-value parameter without placeholders still has an empty
                        // value and a following sibling, no new value is created.
                        if (vt.Parameter.Values.Any(v => !v.HasContent) && vt.Parameter.GetSelectable(FbTokenDirectionEnum.NextSibling) != null) return;
                        // If any value is a literal reference, the search restarts from the
                        // parameter itself. Reaching its next sibling ends here; otherwise a new
                        // sibling is created.
                        if (vt.Parameter.Values.Any(v => v.IsValueLiteral))
                        {
                            context.DoSelectToken(vt.Parameter);
                            EditFollowingSibling.UpdateContext(context);
                            if (context.TokenHierarchy.GetSelectedFbToken() != vt.Parameter) return;
                        }
                    }
                    CreateAndEditFollowingSibling.UpdateContext(context);
                }
            }
		}
	}

	public class EditFollowingSibling : BaseUserActionProcessor
	{
		[Dependency]
		public EditTokenValue EditTokenValue { get; set; }

        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("EditFollowingSibling(V30)");

            if (context.SelectedToken != null)
            {
                var token = context.SelectedToken.GetSelectable(FbTokenDirectionEnum.NextSibling);
                if (token != null)
                {
                    context.DoSelectToken(token);
                    EditTokenValue.UpdateContext(context);
                    // If editing the chosen token yields no edit token, exactly one further
                    // sibling is tried.
                    if (context.TokenHierarchy.GetIsEditFbToken() == null && context.SelectedToken.GetSelectable(FbTokenDirectionEnum.NextSibling) is { } searchAgain)
                    {
                        context.DoSelectToken(searchAgain);
                        EditTokenValue.UpdateContext(context);
                    }
                }
                else if (context.SelectedToken is IFbParameterValueToken pv && ((pv.Parameter.IsSupportsMultiValue && (!pv.HasContent || pv.IsValueLiteral)) ||
                                                                                (!pv.Parameter.IsSupportsMultiValue && !pv.Parameter.IsMandatory && !pv.HasContent))
                    && pv.Parameter.GetSelectable(FbTokenDirectionEnum.NextSibling) is { } nextSibling)
                {
                    // Reached from a value with no next sibling that is either an empty or literal
                    // entry of a multi-value parameter, or an empty value of an optional
                    // single-value parameter. An optional next parameter is entered at its id
                    // token, and a mandatory multi-value one with values at its first value.
                    if (nextSibling is IFbParameterToken nextSiblingParameter)
                    {
                        if (!nextSiblingParameter.IsMandatory)
                        {
                            nextSibling = nextSiblingParameter.ParameterIdToken;
                        }
                        else if (nextSiblingParameter.IsSupportsMultiValue && nextSiblingParameter.Values.Any())
                        {
                            nextSibling = nextSiblingParameter.Values.First();
                        }
                    }

                    context.DoSelectToken(nextSibling);
                    EditTokenValue.UpdateContext(context);
                }
            }
            // CustomTokenProcessor reads OptionalParameterId when a selected parameter's own id is
            // null.
            if (context.SelectedToken is IFbParameterToken parameterToken && !parameterToken.IsMandatory)
            {
                context.OptionalParameterId = parameterToken.ParameterId;
            }
        }

	}
}
