/*
 * Code-behind for a page that lists payment templates. It builds a TemplatesViewModel, binds it as
 * the page's context, and reloads it whenever any Page sends the "OnRefreshTemplates" message.
 * Taps reach EnterItem by a platform-specific route: Android uses the list's ItemTapped event, and
 * iOS uses a tap recognizer attached to each row's StackLayout. The delete and edit buttons read
 * their template from their own binding context.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Media;
using Plugin.Media.Abstractions;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemplatesView : ContentPage, IBaseViewModelPage
    {
        public TemplatesViewModel ViewModel { get; private set; }
        public TemplatesView()
        {
            InitializeComponent();
            ViewModel = new TemplatesViewModel(this);
            BindingContext = ViewModel;

            // This page is the subscriber, so its own Send calls after a delete also land here and
            // reload the list.
            MessagingCenter.Subscribe<Page>(this, "OnRefreshTemplates", (sender) =>
            {
                ViewModel.Refresh();
            });
        }

        private async void Back_Clicked(object sender, EventArgs e) => await Navigation.PopAsync();

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (BindingContext == null) return;

            StackLayout sender1 = (sender as StackLayout);

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The handler can run more than once for the same layout, so the count check keeps
                // it to one recognizer. Without it, one tap would call EnterItem several times.
                if (sender1.GestureRecognizers.Count == 0)
                {
                    var singleTap = new TapGestureRecognizer();
                    singleTap.Tapped += List_TappedIOS;
                    sender1.GestureRecognizers.Add(singleTap);
                }
            }
        }

        public void List_TappedAndroid(object sender, ItemTappedEventArgs e)
        {
            // On iOS the row recognizer already handles taps, so returning here keeps the item
            // from being entered twice.
            if (Device.RuntimePlatform == Device.iOS) return;

            EnterItem(e.Item as ELTemplatesViewModel);
        }
        public void List_TappedIOS(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform != Device.iOS) return;

            BindableObject sender1 = (sender as BindableObject);

            if (sender1 == null) return;

            EnterItem(sender1.BindingContext as ELTemplatesViewModel);
        }
        private async void EnterItem(ELTemplatesViewModel item)
        {
            if (item == null) return;

            // An inactive template is never opened. The user sees an alert that it is outdated,
            // the template is deleted, and the refresh message rebuilds the list without it.
            if (!item.IsActive)
            {
                await DisplayAlert(null, "Шаблон платежа устарел!", "OK");
                
                await ViewModel.DeleteTemplate(item);

                MessagingCenter.Send<Page>(this, "OnRefreshTemplates");
            }
            else await Navigation.PushAsync(new OperationView(0, item.Id, 0, item.Name, item.Template.BigImage, null, ""), false);
        }

        private async void DelTemplate_Clicked(object sender, EventArgs e)
        {
            ImageButton button = (sender as ImageButton);

            if (button == null) return;

            ELTemplatesViewModel item = (button.BindingContext as ELTemplatesViewModel);

            if (item == null) return;

            await ViewModel.DeleteTemplate(item);

            MessagingCenter.Send<Page>(this, "OnRefreshTemplates");
        }
        
        private async void EditTemplate_Clicked(object sender, EventArgs e)
        {
            ImageButton button = (sender as ImageButton);

            if (button == null) return;

            ELTemplatesViewModel item = (button.BindingContext as ELTemplatesViewModel);

            if (item == null) return;

            // Editing passes only the template, with null for the first two arguments and an empty
            // string for the third.
            await Navigation.PushAsync(new TemplateView(null, null, string.Empty, item.Template), false);
        }
    }
}
