using System;
using System.Globalization;
using Talrotro.FunctionBuilder.Common.Enumerations;

namespace Talrotro.FunctionBuilder.ValueService
{
    /// <summary>A field's current value as the data server sent it ("N.A" when it has none).</summary>
    public class FieldMnemonicValue
    {
        public string FieldMnemonic { get; set; }

        public string FieldValue { get; set; }

        /// <summary>The value as a user would type it for a field of that type: dates as yyyyMMdd, the rest unchanged.</summary>
        public string GetConvertedFieldValue(FieldDataTypeEnum fieldDataType)
        {
            return fieldDataType == FieldDataTypeEnum.Date && DateTime.TryParse(FieldValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                : FieldValue;
        }
    }
}
