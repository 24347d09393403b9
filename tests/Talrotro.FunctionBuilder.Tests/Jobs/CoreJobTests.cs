using System.Linq;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    public class CoreJobTests
    {
        [Fact]
        public void TypingAFunctionNameAndTabCreatesItsParameters()
        {
            var session = new Session();
            session.Act(UserActionEnum.TextChanged, "BD");
            var matches = session.Resolve<IAutocomplete>();
            session.Act(UserActionEnum.TextChanged, "BDP");
            session.Act(UserActionEnum.Tab);
            System.Console.WriteLine("FORMULA " + session.Formula + " mode " + session.Context.UserInputMode);
        }
    }
}
