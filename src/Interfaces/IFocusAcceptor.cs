/*
 * Lets code ask a component to accept focus through one method.
 */
namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IFocusAcceptor
    {
        void AcceptFocus();
    }
}
