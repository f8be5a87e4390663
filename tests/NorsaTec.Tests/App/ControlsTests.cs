using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ObvaTo.NorsaTec;
using ObvaTo.VelneLin.Services;
using Xamarin.Forms;
using Xunit;

namespace NorsaTec.Tests.App
{
    /// <summary>
    /// The rules of the app's shared controls that the screens rest on: what the user types reaches
    /// the bound view model formatted, sums are shown in the bank's format, a date may stay unset.
    /// </summary>
    [Collection("Device")]
    public class ControlsTests
    {
        /// <summary>
        /// Views need the platform services that the phone stand-in sets up; the test body runs on
        /// its main looper, as the app's code does, so bindings update at once.
        /// </summary>
        private static async Task OnPhone(Action body)
        {
            // StartAsync gives every caller the same start task, so the host is started by the
            // first test and reused by the rest.
            var phone = await NorsaTec.Tests.Droid.DroidHost.StartAsync();
            await phone.RunAsync(body);
        }

        /// <summary>
        /// A minimal binding source: each setter raises PropertyChanged with the name that
        /// CallerMemberName supplies, which is what the controls' bindings listen for. Setting an
        /// equal value raises the event again, because there is no equality check.
        /// </summary>
        private class Model : INotifyPropertyChanged
        {
            private string _text;
            private DateTime? _date;

            public event PropertyChangedEventHandler PropertyChanged;

            public string Text
            {
                get => _text;
                set { _text = value; OnPropertyChanged(); }
            }

            public DateTime? Date
            {
                get => _date;
                set { _date = value; OnPropertyChanged(); }
            }

            private void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The binding is made by path alone, so it uses the default mode of TextProperty; the
        /// tests below expect changes to flow both ways through it.
        /// </summary>
        private static RoundedEntry BoundEntry(Model model)
        {
            var entry = new RoundedEntry { BindingContext = model };
            entry.SetBinding(RoundedEntry.TextProperty, nameof(Model.Text));
            return entry;
        }

        [Fact]
        public Task RoundedEntry_MaskFormatsTypedTextIntoTheModel() => OnPhone(() =>
        {
            var model = new Model();
            var entry = BoundEntry(model);
            // In this mask each 9 is a digit slot and the other characters are fixed, so the ten
            // typed digits 9123456789 are expected to fill the slots in order and give
            // +7(912)345-67-89.
            entry.Mask = "+7(999)999-99-99";

            entry.EntryElement.Text = "9123456789";

            Assert.Equal("+7(912)345-67-89", model.Text);
            Assert.Equal("+7(912)345-67-89", entry.EntryElement.Text);
        });

        [Fact]
        public Task RoundedEntry_ModelValueIsShownUnderTheMask() => OnPhone(() =>
        {
            // Here the model holds the value before the binding and the mask exist. The 16 raw
            // digits are expected to come back grouped in fours in both the shown text and the
            // model, so applying a mask also rewrites the bound value.
            var model = new Model { Text = "4276123456789012" };
            var entry = BoundEntry(model);
            entry.Mask = "9999 9999 9999 9999";

            Assert.Equal("4276 1234 5678 9012", entry.EntryElement.Text);
            Assert.Equal("4276 1234 5678 9012", model.Text);
        });

        [Fact]
        public Task RoundedEntry_MaxLengthCutsTextWithoutMask() => OnPhone(() =>
        {
            var model = new Model();
            var entry = BoundEntry(model);
            // With no mask, EntryMaxLength 4 is expected to cut the six typed digits to their
            // first four before they reach the model.
            entry.EntryMaxLength = 4;

            entry.EntryElement.Text = "123456";

            Assert.Equal("1234", model.Text);
        });

        [Fact]
        public Task RoundedEntry_ReportsCompletedAndTextChangedAsItself() => OnPhone(() =>
        {
            var entry = new RoundedEntry();
            // Each handler records its sender, so the test checks that the control raises the
            // inner entry's events with itself as the sender.
            object completedBy = null, changedBy = null;
            entry.OnCompleted += (s, e) => completedBy = s;
            entry.OnTextChanged += (s, e) => changedBy = s;

            entry.EntryElement.Text = "abc";
            // SendCompleted raises the inner entry's Completed event, as the return key would.
            entry.EntryElement.SendCompleted();

            Assert.Same(entry, changedBy);
            Assert.Same(entry, completedBy);
        });

        [Fact]
        public Task SumLabel_ShowsGroupedSumWithKopecksAndCurrency() => OnPhone(() =>
        {
            // The group separator is read from the app's culture because it is not a plain space.
            // For -1234567.5 the test expects the digits grouped as 1, 234 and 567, a comma before
            // two kopeck digits, and the symbol after a space.
            var group = BankClientService.DefaultCulture.NumberFormat.NumberGroupSeparator;
            var label = new SumLabel { FontSize = "20", CurrencySymbol = "₽", Sum = -1234567.5m };

            Assert.Equal($"-1{group}234{group}567,50 ₽", label.Label.FormattedText.ToString());
            // By default the second span is expected to be drawn smaller than the first; in mode
            // CardSum both spans have the same size.
            Assert.True(label.Label.FormattedText.Spans[1].FontSize < label.Label.FormattedText.Spans[0].FontSize);

            label.Mode = "CardSum";
            Assert.Equal(label.Label.FormattedText.Spans[0].FontSize, label.Label.FormattedText.Spans[1].FontSize);

            // A null sum is expected to clear the text entirely rather than show zero.
            label.Sum = null;
            Assert.Equal(string.Empty, label.Label.FormattedText.ToString());
        });

        [Fact]
        public Task CysalinDatePicker_DateStaysUnsetUntilChosenAndCanBeCleared() => OnPhone(() =>
        {
            var model = new Model { Date = new DateTime(2024, 3, 15) };
            var picker = new CysalinDatePicker { BindingContext = model };
            // The binding goes through NullableDateProperty, while picker.Date reflects it, so a
            // later write to Date must also reach the model.
            picker.SetBinding(CysalinDatePicker.NullableDateProperty, nameof(Model.Date));
            Assert.Equal(new DateTime(2024, 3, 15), picker.Date);

            // CleanDate is expected to push null through the binding into the model.
            picker.CleanDate();
            Assert.Null(model.Date);

            picker.Date = new DateTime(2024, 4, 1);
            Assert.Equal(new DateTime(2024, 4, 1), model.Date);
        });
    }
}
