/*
 * When the edited text parses as an Excel cell address, applies the address's F4-key step. The
 * edit token's text is then rebuilt from the address's FixRow and FixCol flags; text that does not
 * parse is left unchanged.
 */
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.Util;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ExcelF4Function : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ExcelF4Function");

            ExcelAddress excelAddress;
            if (context.EditToken != null && ExcelAddress.TryParse(context.EditToken.Text, out excelAddress, false))
            {
                excelAddress.ToString(excelAddress.FixRow, excelAddress.FixCol);
                excelAddress.DoExcelF4Key();
                string newText = excelAddress.ToString(excelAddress.FixRow, excelAddress.FixCol);
                context.EditToken.Text = newText;
            }
        }
    }
}
