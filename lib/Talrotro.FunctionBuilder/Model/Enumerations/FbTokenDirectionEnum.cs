/*
 * Directions for IFbToken.GetSelectable: Down enters the parts, the rest move among peers.
 */
namespace Talrotro.FunctionBuilder.Model.Enumerations
{
    public enum FbTokenDirectionEnum
    {
        Down,
        FirstSibling,
        LastSibling,
        Left,
        LEFT,
        Next,
        NextSibling,
        PreviousSibling,
        Right
    }
}
