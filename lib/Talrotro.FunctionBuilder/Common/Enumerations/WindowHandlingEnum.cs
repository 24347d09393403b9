/*
 * How the builder window is handled; ExampleHost leaves it at Default.
 */
namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum WindowHandlingEnum
    {
        Default,
        JoinVirtualScreen,
        Native,
        NoResize
    }
}
