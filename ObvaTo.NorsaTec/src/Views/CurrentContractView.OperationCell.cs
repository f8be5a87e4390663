/*
 * Builds, in code, the list cell that shows one sum item: a rounded white frame holding an icon, a
 * bold description and a formatted amount in one horizontal row. Colours and styles are looked up
 * through FindResource, and every displayed value is bound by property name to the cell's
 * BindingContext.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
	public partial class CurrentContractView : ContentPage, IBaseViewModelPage
	{
		/// <summary>
		/// Checks the page's own resource dictionary first and falls back to the application's, so
		/// a page-level key overrides an application-level key with the same name.
		/// </summary>
		object FindResource( string key )
		{
			if ( Resources != null && Resources.TryGetValue( key, out var value ) )
				return value;
			// A key missing from both dictionaries fails here rather than returning null.
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Returns a new cell on every call, with no data of its own until a BindingContext that
		/// exposes the bound properties is set on it.
		/// </summary>
		ViewCell CreateSumItemCell()
		{
			var cell = new ViewCell();

			var frame = new Frame
			{
				BackgroundColor = (Color)FindResource( "GalbelixWhite" ),
				CornerRadius = 10,
				Margin = new Thickness( 16, 6, 16, 6 ),
				Padding = new Thickness( 14, 20 )
			};

			var rowLayout = new StackLayout
			{
				Margin = new Thickness( 0 ),
				Padding = new Thickness( 0 ),
				Spacing = 14,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill
			};

			var icon = new Image
			{
				Margin = new Thickness( 0, 5 ),
				WidthRequest = 40,
				HeightRequest = 40,
				MinimumHeightRequest = 40,
				MinimumWidthRequest = 40,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			icon.SetBinding( Image.SourceProperty, "Icon" );
			rowLayout.Children.Add( icon );

			var descriptionLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness( 0 ),
				Padding = new Thickness( 0 ),
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			var descriptionLabel = new Label();
			descriptionLabel.SetBinding( Label.TextProperty, "Description" );
			descriptionLabel.FontFamily = "Raleway-Medium";
			descriptionLabel.FontSize = 15;
			// Locally set font values take precedence over this style's setters, whatever order
			// they are assigned in.
			descriptionLabel.Style = (Style)FindResource( "GalbelixDataLabel" );
			descriptionLabel.Margin = new Thickness( 0 );
			descriptionLabel.HorizontalOptions = LayoutOptions.Start;
			descriptionLabel.VerticalOptions = LayoutOptions.Center;
			descriptionLabel.FontAttributes = FontAttributes.Bold;
			descriptionLayout.Children.Add( descriptionLabel );

			rowLayout.Children.Add( descriptionLayout );

			var sumLabel = new SumLabel();
			sumLabel.SetBinding( SumLabel.SumProperty, "SumSum" );
			sumLabel.SetBinding( SumLabel.CurrencySymbolProperty, "CurrencySymbol" );
			// Keeps the amount at least 200 units wide, while the FillAndExpand description takes
			// whatever width remains.
			sumLabel.SetValue( VisualElement.MinimumWidthRequestProperty, 200d );
			sumLabel.SetBinding( SumLabel.FontSizeProperty, "SumFontSize" );
			sumLabel.SetValue( View.VerticalOptionsProperty, LayoutOptions.Center );
			sumLabel.SetValue( View.HorizontalOptionsProperty, LayoutOptions.End );
			sumLabel.SetValue( SumLabel.FontFamilyProperty, "Raleway-Medium" );
			rowLayout.Children.Add( sumLabel );

			frame.Content = rowLayout;
			cell.View = frame;
			return cell;
		}
	}
}
