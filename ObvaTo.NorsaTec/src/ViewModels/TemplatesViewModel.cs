/*
 * Lists templates from the service, split by mode. IsPeriodMode shows templates with Period
 * greater than 0, and IsOnceMode shows those with Period 0. Every set of IsPeriodMode flips
 * IsOnceMode and reloads through Refresh, and the constructor sets it, so the list starts loading
 * on creation. DeleteTemplate asks the user, deletes on the server, and then removes the item
 * locally. IsViTemplatesNull tells the view when the shown list is empty.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class TemplatesViewModel : BaseViewModel
    {
        IBaseViewModelPage _page;
        bool _isVisibleIndicator;
        bool _isPeriodMode;
        bool _isOnceMode;
        bool _isViTemplatesNull;
        /// <summary>
        /// Each item is given this view model as well as its template.
        /// </summary>
        public ObservableCollection<ELTemplatesViewModel> ListTemplates { get; private set; }
        public TemplatesViewModel(IBaseViewModelPage page)
        {
            _page = page;
            ListTemplates = new ObservableCollection<ELTemplatesViewModel>();
            // Starts the first Refresh.
            IsPeriodMode = false;
        }
        public bool IsVisibleIndicator
        {
            get
            {
                return _isVisibleIndicator;
            }
            set
            {
                if(_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged(nameof(IsVisibleIndicator));
                }
            }
        }

        public bool IsPeriodMode
        {
            get
            {
                return _isPeriodMode;
            }
            set
            {
                // No equality check, so every set reloads the list, even with the same value.
                _isPeriodMode = value;
                OnPropertyChanged(nameof(IsPeriodMode));
                IsOnceMode = !_isPeriodMode;
                // async void, so the setter returns before the list is loaded.
                Refresh();
            }
        }
        public bool IsOnceMode
        {
            get
            {
                return _isOnceMode;
            }
            set
            {
                if(_isOnceMode != value)
                {
                    _isOnceMode = value;
                    OnPropertyChanged(nameof(IsOnceMode));
                }
            }
        }
        public bool IsViTemplatesNull
        {
            get
            {
                return _isViTemplatesNull;
            }
            private set
            {
                if (_isViTemplatesNull != value)
                {
                    _isViTemplatesNull = value; 
                    OnPropertyChanged(nameof(IsViTemplatesNull));
                }
            }
        }
        public async void Refresh()
        {
            try
            {
                // Without internet the service's OnLogout is called, and loading is still
                // attempted after it.
                if (!BankClientService.HasInternetConnection)
                    BankClientService.OnLogout();
                IsVisibleIndicator = true;
                var templates = await BankClientService.GetTemplatesAsync(1000, 0);
                // Cleared only after the load returns, so on a failure the old list stays.
                ListTemplates.Clear();
                if (templates.Count > 0)
                    foreach(var templ in templates)
                        if ((IsPeriodMode && templ.Period > 0) || (!IsPeriodMode && templ.Period == 0))
                            ListTemplates.Add(new ELTemplatesViewModel(templ, this));
                IsViTemplatesNull = ListTemplates.Count == 0;
            }
            catch (Exception ex)
            {
                if(BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }
        public async System.Threading.Tasks.Task DeleteTemplate(ELTemplatesViewModel templ)
        {
            // Stops at once unless the user confirms in the dialog.
            bool answer = await _page?.DisplayAlert(null, "Удалить шаблон?", "Да", "Отмена");
            if (!answer)
                return;
            try
            {
                IsVisibleIndicator = true;
                await BankClientService.DeleteTemplateAsync(templ.Id);
                // The item is removed locally only after the server delete succeeds, and only if
                // it is still in the list.
                if (ListTemplates.IndexOf(templ) >= 0)
                    ListTemplates.Remove(templ);
                IsViTemplatesNull = ListTemplates.Count == 0;
            }
            catch (Exception ex)
            {
                if(BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }
    }
}
