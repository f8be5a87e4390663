/*
 * Lets a view model drive this page through its interface and builds parts of the page's UI in
 * code. Alert and title calls through the interface go straight to the ContentPage base. Loading
 * the XAML fills the named control fields. A list row template is built from resources looked up
 * first on the page, then on the application.
 */
using System.Threading.Tasks;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.VelneLin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CreditContractView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// These explicit implementations are reached only through the interface and forward to the
        /// inherited page members.
        /// </summary>
        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }
        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }
        string IBaseViewModelPage.Title { get => base.Title; set => base.Title = value; }

        /// <summary>
        /// These are static, so every instance of this page shares the same values.
        /// </summary>
        static double SwHeight = 0;
        static double HistoryLayoutHeight = 200;
        /// <summary>
        /// Fields are resolved only after LoadFromXaml has built the name scope, so the load must
        /// come first.
        /// </summary>
        void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CreditContractView));
            SW = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "SW");
            TwoSwitchBW = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.BoxView>(this, "TwoSwitchBW");
            SV = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ScrollView>(this, "SV");
            HistoryLayout = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "HistoryLayout");
            DP_Begin = Xamarin.Forms.NameScopeExtensions.FindByName<CysalinDatePicker>(this, "DP_Begin");
            DP_End = Xamarin.Forms.NameScopeExtensions.FindByName<CysalinDatePicker>(this, "DP_End");
            LV = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ListView>(this, "LV");
        }

        object FindStaticResource(string key)
        {
            // On a miss in the page dictionary, the application dictionary is used, and its
            // indexer throws if the key is absent there too.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        DataTemplate CreateItemTemplate()
        {
            // The factory runs for each cell the list creates, so no two rows share a label or
            // layout.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 18,
                    Style = (Style)FindStaticResource("GalbelixCaptionLabel"),
                    Margin = new Thickness(0),
                    FontFamily = "Raleway-Medium"
                };
                // The binding resolves against each row's item, which is the cell's binding
                // context.
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var layout = new StackLayout
                {
                    Margin = new Thickness(20, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    Spacing = 0
                };
                layout.Children.Add(nameLabel);

                var cell = new ViewCell();
                // This iOS-only setting has no effect on other platforms.
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Cell.SetDefaultBackgroundColor(cell, (Color)FindStaticResource("GalbelixWhiteWhiteGray"));
                cell.View = layout;
                return cell;
            });
        }
    }
}
