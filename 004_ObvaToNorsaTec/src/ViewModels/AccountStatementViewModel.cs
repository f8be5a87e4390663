using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.EL.ViewModels;
using System.Collections.ObjectModel;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Wraps an already grouped list of statement operations with a title; the collection is a
    /// copy, so later changes to the passed list are not reflected.
    /// </summary>
    public class CardOperationsViewModel : BaseViewModel
    {
        public string Title { get; }
        public ObservableCollection<Grouping<string, ELCardStatementOperationViewModel>> Operations { get; }

        public CardOperationsViewModel(string title, IList<Grouping<string, ELCardStatementOperationViewModel>> operations)
        {
            Title = title;
            Operations = new ObservableCollection<Grouping<string, ELCardStatementOperationViewModel>>(operations);
        }
    }

    /// <summary>
    /// Loads a card's operations for the chosen period, groups them by date caption and can save
    /// the same period as a PDF.
    /// </summary>
    public class CardStatementViewModel : BaseViewModel
    {
        #region Свойства

        private IBaseViewModelPage _page;
        private CardData _card;
        private bool _isRefreshing;
        private bool _isVisibleIndicator;
        private bool _isEditable;
        private string _shortInfo;

        /// <summary>
        /// Выбранная дата начала
        /// </summary>
        public DateTime DateBegin { get; set; }
        /// <summary>
        /// Выбранная дата окончания
        /// </summary>
        public DateTime DateEnd { get; set; }

        public ICommand RefreshCommand { get; protected set; }
        public ICommand SaveCommand { get; protected set; }

        public ObservableCollection<Grouping<string, ELCardStatementOperationViewModel>> Operations { get; private set; }

        /// <summary>
        /// Признак обновления данных
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }
        /// <summary>
        /// Индикатор обновления данных
        /// </summary>
        public bool IsVisibleIndicator
        {
            get
            {
                return _isVisibleIndicator;
            }
            set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged(nameof(IsVisibleIndicator));
                }
                // Runs on every set, even when the value is unchanged, so date selection is
                // disabled exactly while the indicator is shown.
                IsEditable = !_isVisibleIndicator;
            }
        }
        /// <summary>
        /// Признак доступности выбора дат
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }
        /// <summary>
        /// Признак доступности сохранения
        /// </summary>
        public bool IsViSave => BankClientService.GetUserMode() == UserEnvironment.Type.IssuedUser;

        public string ShortInfo
        {
            get
            {
                return _shortInfo;
            }
            private set
            {
                if (_shortInfo != value)
                {
                    _shortInfo = value;
                    OnPropertyChanged(nameof(ShortInfo));
                }
            }
        }

        #endregion

        public CardStatementViewModel(IBaseViewModelPage page, CardData card)
        {
            _page = page;
            _page.Title = "Выписка по карте";
            _card = card;

            Operations = new ObservableCollection<Grouping<string, ELCardStatementOperationViewModel>>();
            RefreshCommand = new Command(Refresh);
            SaveCommand = new Command(SaveStatement);

            // Default period is the last month up to today, e.g. today 15 March gives 15 February
            // to 15 March.
            DateBegin = DateTime.Today.AddMonths(-1);
            DateEnd = DateTime.Today;

            IsRefreshing = false;
            IsVisibleIndicator = false;

            // Loading starts as soon as the view model is built; the async void call is not
            // awaited.
            Refresh();
        }

        /// <summary>
        /// Обновить выписку
        /// </summary>
        public async void Refresh()
        {
            // The pull-to-refresh flag is cleared at once; IsVisibleIndicator is the busy guard
            // that rejects a second refresh while one is running.
            IsRefreshing = false;
            if (IsVisibleIndicator)
                return;

            try
            {
                if (!BankClientService.HasInternetConnection)
                {
                    // With no connection the user is logged out but the request is still
                    // attempted, and its failure falls to the catch below.
                    BankClientService.OnLogout();
                }
                IsVisibleIndicator = true;
                // Requests at most 1000 operations for the card and period; data.Size is shown as
                // the total and may differ from the loaded count.
                var data = await BankClientService.GetCardStatement(1000, 0, 1, DateBegin, DateEnd, _card.Id);

                ShortInfo = $"Карта: {_card.Alias}\nВсего операций: {data.Size}";

                // Clearing happens only after a successful response, so a failed refresh keeps the
                // previous list.
                Operations.Clear();
                if (data.Operations.Count > 0)
                {
                    List<ELCardStatementOperationViewModel> temp = new List<ELCardStatementOperationViewModel>(data.Operations.Count);
                    foreach(var item in data.Operations)
                    {
                        temp.Add(new ELCardStatementOperationViewModel(item, data.CurrencySymbol, _card.Alias, _card.Number, _card.ExpDate, _card.CodeCardImage));
                    }

                    // Groups keep the order in which each date caption first appears in the
                    // response.
                    foreach (var group in from p in temp group p by p.DateCaption into g select new Grouping<string, ELCardStatementOperationViewModel>(g.Key, g))
                        Operations.Add(group);
                }
            }
            catch (Exception exception)
            {
                // Errors are shown only while a session is authorised, so failures caused by
                // logout stay silent.
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Сохранить выписку в pdf-файл
        /// </summary>
        public async void SaveStatement()
        {
            try
            {
                // Save has no busy guard of its own; it only raises the indicator, which also
                // blocks date editing.
                IsVisibleIndicator = true;
                var importModel = await BankClientService.GetCardStatementFileAsync(_card.Id, DateBegin, DateEnd);
                await BankClientService.FileDownloadAndShare(importModel.PdfPath, "Statement.pdf", "Выписка");
            }
            catch (Exception exception)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }
    }
}
