namespace Talrotro.FunctionBuilder.Common.Text
{
    public enum TextDecorationEnum
    {
        Bold,
        Hyperlink,
        Underline
    }
}
