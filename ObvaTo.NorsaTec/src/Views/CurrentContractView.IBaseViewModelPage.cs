/*
 * Forwards the IBaseViewModelPage alert and title members to this ContentPage's own members, so
 * callers can show dialogs through the interface alone. It also builds the list cell template for
 * name items, resolving colors and styles with a lookup that tries page resources before
 * application resources.
 */
using Xamarin.Forms;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.ExpensesAnalysis;
using System.Threading.Tasks;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CurrentContractView : ContentPage, IBaseViewModelPage
    {
        static double SwHeight = 0;

        /// <summary>
        /// Set once when the type initializes, so Application.Current.MainPage must already exist
        /// when this class is first used.
        /// </summary>
        static double HistoryLayoutHeight = Application.Current.MainPage.Height;

        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, cancel);
        }

        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return DisplayAlert(title, message, accept, cancel);
        }

        string IBaseViewModelPage.Title { get => Title; set => Title = value; }

        DataTemplate CreateNameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                cell.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Cell.DefaultBackgroundColorProperty,
                    FindStaticResource<Color>("GalbelixWhiteWhiteGray"));

                var layout = new StackLayout
                {
                    Margin = new Thickness(20, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    Spacing = 0
                };

                var label = new Label();
                label.SetBinding(Label.TextProperty, "Name");
                label.FontSize = 18;
                // Values set directly on the label, such as FontSize and FontFamily, take
                // precedence over this style's setters.
                label.Style = FindStaticResource<Style>("GalbelixCaptionLabel");
                label.Margin = new Thickness(0);
                label.FontFamily = "Raleway-Medium";

                layout.Children.Add(label);
                cell.View = layout;
                return cell;
            });
        }

        T FindStaticResource<T>(string key)
        {
            // A key missing from both dictionaries makes the application indexer throw, and a
            // value of the wrong type fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
