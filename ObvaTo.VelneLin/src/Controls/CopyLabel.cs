/*
 * A label whose Text is copied to the clipboard on request. After copying it climbs the parent
 * chain to the nearest NavigationPage and shows an alert there.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Controls
{
    public class CopyLabel : Label
    {
        public async void CopyToClipboard()
        {
            await Clipboard.SetTextAsync(Text);

            Element parent = Parent;
            if (parent != null)
                while (!(parent is NavigationPage))
                {
                    parent = parent.Parent;
                    // If the root is reached without finding a NavigationPage, parent ends up null
                    // and no alert is shown.
                    if (parent == null)
                        break;
                }

            if (parent is NavigationPage)
                await ((Page)(NavigationPage) parent).DisplayAlert(null, "Скопировано.", "OK");
        }
    }
}
