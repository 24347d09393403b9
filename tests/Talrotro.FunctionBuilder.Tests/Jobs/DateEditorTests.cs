/*
 * Drives the date editors of a function's date parameters through a Session. Double-clicking a
 * parameter value opens its list, and typing a key and pressing Tab either picks a quick date or
 * opens an editor panel. The panel's Ok or Tab then writes its TextResult into the formula. Other
 * tests build the panels directly, Reset them, change their editors' properties and read
 * TextResult to check the text each kind of date produces: relative offsets, fiscal and calendar
 * periods, deltas and BQR windows.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    public class DateEditorTests
    {
        /// <summary>
        /// A BDH formula whose start and end dates are empty strings, so StartDate still has a
        /// value to double-click.
        /// </summary>
        private const string Bdh = "=BDH(\"IBM US Equity\",\"PX_LAST\",\"\",\"\")";

        /// <summary>
        /// Matches the short date text the panels are expected to give under the current culture,
        /// so the asserts hold in any culture.
        /// </summary>
        private static string Short(DateTime date) => date.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern);

        /// <summary>Double-clicks the value of the parameter, which puts it in edit with its list.</summary>
        private static Session Editing(string formula, string parameterId)
        {
            var s = new Session(formula);
            // Takes the first value of the parameter whose id matches, in the formula's first
            // function.
            var value = s.Hierarchy.GetFirstFbFunctionToken().Parameters.First(p => p.ParameterId == parameterId).Values.First();
            s.On(value, UserActionEnum.DoubleClick);
            return s;
        }

        /// <summary>Types the key of a list item and accepts it with Tab.</summary>
        private static T Choose<T>(Session s, string key)
        {
            s.Act(UserActionEnum.TextChanged, key);
            s.Act(UserActionEnum.Tab);
            // After Tab, the controller's display is the panel or editor the key opened. The casts
            // throw if the key opened a different kind of display.
            return (T)((AutocompleteControllerViewModel)s.Resolve<IAutocomplete>()).AutocompleteDisplay;
        }

        private static T Reset<T>(T panel) where T : BaseDateEntryControlViewModel
        {
            // Reset with an empty context puts the panel in its default state. The pump then gives
            // the current dispatcher 200 ms before TextResult is read.
            panel.Reset(new UserActionContext());
            Session.Pump(() => false, 200);
            return panel;
        }

        [Theory]
        [InlineData("Today")]
        [InlineData("Yesterday")]
        [InlineData("Start of last month")]
        [InlineData("Start of last year")]
        public void QuickPicksWriteTheirDate(string key)
        {
            var now = DateTime.Now;
            // In March, the start of last month is the 1st of February. In January, AddMonths(-1)
            // lands in December of the year before, which is why the year and the month both come
            // from the shifted date.
            var expected = key == "Today" ? now
                : key == "Yesterday" ? now.AddDays(-1)
                : key == "Start of last month" ? new DateTime(now.AddMonths(-1).Year, now.AddMonths(-1).Month, 1)
                : new DateTime(now.Year - 1, 1, 1);
            var s = Editing(Bdh, "StartDate");

            s.Act(UserActionEnum.TextChanged, key);
            s.Act(UserActionEnum.Tab);

            // The builder rewrites the formula with ", " between its arguments and puts the picked
            // date in as short date text.
            Assert.Equal($"=BDH(\"IBM US Equity\", \"PX_LAST\", \"{expected.ToShortDateString()}\", \"\")", s.Formula);
        }

        [Fact]
        public void ATypedDateThatNamesNoQuickPickIsKept()
        {
            var s = Editing(Bdh, "StartDate");

            // Text that matches no quick pick key is written into the formula as typed.
            s.Act(UserActionEnum.TextChanged, "1/2/2020");
            s.Act(UserActionEnum.Tab);

            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST\", \"1/2/2020\", \"\")", s.Formula);
        }

        [Theory]
        [InlineData("Pick a date")]
        [InlineData("Type a date")]
        [InlineData("Calendar or fiscal period")]
        [InlineData("Relative to today")]
        [InlineData("Relative to the end date")]
        [InlineData("Step from a date")]
        public void EachDateEditorWritesTheTextItBuilt(string key)
        {
            var s = Editing(Bdh, "StartDate");
            var panel = Choose<BaseDateEntryControlViewModel>(s, key);
            // The panel is read only after a pump. Every listed panel starts with a non-empty
            // result and Ok enabled.
            Session.Pump(() => false, 200);
            Assert.True(panel.IsOkEnabled);
            Assert.NotEmpty(panel.TextResult);

            // The panel's Ok publishes AutocompleteSelect.
            s.Act(UserActionEnum.AutocompleteSelect);

            Assert.Equal($"=BDH(\"IBM US Equity\", \"PX_LAST\", \"{panel.TextResult}\", \"\")", s.Formula);
        }

        [Fact]
        public void BqrWindowEditorWritesItsWindow()
        {
            // BQR's DateOffset parameter offers a window editor rather than a date panel.
            var s = Editing("=BQR(\"IBM US Equity\",\"PX_LAST\",\"\")", "DateOffset");
            var editor = Choose<BqrWindowEditorViewModel>(s, "Choose a window");
            editor.WindowNumber = 5;
            // A count of 5 with the Days unit is written as "5d": the count followed by the unit's
            // letter.
            editor.WindowIdentifierSelectedItem = editor.WindowIdentifierItems.First(i => i.Item2 == "Days");

            // Return in the editor's view sends Tab.
            s.Act(UserActionEnum.Tab);

            Assert.Equal("=BQR(\"IBM US Equity\", \"PX_LAST\", \"5d\")", s.Formula);
        }

        [Fact]
        public void AnInvalidTypedDateDisablesOkAndWritesNothing()
        {
            var s = Editing(Bdh, "StartDate");
            var panel = Choose<TypeADateViewModel>(s, "Type a date");
            var editor = (TypeADateEditorViewModel)panel.DateEditorViewModel;

            // A bare eight-digit text is read as year, month and day, and is shown in the
            // culture's short pattern.
            editor.UserDateText = "20240315";
            Assert.Equal(Short(new DateTime(2024, 3, 15)), panel.TextResult);
            Assert.True(panel.IsOkEnabled);
            // An hour past the day's last names no time of that day.
            editor.UserTimeText = "25:00";
            Assert.False(panel.IsOkEnabled);

            // February has no 30th, so the date is invalid, Ok turns off and TextResult is
            // emptied. AutocompleteSelect then leaves the typed key "Type a date" in the formula
            // rather than any date.
            editor.UserDateText = "2024-02-30";
            Assert.False(editor.IsUserDateTextValid);
            Assert.False(panel.IsOkEnabled);
            Assert.Equal(string.Empty, panel.TextResult);
            s.Act(UserActionEnum.AutocompleteSelect);
            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST\", \"Type a date\", \"\")", s.Formula);
        }

        [Fact]
        public void RelativeOffsetsAreSignNumberKindAndUnit()
        {
            // A fresh start-date-relative panel reads SD+1FY: the start date, a sign, a count of
            // 1, the kind letter F and the unit letter Y.
            var panel = Reset(new DateRelativeToStartDateViewModel());
            var relative = panel.RelativeDateViewModel;
            Assert.Equal("SD+1FY", panel.TextResult);

            // Actual and Calendar offer days to years, Actual keeping the unit; Fiscal goes back to years.
            relative.Selection1SelectedItem = relative.Selection1Items.First(i => i.DateSelectionItem == DateSelectionItemEnum.Back);
            // Choosing Back changes only the kind letter, from F to A, and the year unit stays.
            Assert.Equal("SD+1AY", panel.TextResult);
            relative.Selection2SelectedItem = relative.Selection2Items.First(i => i.DateSelectionItem == DateSelectionItemEnum.Day);
            // The sign comes from the number, so -10 with the Day unit gives SD-10AD.
            relative.NumberOf = -10;
            Assert.Equal("SD-10AD", panel.TextResult);
            relative.Selection1SelectedItem = relative.Selection1Items.First(i => i.DateSelectionItem == DateSelectionItemEnum.Calendar);
            Assert.Equal("SD-10CD", panel.TextResult);
            relative.Selection1SelectedItem = relative.Selection1Items.First(i => i.DateSelectionItem == DateSelectionItemEnum.Fiscal);
            Assert.Equal("SD-10FY", panel.TextResult);

            // Elsewhere the offset is optional: it joins the date only while Relative is on.
            var typed = Reset(new TypeADateViewModel());
            // The typed panel's default text is kept so that the offset can be checked as an
            // append: turning Relative on adds the default -1FY, and turning it off removes it
            // again.
            var date = typed.TextResult;
            typed.IsRelative = true;
            Assert.Equal(date + "-1FY", typed.TextResult);
            typed.IsRelative = false;
            Assert.Equal(date, typed.TextResult);
        }

        [Fact]
        public void FiscalAndCalendarPeriodsNameKindUnitNumberAndYear()
        {
            var panel = Reset(new CalendarOrFiscalPeriodViewModel());
            var editor = (CalendarOrFiscalPeriodDateEditorViewModel)panel.DateEditorViewModel;
            // A new period panel defaults to fiscal years of the current year.
            Assert.Equal($"FY {DateTime.Now.Year}", panel.TextResult);

            editor.Year = 2024;
            editor.Selection2SelectedItem = editor.Selection2Items.First(i => i.DateSelectionItem == DateSelectionItemEnum.Quarter);
            editor.NumberInYear = 2;
            // Changing the unit to Quarter put the year back to the current one, so the 2024 set
            // before it is lost. Quarter 2 gives FQ2, and quarters go up to 4.
            Assert.Equal($"FQ2 {DateTime.Now.Year}", panel.TextResult);
            Assert.Equal(4, editor.NumberInYearMaximumValue);

            editor.Year = 2024;
            // The year set just before survives the switch to Calendar, which changes only the
            // kind letter, from F to C.
            editor.Selection1SelectedItem = editor.Selection1Items.First(i => i.DateSelectionItem == DateSelectionItemEnum.Calendar);
            Assert.Equal("CQ2 2024", panel.TextResult);

            // A half-year has no fourth: the number keeps within the kind's.
            editor.NumberInYear = 4;
            editor.Selection2SelectedItem = editor.Selection2Items.First(i => i.DateSelectionItem == DateSelectionItemEnum.SemiAnnualPeriod);
            // The year is set again because changing the unit resets it, as the quarter case
            // showed.
            editor.Year = 2024;
            Assert.Equal("CS2 2024", panel.TextResult);
        }

        [Fact]
        public void DeltaDatesStepBackByTheChosenUnit()
        {
            var panel = Reset(new DeltaDateViewModel());
            var editor = (DeltaDateEditorViewModel)panel.DateEditorViewModel;
            // The delta panel starts one month back from now.
            Assert.Equal(Short(DateTime.Now.AddMonths(-1)), panel.TextResult);

            editor.Delta = 2;
            editor.DeltaType = DeltaDateTypeEnum.Weeks;
            // Two weeks back is 2 × 7 = 14 days before now.
            Assert.Equal(Short(DateTime.Now.AddDays(-14)), panel.TextResult);
        }

        /// <summary>
        /// Each pair is a window text read by Reset and the text the editor gives back. A signed
        /// count is kept, a leading zero is dropped, and an unknown unit letter gives 1min.
        /// </summary>
        [Theory]
        [InlineData("-3w", "-3w")]
        [InlineData("07d", "7d")]
        [InlineData("10x", "1min")]
        public void BqrWindowTextIsReadBackAsCountAndUnit(string text, string expected)
        {
            var editor = new BqrWindowEditorViewModel();
            // The text to read arrives as the user action data of the context passed to Reset.
            editor.Reset(new UserActionContext { UserActionData = new UserActionData { Text = text } });
            Assert.Equal(expected, editor.AutocompleteText);
        }
    }
}
