/*
 * Implements IBaseViewModelPage for TimeContractView by forwarding alerts and Title to the
 * ContentPage members. It also builds the two cell templates for the operations list: a group
 * header bound to Name, and an operation row bound to Icon, Description, SumSum, CurrencySymbol
 * and SumFontSize. Both templates read colours and styles through FindPageResource, so a key
 * defined on the page overrides the application one. __InitComponentRuntime is a XAML route that
 * loads markup and then fetches each named control into the same fields the code-built layout
 * fills.
 */
using ObvaTo.NorsaTec.ViewModels;
using OxyPlot;
using OxyPlot.Series;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views 
{
    public partial class TimeContractView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// Explicit implementation forwards to the page's own DisplayAlert so the view model can
        /// raise alerts without depending on ContentPage.
        /// </summary>
        System.Threading.Tasks.Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, cancel);
        }

        System.Threading.Tasks.Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
        {
            // The result is true when the user picks accept and false for cancel, as
            // ContentPage.DisplayAlert returns it.
            return DisplayAlert(title, message, accept, cancel);
        }

        /// <summary>
        /// The interface property and the page share one Title, so a view model setting it through
        /// the interface changes the page title directly.
        /// </summary>
        string IBaseViewModelPage.Title { get => Title; set => Title = value; }

        static double SwHeight = 0;
        /// <summary>
        /// Read once, when the type is first used, so Application.Current.MainPage must already be
        /// set by then, and later size changes of the main page are not picked up.
        /// </summary>
        static double HistoryLayoutHeight = Application.Current.MainPage.Height;

        /// <summary>
        /// The FindByName lookups must come after LoadFromXaml, because the names only exist in the
        /// page's name scope once the markup has been loaded.
        /// </summary>
        void __InitComponentRuntime()
        {
			Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TimeContractView));
			SW = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "SW");
			SV = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ScrollView>(this, "SV");
			HistoryLayout = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "HistoryLayout");
			ExpensesAnalysis = Xamarin.Forms.NameScopeExtensions.FindByName<ObvaTo.NorsaTec.ExpensesAnalysis.ExpensesAnalysis>(this, "ExpensesAnalysis");
			LV = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ListView>(this, "LV");
        }

        /// <summary>
        /// Page resources take precedence over application ones; a key found in neither throws from
        /// the application dictionary.
        /// </summary>
        object FindPageResource(string key)
        {
            // Resources is checked for null before the lookup, so the page can have no resource
            // dictionary and the application dictionary is used alone.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        DataTemplate CreateNameItemTemplate()
        {
            // The factory runs for each header cell the ListView creates, so every group header
            // gets its own ViewCell, layout and label.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // The cell background is set through the iOS-specific property, so the colour
                // resource must hold a Color or the cast throws.
                cell.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Cell.DefaultBackgroundColorProperty,
                    (Color)FindPageResource("GalbelixWhiteWhiteGray"));

                // A horizontal margin of 20 plus a padding of 10 puts the header text 30 units in
                // from each side of the list.
                var layout = new StackLayout
                {
                    Margin = new Thickness(20, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    Spacing = 0
                };

                var label = new Label();
                // Binds to Name on the group object, since this template is used as the
                // GroupHeaderTemplate.
                label.SetBinding(Label.TextProperty, "Name");
                label.FontSize = 18;
                // Style is assigned after FontSize, and FontFamily is set after Style, so these
                // local values take precedence over the style's setters.
                label.Style = (Style)FindPageResource("GalbelixCaptionLabel");
                label.Margin = new Thickness(0);
                label.FontFamily = "Raleway-Medium";

                layout.Children.Add(label);
                cell.View = layout;
                return cell;
            });
        }

        /// <summary>
        /// Строка операции: иконка, описание и сумма с валютой
        /// </summary>
        object LoadOperationTemplate()
        {
            // Width, height and both minimums are all 40, so every icon takes the same 40 by 40
            // box whatever the image size, and the text columns line up from row to row.
            var icon = new Image
            {
                Margin = new Thickness(0, 5, 0, 5),
                WidthRequest = 40,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                MinimumWidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            icon.SetBinding(Image.SourceProperty, "Icon");

            var description = new Label
            {
                FontFamily = "Raleway-Medium",
                FontSize = 15,
                Style = (Style)FindPageResource("GalbelixDataLabel"),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            description.SetBinding(Label.TextProperty, "Description");

            // A minimum width of 200 with End alignment keeps the sum column at the right edge,
            // while the description column in between takes the remaining width through
            // FillAndExpand.
            var sum = new SumLabel
            {
                MinimumWidthRequest = 200,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontFamily = "Raleway-Medium"
            };
            sum.SetBinding(SumLabel.SumProperty, "SumSum");
            sum.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
            // The font size comes from each item's SumFontSize, so rows can size their sums
            // individually instead of sharing a fixed value.
            sum.SetBinding(SumLabel.FontSizeProperty, "SumFontSize");

            // Returned as object so the method fits the Func<object> overload of the DataTemplate
            // constructor, and each call builds a fresh cell tree that only depends on its
            // BindingContext.
            return new ViewCell
            {
                View = new Frame
                {
                    CornerRadius = 10,
                    BackgroundColor = (Color)FindPageResource("GalbelixWhite"),
                    Margin = new Thickness(16, 6, 16, 6),
                    Padding = new Thickness(14, 20),
                    Content = new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        Spacing = 14,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Fill,
                        Children =
                        {
                            icon,
                            new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                Margin = new Thickness(0),
                                Padding = new Thickness(0),
                                Spacing = 0,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Center,
                                Children = { description }
                            },
                            sum
                        }
                    }
                }
            };
        }
    }
}
