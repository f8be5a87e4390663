/*
 * Builds the row cell for a list of named items: a ViewCell holding a padded StackLayout with one
 * label bound to Name. Colors and styles come from FindResource, which searches the elements in
 * parentValues before the application resources, so parentValues should be set before
 * LoadDataTemplate runs.
 */
#pragma warning disable 1591

using System;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.Views
{ 
    public partial class  CardView : global::Xamarin.Forms.ContentPage, IBaseViewModelPage
    {
        private sealed class NameCellTemplate {
            internal Object[] parentValues;
            internal CardView root;
            
            internal Object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var layout = new StackLayout();
                var label = new Label();

                // The background setting applies only on iOS, and the cast throws if the resource
                // is not a Color.
                cell.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Cell.DefaultBackgroundColorProperty, (Color)FindResource("GalbelixWhiteWhiteGray"));

                layout.Margin = new Thickness(20, 0);
                layout.HorizontalOptions = LayoutOptions.FillAndExpand;
                layout.Padding = new Thickness(10);
                layout.Spacing = 0;

                // The binding resolves against each row's BindingContext.
                label.SetBinding(Label.TextProperty, "Name");
                label.FontSize = 18;
                // The FontSize set above and the FontFamily set below are local values, so they
                // take precedence over the style's setters.
                label.Style = (Style)FindResource("GalbelixCaptionLabel");
                label.Margin = new Thickness(0);
                label.FontFamily = "Raleway-Medium";

                layout.Children.Add(label);
                cell.View = layout;
                return cell;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Searches parents in array order, so the first element defining the key
                        // wins, and entries that are not a VisualElement are skipped.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                // This is the fallback, and the indexer throws when the key is absent here too.
                return Application.Current.Resources[key];
            }
        }
        
        partial class bx {
            internal Object[] parentValues;
            internal CardView root;
        }
    }
}

#pragma warning restore 1591
