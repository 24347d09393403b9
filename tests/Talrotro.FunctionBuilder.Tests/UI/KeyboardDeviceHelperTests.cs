using System.Windows.Input;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Helpers;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.UI
{
    public class KeyboardDeviceHelperTests
    {
        [Theory]
        [InlineData(ModifierKeys.None, KeyChordPartEnum.None)]
        [InlineData(ModifierKeys.Windows, KeyChordPartEnum.None)]
        [InlineData(ModifierKeys.Shift, KeyChordPartEnum.Shift)]
        [InlineData(ModifierKeys.Control, KeyChordPartEnum.Ctrl)]
        [InlineData(ModifierKeys.Alt, KeyChordPartEnum.Alt)]
        [InlineData(ModifierKeys.Control | ModifierKeys.Shift, KeyChordPartEnum.Ctrl | KeyChordPartEnum.Shift)]
        [InlineData(ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Windows,
            KeyChordPartEnum.Alt | KeyChordPartEnum.Ctrl | KeyChordPartEnum.Shift)]
        public void ChordIsNoneOnlyWithoutShiftCtrlOrAltElseTheHeldOnes(ModifierKeys modifiers, KeyChordPartEnum expected)
        {
            Assert.Equal(expected, KeyboardDeviceHelper.GetKeyChordPartsFromModifiers(modifiers));
        }
    }
}
