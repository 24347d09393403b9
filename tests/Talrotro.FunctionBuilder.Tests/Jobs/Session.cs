using System;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;
using Xunit;

// The builder keeps some state in statics (behaviour caches, the terminal flag, the preferences folder):
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    /// <summary>
    /// A builder with the classes the start registers, driven from the analyzer on, the way
    /// UserActionManager drives it. Under Mono no object can implement IHost (its members name WPF
    /// types) and the main view model can't load, so the session stands where those two stand: it
    /// hands the manager's route a hierarchy and applies the context's autocomplete actions.
    /// </summary>
    public class Session
    {
        internal static readonly MethodInfo UpdateUserActionContext =
            typeof(UserActionManager).GetMethod("UpdateUserActionContext", BindingFlags.NonPublic | BindingFlags.Instance);

        public Session(string formula = null)
        {
            FunctionBuilderStart.Register(Container, null);
            Resolve<IModelMetadataHelper>().HostingApp = HostingAppEnum.Excel;
            if (formula == null)
            {
                Hierarchy = FbTokenHierarchy.CreateInitializedHierarchyWithFunctionToken();
                var functionIdToken = Hierarchy.GetFirstFbFunctionToken().FunctionIdToken;
                Hierarchy.Select(functionIdToken);
                functionIdToken.IsEdit = true;
            }
            else
            {
                Hierarchy = Resolve<IExpressionParser>().Parse(formula);
            }
        }

        public IUnityContainer Container { get; } = new UnityContainer();
        public IFbTokenHierarchy Hierarchy { get; private set; }
        public UserActionContext Context { get; private set; }
        public string Formula => Resolve<IExpressionFormatter>().FormatAsExcelExpression(Hierarchy);

        public T Resolve<T>() => Container.Resolve<T>();

        public UserActionContext Act(UserActionEnum action, string text = null)
        {
            return Act(new UserActionData { UserAction = action, Text = text });
        }

        /// <summary>
        /// An action on a token's element: the token is the originating one, marked as the manager
        /// marks the token of the view model that sent it.
        /// </summary>
        public UserActionContext On(IFbToken token, UserActionEnum action, string text = null)
        {
            return Act(new UserActionData { UserAction = action, Text = text }, token);
        }

        public UserActionContext Act(UserActionData userActionData, IFbToken originatingToken = null)
        {
            Hierarchy.UnmarkAll();
            if (originatingToken != null)
            {
                originatingToken.IsMarked = true;
            }
            var autocomplete = Resolve<IAutocomplete>();
            var autocompleteContext = new AutocompleteContext();
            autocomplete.SetPropertiesInAutocompleteContext(autocompleteContext);
            var isOkButtonEnabled = Context?.IsSaveEnabled ?? false;
            Context = Resolve<IUserActionAnalyzer>().CreateUserActionContext(Hierarchy, userActionData, null, autocompleteContext, false);
            // The view model takes the OK button's state from the last context; the manager hands it on.
            Context.IsSaveEnabled = isOkButtonEnabled;
            if (userActionData.Text != null && Context.EditToken is IFbTextToken textToken)
            {
                textToken.Text = userActionData.Text;
            }
            UpdateUserActionContext.Invoke(Resolve<UserActionManager>(), new object[] { Context });
            autocomplete.DoAutocompleteActions(Context);
            Hierarchy = Context.TokenHierarchy;
            Hierarchy.UnmarkAll();
            return Context;
        }

        public IFbParameterToken Parameter(string id) => Hierarchy.GetTokensOfType<IFbParameterToken>().First(p => p.ParameterId == id);

        public string EditText => Hierarchy.GetIsEditFbToken()?.Text;

        /// <summary>Runs the dispatcher until the condition holds or the time is up.</summary>
        public static void Pump(Func<bool> until, int milliseconds = 10000)
        {
            var frame = new DispatcherFrame();
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            var poll = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Background,
                (o, e) => frame.Continue = !until() && DateTime.UtcNow < deadline, Dispatcher.CurrentDispatcher);
            poll.Start();
            Dispatcher.PushFrame(frame);
            poll.Stop();
        }
    }
}
