/*
 * Describes one selectable date item with a label, and optionally a character and a maximum value.
 * The constructors chain, so each longer overload runs the shorter one first and then fills its
 * extra field.
 */
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Data {
    public class DateSelectionPoint {
        public DateSelectionPoint(DateSelectionItemEnum dateSelectionItem, string description, char c, double maxValue) : this(dateSelectionItem, description, c) {
            MaxValue = maxValue;
        }

        public DateSelectionPoint(DateSelectionItemEnum dateSelectionItem, string description, char c) : this(dateSelectionItem, description) {
            Char = c;
        }

        /// <summary>
        /// Built through this overload alone, Char stays '\0' and MaxValue stays 0.
        /// </summary>
        public DateSelectionPoint(DateSelectionItemEnum dateSelectionItem, string description) {
            DateSelectionItem = dateSelectionItem;
            Description = description;
        }

        public DateSelectionItemEnum DateSelectionItem { get; set; }
        public string Description { get; set; }
        public char Char { get; set; }
        public double MaxValue { get; set; }
    }
}
