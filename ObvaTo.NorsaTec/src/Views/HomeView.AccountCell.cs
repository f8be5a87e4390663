/*
 * Builds in code the list cell that shows one account item on the home page: one ViewCell whose
 * vertical stack holds a card row, a credit-payment row and a contract row. Each row is shown only
 * while its bound flag (IsCard, IsCreditPay, IsContract) is true. The cell holds no data of its
 * own: every text, image, sum and visibility flag is a string-path binding against whatever item
 * becomes its binding context. Colors and styles come from FindLayoutResource, which prefers the
 * page's resources over the application's. The cell calls the page's handlers
 * AccountDetails_Clicked, OnElementBindingContextChanged and HideShowContractChilds_Clicked.
 */
using ObvaTo.NorsaTec.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.Views;
using System.Net.Http;
using Plugin.Media.Abstractions;
using Microsoft.AspNetCore.SignalR;
using Xamarin.Essentials;

namespace ObvaTo.NorsaTec.Views
{
    public partial class HomeView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// Looks up a resource by key in this page's dictionary first, so a page-level entry
        /// overrides an application-wide one with the same key. Callers cast the result straight to
        /// Color or Style, so a value of another type throws InvalidCastException at cell creation.
        /// </summary>
        private object FindLayoutResource(string key)
        {
            // The page may have no ResourceDictionary at all, so Resources is checked for null
            // before TryGetValue.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The ResourceDictionary indexer throws KeyNotFoundException when the key is absent
            // here too, so a missing key fails while the cell is being built rather than yielding
            // a default color.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call builds a fresh, independent element tree, so no element is shared between
        /// cells. Only the handler methods and the resource values are shared. The card,
        /// credit-payment and contract rows are all created for every item, and the bound flags
        /// decide which of them take space.
        /// </summary>
        private ViewCell CreateAccountCell()
        {
            var cell = new ViewCell();

            // A context-menu item inherits the cell's binding context, so AccountDetails_Clicked
            // can read the chosen item from the sender's BindingContext.
            var detailsItem = new MenuItem { Text = "Реквизиты" };
            detailsItem.Clicked += AccountDetails_Clicked;
            cell.ContextActions.Add(detailsItem);

            var cellLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(14, 0)
            };
            // Hooked on the root layout rather than the cell. The handler runs whenever the list
            // assigns or reassigns an item to this layout, including when a cell is reused for
            // another item.
            cellLayout.BindingContextChanged += OnElementBindingContextChanged;

            // Card row
            var cardLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };
            // Hiding this layout hides the whole card block, separator included, so non-card items
            // leave no gap here.
            cardLayout.SetBinding(VisualElement.IsVisibleProperty, "IsCard");

