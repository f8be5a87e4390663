/*
 * Builds list rows for the deposit contract page: each row is a padded stack with one label bound
 * to the item's Name, styled from page or application resources.
 */
using ObvaTo.NorsaTec.Helpers;
using ObvaTo.NorsaTec.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using OxyPlot;
using OxyPlot.Series;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    public partial class DepositContractView : ContentPage, IBaseViewModelPage
    {
        private static double SwHeight = 0;
        /// <summary>
        /// Read once when the type initializes, so later changes to the main page's size are not
        /// seen.
        /// </summary>
        private static double HistoryLayoutHeight = Xamarin.Forms.Application.Current.MainPage.Height;

        private DataTemplate CreateNameCellTemplate()
        {
            // The factory runs once per cell, so rows never share views.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontSize = 18,
                    Style = FindStyle("GalbelixCaptionLabel"),
                    Margin = new Thickness(0),
                    FontFamily = "Raleway-Medium"
                };
                // Resolved against each row's list item, which needs a Name property.
                label.SetBinding(Label.TextProperty, "Name");

                var layout = new StackLayout
                {
                    Margin = new Thickness(20, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    Spacing = 0
                };
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// Page resources take precedence; a missing key, or a page key holding a non-Style value,
        /// returns null without checking the application.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
                return localValue as Style;
            if (Xamarin.Forms.Application.Current?.Resources != null
                && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue as Style;
            return null;
        }
    }
}
