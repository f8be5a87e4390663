/*
 * Builds the editor control for one operation property from an OperationPropertyViewModel each
 * time the binding context changes. It picks a picker, a numeric entry, a date picker, a switch, a
 * button or a masked text entry from the declaration's list type and the property type. Each built
 * control binds to the view model's properties, and its commit events (unfocus, completion,
 * selection, date pick, toggle, click) call Assign on the view model. Phone-style text entries
 * also normalise typed digits, trim them to the mask's digit count and look up a matching device
 * contact name to show beneath the field.
 */
using ObvaTo.VelneLin.Controls;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.Views;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Holds no content until a binding context of the expected view model type arrives; all
    /// construction happens in the BindingContextChanged handler.
    /// </summary>
    public class ViewOperationProperty : ContentView
    {
        /// <summary>
        /// View model captured at the last binding-context change. The handlers below read and
        /// write through it, and they are only attached after it has been set to a non-null value.
        /// </summary>
        private OperationPropertyViewModel _opvm = null;

        /// <summary>
        /// Matches every non-digit character. It is created only in the plain text-entry branch,
        /// which is also the only branch that attaches Entry_TextChanged, where it strips
        /// formatting from phone text.
        /// </summary>
        private Regex _phoneRegex = null;

        /// <summary>
        /// Number of digit characters in the declaration's mask, e.g. a mask of "(000) 000-00-00"
        /// gives 10. It is the target length when trimming contact numbers and typed phone text.
        /// </summary>
        private int _phoneLength = 0;
        public ViewOperationProperty()
        {
            // Building is deferred until the binding context is set, because the kind of control
            // depends on the view model's declaration and type.
            this.BindingContextChanged += ViewOperationProperty_BindingContextChanged;
        }

        public bool ReadOnly
        {
            get
            {
                return (bool)GetValue(ReadOnlyProperty);
            }
            set
            {
                SetValue(ReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// ReadOnly is only read while the content is built, and no change callback is registered,
        /// so setting it after the binding context is assigned does not change controls already
        /// shown.
        /// </summary>
        public static readonly BindableProperty ReadOnlyProperty =
            BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(ViewOperationProperty), null, BindingMode.OneWay, propertyChanged: null);

        private void ViewOperationProperty_BindingContextChanged(object sender, EventArgs e)
        {
            // Cleared first so that a null context or one of another type leaves the view empty
            // instead of showing the previous property's editor.
            this.Content = null;

            this._opvm = this.BindingContext as OperationPropertyViewModel;
            if (this._opvm == null)
            {
                return;
            }

            View viewpr;

            // A declared list type wins over the property type: any property with a list is shown
            // as a picker, whatever its Type.
            if (!string.IsNullOrWhiteSpace(_opvm.Declaration.ListType))
            {
                // Plain lists use the simple picker; lists flagged for images or search use the
                // extended picker, which receives those flags, the caption, the logo and the
                // values through bindings.
                if (!_opvm.Declaration.Image && !_opvm.Declaration.Find)
                {
                    RoundedPicker prop = new RoundedPicker
                    {
                        Margin = new Thickness(0, 8, 0, 0)
                    };

                    prop.PickerElement.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Picker));
                    prop.PickerElement.SetBinding(Picker.ItemsSourceProperty, new Binding("Values"));
                    prop.PickerElement.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedValue"));
                    prop.PickerElement.ItemDisplayBinding = new Binding("Value");
                    // Selecting an item commits it at once through Assign.
                    prop.PickerElement.SelectedIndexChanged += Picker_SelectedIndexChanged;
                    prop.SetBinding(RoundedPicker.ReadOnlyProperty, new Binding("IsNotEditable"));
                    // Only a true ReadOnly is applied here; when it is false, the read-only state
                    // comes from the IsNotEditable binding alone.
                    if (this.ReadOnly) prop.ReadOnly = true;

                    viewpr = prop;
                }
                else
                {
                    RoundedPickerExt propext = new RoundedPickerExt
                    {
                        Margin = new Thickness(0, 8, 0, 0)
                    };
                    propext.PickerElement.SetBinding(PickerExt.SelectedValueProperty, "SelectedValue");
                    propext.PickerElement.SetBinding(PickerExt.SourceProperty, new Binding("Values"));
                    propext.PickerElement.SetBinding(PickerExt.CaptionProperty, new Binding("Caption"));
                    propext.PickerElement.SetBinding(PickerExt.IsFindProperty, new Binding("Find"));
                    propext.PickerElement.SetBinding(PickerExt.IsImageProperty, new Binding("Image"));
                    propext.PickerElement.SetBinding(PickerExt.LogoProperty, new Binding("Logo"));

                    propext.SetBinding(RoundedPickerExt.ReadOnlyProperty, new Binding("IsNotEditable"));

                    if (this.ReadOnly) { propext.ReadOnly = true; }

                    viewpr = propext;
                }
                // Both picker kinds are also disabled, not only made read-only, when the view
                // model's IsEditable is false.
                viewpr.SetBinding(IsEnabledProperty, new Binding("IsEditable"));
            }

            else if (_opvm.Type == DeclarationPropertiesTypes.Decimal ||
                     _opvm.Type == DeclarationPropertiesTypes.Int)
            {
                RoundedDecimalEntry prop = new RoundedDecimalEntry
                {
                    Margin = new Thickness(0, 8, 0, 0)
                };

                prop.SetBinding(RoundedDecimalEntry.TextProperty, new Binding("TextValue"));
                // Int properties get zero precision and a nine-character limit, while decimals
                // take their precision from the view model.
                if (_opvm.Type == DeclarationPropertiesTypes.Int)
                {
                    prop.EntryElement.Precision = "0";
                    prop.EntryElement.MaxLength = 9;
                }
                else
                {
                    // For money, the decimal precision comes from the view model's MaxLength; bound to
                    // it directly, so the precision is there before a preset value reaches the entry.
                    prop.EntryElement.SetBinding(DecimalEntry.PrecisionProperty, new Binding("MaxLength", source: _opvm));
                }

                // Numeric values are committed both when focus leaves the entry and when input is
                // completed, so one edit can reach Assign twice.
                prop.EntryElement.Unfocused += Entry_Unfocused;
                prop.EntryElement.Completed += Entry_Completed;
                prop.EntryElement.Style = (Style)Application.Current.Resources["GalbelixEditEntry"];
                prop.SetBinding(RoundedDecimalEntry.ReadOnlyProperty, new Binding("IsNotEditable"));
                if (this.ReadOnly) prop.ReadOnly = true;

                viewpr = prop;
                viewpr.SetBinding(IsEnabledProperty, new Binding("IsEditable"));
            }

            else if (_opvm.Type == DeclarationPropertiesTypes.DateTime)
            {
                StackLayout slt = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 0, 0, 0),
                    Spacing = 0,
                };

                Grid gridDateEntry = new Grid();
                // The star column gives the date picker all remaining width, and the auto column
                // sizes to the clear button.
                gridDateEntry.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(99, GridUnitType.Star) });
                gridDateEntry.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var dp = new CysalinDatePicker();
                // CleanDate is called before the binding is set and again after the layout is
                // assembled.
                dp.CleanDate();

                dp.Margin = new Thickness(0, 8, 0, 0);
                // The nullable date is bound to DateTimeValue, and each date selection commits
                // through Assign.
                dp.SetBinding(CysalinDatePicker.NullableDateProperty, new Binding("DateTimeValue"));
                dp.DateSelected += Dp_DateSelected;
                gridDateEntry.Children.Add(dp, 0, 0);

                ImageButton im = new ImageButton();
                im.Margin = new Thickness(5, 0, 0, 0);
                im.VerticalOptions = LayoutOptions.Center;
                im.Padding = new Thickness(0);
                im.HorizontalOptions = LayoutOptions.End;
                im.Source = "close.png";
                // The clear button calls CleanDate on the same picker; the handler itself does not
                // call Assign.
                im.Clicked += (sb, eb) => { dp.CleanDate(); };
                gridDateEntry.Children.Add(im, 1, 0);

                slt.Children.Add(gridDateEntry);
                dp.CleanDate();

                viewpr = slt;

                viewpr.SetBinding(IsEnabledProperty, new Binding("IsEditable"));
            }

            else if (_opvm.Type == DeclarationPropertiesTypes.Boolean)
            {
                StackLayout slt = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 10),
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The caption is copied once from the declaration rather than bound, so it does
                // not follow later caption changes.
                Label l = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Text = _opvm.Declaration.Caption
                };
                l.Style = (Style)Application.Current.Resources["GalbelixEditLabel"];
                slt.Children.Add(l);

                GalbelixSwitch sw = new GalbelixSwitch
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // Toggling commits through Assign. The switch and its surrounding stack both bind
                // IsEnabled to IsEditable.
                sw.SetBinding(GalbelixSwitch.IsToggledProperty, new Binding("BoolValue"));
                sw.Toggled += Sw_Toggled;
                sw.SetBinding(IsEnabledProperty, new Binding("IsEditable"));
                slt.Children.Add(sw);

                viewpr = slt;

                viewpr.SetBinding(IsEnabledProperty, new Binding("IsEditable"));
            }
            else if (_opvm.Type == DeclarationPropertiesTypes.Action)
            {
                PropertyButton propBtn = new PropertyButton
                {
                    Margin = new Thickness(0)
                };
                propBtn.SetBinding(PropertyButton.CaptionProperty, new Binding("Caption"));
                propBtn.SetBinding(PropertyButton.ImageProperty, new Binding("ActionImage"));

                // The click assigns only while the property is editable. This check is made here
                // in addition to the IsEnabled binding.
                propBtn.Clicked += (sb, eb) => { if(!this._opvm.IsNotEditable) this._opvm.Assign(); };

                viewpr = propBtn;
                viewpr.SetBinding(IsEnabledProperty, new Binding("IsEditable"));
            }

            else if (_opvm.Type == DeclarationPropertiesTypes.UserAccount)
            {
                // Same picker setup as a simple list, but without the medium font size and without
                // binding ReadOnly to IsNotEditable; only IsEnabled and the ReadOnly property
                // restrict it.
                RoundedPicker prop = new RoundedPicker
                {
                    Margin = new Thickness(0, 8, 0, 0)
                };
                prop.PickerElement.SetBinding(Picker.ItemsSourceProperty, new Binding("Values"));
                prop.PickerElement.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedValue"));
                prop.PickerElement.ItemDisplayBinding = new Binding("Value");
                prop.PickerElement.SelectedIndexChanged += Picker_SelectedIndexChanged;
                prop.SetBinding(IsEnabledProperty, new Binding("IsEditable"));

                if (this.ReadOnly) prop.ReadOnly = true;

                viewpr = prop;
            }
            else
            {
                // Every remaining type is edited as masked text. Stripping non-digits from the
                // declaration mask yields the phone length used by the contact callback and
                // Entry_TextChanged.
                _phoneRegex = new Regex("[^0-9]");
                _phoneLength = _phoneRegex.Replace(_opvm.Declaration.Mask, string.Empty).Length;

                RoundedEntry prop = new RoundedEntry();
                prop.SetBinding(RoundedEntry.MaskProperty, new Binding("Mask"));
                prop.SetBinding(RoundedEntry.TextProperty, new Binding("TextValue"));
                // Text is committed on completion. TextChanged only trims and normalises the text
                // and updates PhoneRem; it does not call Assign.
                prop.EntryElement.Completed += Entry_Completed;
                prop.EntryElement.TextChanged += Entry_TextChanged;
                prop.EntryElement.Style = (Style)Application.Current.Resources["GalbelixEditEntry"];
                prop.SetBinding(RoundedEntry.ReadOnlyProperty, new Binding("IsNotEditable"));
                if (this.ReadOnly) prop.ReadOnly = true;

                // For non-phone fields, a read-only multiline declaration is shown as a wrapping
                // label bound to TextValue and the prepared entry is left unused. Otherwise, the
                // entry also commits on unfocus.
                if (!_opvm.Declaration.IsContactPhone && !_opvm.Declaration.IsCanContactPhone)
                {
                    if (_opvm.Declaration.View == DeclarationPropertiesViews.Readonly && _opvm.Declaration.Multiline)
                    {
                        StackLayout slt = new StackLayout
                        {
                            Margin = new Thickness(0),
                            Padding = new Thickness(0, 0, 0, 0),
                            Spacing = 0
                        };

                        Label l = new Label
                        {
                            Margin = new Thickness(0, 0, 0, 0),
                            Padding = new Thickness(0, 5, 0, 5)
                        };
                        l.SetBinding(Label.TextProperty, new Binding("TextValue"));
                        l.TextColor = (Color)Application.Current.Resources["GalbelixMiddleGray"];
                        l.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                        l.LineBreakMode = LineBreakMode.WordWrap;

                        slt.Children.Add(l);

                        viewpr = slt;
                    }
                    else
                    {
                        prop.EntryElement.Unfocused += Entry_Unfocused;
                        viewpr = prop;
                    }
                }
                else
                {
                    // Phone fields put the entry beside a contacts button and add a label beneath
                    // them, bound to PhoneRem, for the matched contact name.
                    StackLayout slt = new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0, 0, 0, 0),
                        Spacing = 0
                    };

                    Grid gridPhoneEntry = new Grid();
                    gridPhoneEntry.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(99, GridUnitType.Star) });
                    gridPhoneEntry.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    prop.EntryElement.VerticalOptions = LayoutOptions.Center;
                    // Only IsContactPhone gets the telephone keyboard; IsCanContactPhone fields
                    // keep the default keyboard but still get the contacts button.
                    prop.EntryElement.Keyboard = _opvm.Declaration.IsContactPhone ? Keyboard.Telephone : Keyboard.Default;
                    // Phone entries use a separate unfocus handler that commits only a completely
                    // filled mask.
                    prop.EntryElement.Unfocused += PhoneEntry_Unfocused;
                    gridPhoneEntry.Children.Add(prop, 0, 0);

                    ImageButton im = new ImageButton();
                    im.Margin = new Thickness(5, 0, 0, 0);
                    im.VerticalOptions = LayoutOptions.Center;
                    im.Padding = new Thickness(0);
                    im.HorizontalOptions = LayoutOptions.End;
                    im.Source = "contacts.png";
                    im.Clicked += async (sb, eb) =>
                    {
                        // The callback runs when a contact is picked from the list page; the
                        // current text is passed to the page as its second argument.
                        PhoneListView pv = new PhoneListView((ContactPhoneData pc) =>
                        {
                            // Longer contact numbers keep only their last _phoneLength characters,
                            // e.g. "+79123456789" with a phone length of 10 becomes "9123456789".
                            // Shorter numbers are kept whole.
                            if (_phoneLength < pc.Number.Length)
                            {
                                pc.Number = pc.Number.Remove(0, pc.Number.Length - _phoneLength);
                            }
                            // The trimmed contact is stored on the view model before committing,
                            // so Entry_TextChanged can later match it and show its name without a
                            // device lookup.
                            _opvm.PhoneContact = pc;
                            _opvm.Assign();
                        }, _opvm.TextValue);
                        // The list page is pushed only when the device returned phones. Otherwise,
                        // an alert is shown on the page that contains this view, if there is one.
                        if (pv.HasPhones)
                        {
                            await Navigation.PushAsync(pv, false);
                        }
                        else
                        {
                            var cp = GetCurrentPage();
                            if (cp != null)
                            {
                                await cp.DisplayAlert(null, "Контактов нет или у приложения нет разрешения на доступ к контактам.\r\nИзменить разрешения можно в системных настройках устройства.", "Ok");
                            }
                        }
                    };
                    // The contacts button is disabled together with the property.
                    im.SetBinding(IsEnabledProperty, new Binding("IsEditable"));
                    gridPhoneEntry.Children.Add(im, 1, 0);

                    slt.Children.Add(gridPhoneEntry);

                    Label lRem = new Label
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0)
                    };
                    lRem.SetBinding(Label.TextProperty, new Binding("PhoneRem"));
                    lRem.Style = (Style)Application.Current.Resources["GalbelixDataLabelLabel"];
                    slt.Children.Add(lRem);

                    viewpr = slt;
                }
                // Applies to whichever of the three text-branch views was chosen; the entry itself
                // was created without a margin.
                viewpr.Margin = new Thickness(0, 8, 0, 0);
            }

            viewpr.HorizontalOptions = LayoutOptions.Fill;
            viewpr.VerticalOptions = LayoutOptions.Center;

            // Content is set last, so the fully configured control is shown in one step.
            this.Content = viewpr;

        }

        /// <summary>
        /// Walks up the parent chain to the nearest enclosing Page and returns null when the view
        /// is not inside a page.
        /// </summary>
        private Page GetCurrentPage()
        {
            Element element = this.Parent;

            while (!(element is Page) && element != null)
            {
                element = element.Parent;
            }

            return element as Page;
        }

        /// <summary>
        /// Single path for every commit event, so each control type hands its value to the view
        /// model in the same way.
        /// </summary>
        private void Assign()
        {
            this._opvm.Assign();
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Assign();
        }

        /// <summary>
        /// With a mask, the value is committed only when the text is as long as the mask, so a
        /// partly typed number is not assigned; e.g. the mask "(000) 000-00-00" needs all 15
        /// characters. Without a mask, or when the sender is not a MaskedEntry, it commits every
        /// time.
        /// </summary>
        private void PhoneEntry_Unfocused(object sender, FocusEventArgs e)
        {
            MaskedEntry me = sender as MaskedEntry;
            if (me != null && !string.IsNullOrWhiteSpace(me.Mask))
            {
                if (me.Mask.Length == me.Text.Length)
                {
                    this.Assign();
                }
            }
            else
            {
                this.Assign();
            }
        }

        /// <summary>
        /// Runs on every text change of the plain text entry. It first trims text longer than
        /// MaxLength, then, for phone fields only, normalises the digits and sets PhoneRem to a
        /// matching contact name or to empty.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is Entry)) return;

            // Nothing is trimmed or looked up while the property is not editable.
            if (!this._opvm.IsEditable)
            {
                return;
            }

            if (this._opvm.TextValue.Length > this._opvm.MaxLength)
            {
                string normPhone = _phoneRegex.Replace(this._opvm.TextValue, string.Empty);
                bool normalDefined = false;

                // Over-long text that starts with 7, 8 or + and has a MaxLength of 10 or 11 keeps
                // its last MaxLength digits, e.g. "89123456789" with MaxLength 10 becomes
                // "9123456789".
                if (this._opvm.TextValue[0] == '7' ||
                    this._opvm.TextValue[0] == '8' ||
                    this._opvm.TextValue[0] == '+')
                {
                    if (this._opvm.MaxLength == 10 || this._opvm.MaxLength == 11)
                    {
                        if (normPhone.Length > this._opvm.MaxLength)
                        {
                            this._opvm.TextValue = normPhone.Remove(0, normPhone.Length - this._opvm.MaxLength);
                            normalDefined = true;
                        }
                    }
                }

                if (!normalDefined)
                {
                    // Otherwise the text is cut to its first MaxLength characters; the length
                    // expression reduces to MaxLength.
                    this._opvm.TextValue = this._opvm.TextValue.Substring(0, this._opvm.TextValue.Length - (this._opvm.TextValue.Length - this._opvm.MaxLength));
                }
            }

            // Only phone fields continue past this point.
            if (!this._opvm.Declaration.IsContactPhone && !this._opvm.Declaration.IsCanContactPhone)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(this._opvm.TextValue))
            {
                this._opvm.PhoneRem = string.Empty;
                return;
            }

            string normphone = _phoneRegex.Replace(this._opvm.TextValue, string.Empty);

            // An 11-digit number starting with 8 is rewritten with +7, e.g. "89123456789" becomes
            // "+79123456789".
            if (normphone.Length == 11 && normphone[0] == '8')
            {
                normphone = "+7" + normphone.Substring(1);
            }

            if (!string.IsNullOrWhiteSpace(normphone))
            {
                // When the mask holds 10 digits and the number is longer, a leading + and then one
                // leading 8 or 7 are removed, so "+79123456789" becomes "9123456789" and is
                // written back to TextValue.
                if (normphone.Length > _phoneLength && _phoneLength == 10)
                {
                    if (normphone[0] == '+') normphone = normphone.Remove(0, 1);
                    if (normphone[0] == '8' || normphone[0] == '7') normphone = normphone.Remove(0, 1);
                    this._opvm.TextValue = normphone;
                }

                // A number equal to the stored contact's number shows that contact's name without
                // querying the device.
                if (this._opvm.PhoneContact != null && normphone == this._opvm.PhoneContact.Number)
                {
                    this._opvm.PhoneRem = this._opvm.PhoneContact.Name;
                    return;
                }

                // Numbers shorter than the mask's digit count show no name.
                if (normphone.Length < _phoneLength)
                {
                    this._opvm.PhoneRem = string.Empty;
                    return;
                }

                // Otherwise the first device contact whose number matches after removing "+7", or
                // after removing "+", supplies the name; with no match, PhoneRem stays empty.
                ContactPhoneData cpd = PlatformService.GetContactPhones().FirstOrDefault(p => p.Number.Replace("+7", "") == normphone || p.Number.Replace("+", "") == normphone);
                this._opvm.PhoneRem = cpd == null ? string.Empty : cpd.Name;
            }
        }

        /// <summary>
        /// Completion commits both text and numeric entries.
        /// </summary>
        private void Entry_Completed(object sender, EventArgs e)
        {
            Assign();
        }

        /// <summary>
        /// Shared by the list picker and the user-account picker; each selection change commits.
        /// </summary>
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Assign();
        }

        private void Dp_DateSelected(object sender, DateChangedEventArgs e)
        {
            Assign();
        }

        private void Sw_Toggled(object sender, EventArgs e)
        {
            Assign();
        }
    }
}