            var cardInnerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 0, 10, 0),
                Spacing = 0
            };

            var cardRowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 10, 0, 10),
                Margin = new Thickness(0),
                Spacing = 0
            };

            // Fixed slot for the spinner. MinimumWidthRequest keeps the horizontal stack from
            // squeezing it below 35 units.
            var limitIndicatorLayout = new StackLayout
            {
                WidthRequest = 35,
                MinimumWidthRequest = 35,
                VerticalOptions = LayoutOptions.Center
            };
            // The indicator inside is always running; only this parent's IsViIndicatorLimit flag
            // decides whether it shows. When hidden, its 35 units collapse and the card name moves
            // left.
            limitIndicatorLayout.SetBinding(VisualElement.IsVisibleProperty, "IsViIndicatorLimit");
            limitIndicatorLayout.Children.Add(new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20,
                HeightRequest = 20
            });
            cardRowLayout.Children.Add(limitIndicatorLayout);

            // StartAndExpand lets the name column take the leftover width, which pushes the
            // number, expiry date and image columns to the right edge.
            var cardNameLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                WidthRequest = 130,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };
            var cardAliasLabel = new Label
            {
                TextColor = (Color)FindLayoutResource("GalbelixBlack"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0)
            };
            cardAliasLabel.SetBinding(Label.TextProperty, "CardAlias");
            cardNameLayout.Children.Add(cardAliasLabel);
            // Fixed warning text under the alias. It uses the same IsCardBlocked flag that shows
            // the lock overlay on the card image.
            var cardBlockedLabel = new Label
            {
                Text = "Карта заблокирована",
                FontSize = 12,
                TextColor = (Color)FindLayoutResource("GalbelixRed"),
                Margin = new Thickness(0)
            };
            cardBlockedLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCardBlocked");
            cardNameLayout.Children.Add(cardBlockedLabel);
            cardRowLayout.Children.Add(cardNameLayout);

            var cardNumberLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                WidthRequest = 60,
                Margin = new Thickness(0, 0, 2, 0),
                Padding = new Thickness(0)
            };
            // Masked number: the literal "***" sits next to the bound last digits with Spacing 0,
            // so a CardLastNumbers value of "4821" renders as "***4821".
            cardNumberLayout.Children.Add(new Label
            {
                Text = "***",
                TextColor = (Color)FindLayoutResource("GalbelixBlack"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            });
            var cardLastNumbersLabel = new Label
            {
                TextColor = (Color)FindLayoutResource("GalbelixBlack"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            cardLastNumbersLabel.SetBinding(Label.TextProperty, "CardLastNumbers");
            cardNumberLayout.Children.Add(cardLastNumbersLabel);
            cardRowLayout.Children.Add(cardNumberLayout);

            // A grid with a fixed width of 65 wraps the date. The number column (60), date column
            // (65) and image column (72) have fixed widths, so these columns line up from one card
            // cell to the next whatever the text lengths.
            var cardExpDateGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 65
            };
            var cardExpDateLabel = new Label
            {
                TextColor = (Color)FindLayoutResource("GalbelixBlack"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            cardExpDateLabel.SetBinding(Label.TextProperty, "CardExpDate");
            cardExpDateGrid.Children.Add(cardExpDateLabel);
            cardRowLayout.Children.Add(cardExpDateGrid);

            // IsClippedToBounds with CornerRadius 3 rounds the corners of the card picture.
            // EndAndExpand keeps the frame against the right edge after the other columns are
            // placed.
            var cardImageFrame = new Frame
            {
                CornerRadius = 3f,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Padding = new Thickness(0),
                WidthRequest = 72,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsClippedToBounds = true,
                BackgroundColor = Color.Transparent
            };
            // Both children of this grid go into its default single cell, so they overlap. The
            // lock layout is added second and is drawn over the card image.
            var cardImageGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            var cardImage = new Image
            {
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            cardImage.SetBinding(Image.SourceProperty, "CardImage");
            cardImageGrid.Children.Add(cardImage);
            // Covers the whole card image with the GalbelixTransparentWhite background and a
            // centred lock icon while IsCardBlocked is true.
            var cardLockLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                BackgroundColor = (Color)FindLayoutResource("GalbelixTransparentWhite")
            };
            cardLockLayout.SetBinding(VisualElement.IsVisibleProperty, "IsCardBlocked");
            cardLockLayout.Children.Add(new Image
            {
                Source = "card_lock.png",
                WidthRequest = 30,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });
            cardImageGrid.Children.Add(cardLockLayout);
            cardImageFrame.Content = cardImageGrid;
            cardRowLayout.Children.Add(cardImageFrame);
            cardInnerLayout.Children.Add(cardRowLayout);

            var separator = new BoxView
            {
                Style = (Style)FindLayoutResource("GalbelixSeparatorBoxView"),
                Margin = new Thickness(0, 0, 0, 0)
            };
            // The divider is hidden when IsNotLastItem is false, so only the item bound with that
            // flag false gets no line under it.
            separator.SetBinding(VisualElement.IsVisibleProperty, "IsNotLastItem");
            cardInnerLayout.Children.Add(separator);
            cardLayout.Children.Add(cardInnerLayout);
            cellLayout.Children.Add(cardLayout);

            // Credit payment row
            var creditPayLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 0,
                Padding = new Thickness(0)
            };
            // The payment reminder row is shown only for items whose IsCreditPay is true and sits
            // directly under the card block inside the same cell.
            creditPayLayout.SetBinding(VisualElement.IsVisibleProperty, "IsCreditPay");
            var creditPayRowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Spacing = 10,
                Padding = new Thickness(0)
            };
            // Width and height are pinned at 15 with matching minimums so the arrow keeps its
            // size. The 25-unit side margins indent the row under the card.
            creditPayRowLayout.Children.Add(new Image
            {
                Source = "arrowdr.png",
                Margin = new Thickness(25, 10),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 15,
                MinimumWidthRequest = 15,
                HeightRequest = 15,
                MinimumHeightRequest = 15
            });
            var creditPayInfoLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 0,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };
            var minPayDateLabel = new Label
            {
                TextColor = (Color)FindLayoutResource("GalbelixBlack"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // The binding's StringFormat puts the MinPayDate value into "{0}" after the fixed
            // prefix, so the label text is the prefix followed by that value.
            minPayDateLabel.SetBinding(Label.TextProperty, new Binding("MinPayDate", stringFormat: "К оплате {0}"));
            creditPayInfoLayout.Children.Add(minPayDateLabel);
            // Of this SumLabel's four properties, Sum and CurrencySymbol follow the item, while
            // FontSize and Mode are set once as fixed string values and do not change with the
            // item.
            var paySumLabel = new SumLabel();
            paySumLabel.SetBinding(SumLabel.SumProperty, "SumPaySum");
            paySumLabel.SetValue(SumLabel.FontSizeProperty, "Medium");
            paySumLabel.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
            paySumLabel.SetValue(SumLabel.ModeProperty, "CardSum");
            creditPayInfoLayout.Children.Add(paySumLabel);
            creditPayRowLayout.Children.Add(creditPayInfoLayout);
            creditPayLayout.Children.Add(creditPayRowLayout);
            cellLayout.Children.Add(creditPayLayout);

            // Contract row
            var contractLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0)
            };
            // The contract block is shown only for items whose IsContract is true.
            contractLayout.SetBinding(VisualElement.IsVisibleProperty, "IsContract");
            // The 20-unit top margin spaces consecutive contract blocks apart, and the frame's
            // background comes from the SyroraBackground resource.
            var contractFrame = new Frame
            {
                BackgroundColor = (Color)FindLayoutResource("SyroraBackground"),
                CornerRadius = 4f,
                Padding = new Thickness(0),
                HasShadow = false,
                Margin = new Thickness(0, 20, 0, 0)
            };
            var contractRowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // StartAndExpand gives the alias and sum column all spare width, pushing the rate, end
            // date and expand button to the right.
            var contractInfoLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(10, 12, 0, 12),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var aliasLabel = new Label
            {
                TextColor = (Color)FindLayoutResource("GalbelixBlack"),
                FontSize = 15
            };
            aliasLabel.SetBinding(Label.TextProperty, "Alias");
            contractInfoLayout.Children.Add(aliasLabel);
            var sumLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 5
            };
            // Unlike the payment sum, the font family here is fixed while the font size is bound
            // to SumFontSize, so each item can set its own size.
            var actualSumLabel = new SumLabel
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start
            };
            actualSumLabel.SetBinding(SumLabel.SumProperty, "SumActual");
            actualSumLabel.SetValue(SumLabel.FontFamilyProperty, "Raleway-Medium");
            actualSumLabel.SetBinding(SumLabel.FontSizeProperty, "SumFontSize");
            actualSumLabel.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
            sumLayout.Children.Add(actualSumLabel);
            var descriptionLabel = new Label
            {
                Style = (Style)FindLayoutResource("GalbelixEditLabel"),
                Margin = new Thickness(0, 0, 0, 2),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            sumLayout.Children.Add(descriptionLabel);
            contractInfoLayout.Children.Add(sumLayout);
            contractRowLayout.Children.Add(contractInfoLayout);

            var percentRateGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 12),
                Padding = new Thickness(0)
            };
            var percentRateLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)FindLayoutResource("GalbelixDarkGray"),
                Margin = new Thickness(0, 0, 0, 2),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center
            };
            percentRateLabel.SetBinding(Label.TextProperty, "PercentRate");
            // Only the label follows IsDepositOrTimeContract; its grid and the grid's bottom
            // margin of 12 stay in the row for every contract.
            percentRateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDepositOrTimeContract");
            percentRateGrid.Children.Add(percentRateLabel);
            contractRowLayout.Children.Add(percentRateGrid);

            var dateEndGrid = new Grid
            {
                Margin = new Thickness(12, 0, 0, 12),
                Padding = new Thickness(0)
            };
            // IsTimeContract is bound on both the grid and its label. Hiding the grid also drops
            // its 12-unit left margin from the row.
            dateEndGrid.SetBinding(VisualElement.IsVisibleProperty, "IsTimeContract");
            var dateEndLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)FindLayoutResource("GalbelixDarkGray"),
                Margin = new Thickness(0, 0, 0, 2),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            dateEndLabel.SetBinding(Label.TextProperty, "DateEnd");
            dateEndLabel.SetBinding(VisualElement.IsVisibleProperty, "IsTimeContract");
            dateEndGrid.Children.Add(dateEndLabel);
            contractRowLayout.Children.Add(dateEndGrid);

            var childsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0)
            };
            // This label is never shown. It only carries the bound ChildsMap text inside the same
            // layout as the expand button.
            var childsMapLabel = new Label { IsVisible = false };
            childsMapLabel.SetBinding(Label.TextProperty, "ChildsMap");
            childsLayout.Children.Add(childsMapLabel);
            // Expand button for the item's child entries. It is 72 by 70 units and uses a
            // transparent background, so only the arrow image shows.
            var childsButton = new Button
            {
                ImageSource = "arrow_down.png",
                Margin = new Thickness(0, 0, 0, 0),
                WidthRequest = 72,
                HeightRequest = 70,
                BackgroundColor = Color.Transparent
            };
            // The rotation comes from the item, so the arrow direction follows the item's
            // ArrowRotation value. The button is visible only when HasChilds is true.
            childsButton.SetBinding(VisualElement.RotationProperty, "ArrowRotation");
            childsButton.SetBinding(VisualElement.IsVisibleProperty, "HasChilds");
            // Button, like context-menu item, inherits the row item as its BindingContext, so
            // HideShowContractChilds_Clicked can reach the item through the sender.
            childsButton.Clicked += HideShowContractChilds_Clicked;
            childsLayout.Children.Add(childsButton);
            contractRowLayout.Children.Add(childsLayout);

            contractFrame.Content = contractRowLayout;
            contractLayout.Children.Add(contractFrame);
            cellLayout.Children.Add(contractLayout);

            // The finished tree becomes the cell's view only after all three rows have been added
            // to the root layout.
            cell.View = cellLayout;
            return cell;
        }
    }
}
