/*
 * Looks up a resource by key, preferring the page's own dictionary and falling back to the
 * application-wide resources.
 */
using ObvaTo.NorsaTec.ViewModels;

using Xamarin.Forms;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CardContractView : ContentPage, IBaseViewModelPage
    {
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Unlike the page lookup above, this indexes the application dictionary directly
            // without first testing whether the key exists.
            return Application.Current.Resources[key];
        }
    }
}
