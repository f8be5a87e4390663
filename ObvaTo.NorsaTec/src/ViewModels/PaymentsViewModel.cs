/*
 * Backs a payments screen by filling lists of catalog entries, transfer entries and up to ten
 * payment templates, and by tracking a notification badge and chat icon. The constructor starts
 * Refresh at once without waiting for it. Refresh first clears every list, then runs two stages,
 * notifications with templates and then the catalog tree, each in its own try block so that an
 * exception in the first still lets the second run. Errors become page alerts only while the
 * session is authenticated, and the busy indicator is reset after each stage.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class PaymentsViewModel : BaseViewModel
    {
        PaymentsView _page;

        /// <summary>
        /// TransferCatalog and PaymentsCatalog are set only when a matching top-level catalog is
        /// found, and Refresh never resets them, so they keep the last match.
        /// </summary>
        public CatalogData TransferCatalog;
        string _chatImage;
        int _notifyCount;
        bool _isViIndicator;
        bool _isViCanQrScan;
        bool _isAnyTemplates;

        public bool IsModal { get; private set; }
        public bool IsNotModal { get => !IsModal; }

        public CatalogData PaymentsCatalog { get; private set; }
        /// <summary>
        /// Both visibility flags count their collection on each read. Collection changes do not
        /// notify them, so Refresh raises their notifications at the end.
        /// </summary>
        public bool IsTransferCatalogVisible => TransferCatalogs.Count() > 0;
        public bool IsPaymentsCatalogVisible => Catalogs.Count() > 0;


        public PaymentsViewModel(PaymentsView page, bool isModal)
        {
            _page = page;
            IsModal = isModal;

            Catalogs = new ObservableCollection<ELCatalogViewModel>();
            TransferCatalogs = new ObservableCollection<ELCatalogViewModel>();
            Templates = new ObservableCollection<ELTemplatesViewModel>();

            ChatImage = "chat.png";
            IsViIndicator = false;
            IsViCanQrScan = false;
            IsAnyTemplates = false;
            
            // Refresh is async void, so the constructor returns before any data arrives.
            Refresh();
        }

        public string ChatImage
        {
            get { return _chatImage; }
            set
            {
                if (_chatImage != value)
                {
                    _chatImage = value;
                    OnPropertyChanged("ChatImage");
                }
            }
        }

        public int NotifyCount
        {
            get { return _notifyCount; }
            set
            {
                if (_notifyCount != value)
                {
                    _notifyCount = value;
                    OnPropertyChanged("NotifyCount");
                    OnPropertyChanged("NotifyCountVisible");
                }
            }
        }

        /// <summary>
        /// The badge shows only for 1 to 9 notifications. At 10 or more it is hidden, and ChatImage
        /// switches to chat_new_many.png instead.
        /// </summary>
        public bool NotifyCountVisible => NotifyCount != 0 && NotifyCount < 10;

        public bool IsViIndicator
        {
            get { return _isViIndicator; }
            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged("IsViIndicator");
                }
            }
        }


        public bool IsViCanQrScan
        {
            get { return _isViCanQrScan; }
            set
            {
                if (_isViCanQrScan != value)
                {
                    _isViCanQrScan = value;
                    OnPropertyChanged("IsViCanQrScan");
                }
            }
        }

        public bool IsAnyTemplates
        {
            get { return _isAnyTemplates; }
            set
            {
                if (_isAnyTemplates != value)
                {
                    _isAnyTemplates = value;
                    OnPropertyChanged("IsAnyTemplates");
                }
            }
        }

        public ObservableCollection<ELCatalogViewModel> Catalogs { get; set; }
        public ObservableCollection<ELCatalogViewModel> TransferCatalogs { get; set; }
        public ObservableCollection<ELTemplatesViewModel> Templates { get; }

        public async void Refresh()
        {
            // The lists are emptied before the session check, so an unauthenticated refresh leaves
            // the screen blank rather than stale.
            Catalogs.Clear();
            TransferCatalogs.Clear();
            Templates.Clear();
            if (!BankClientService.Session.HasAuth)
                return;
            // QR scanning is offered only when the API state carries a non-empty barcode operation
            // code.
            IsViCanQrScan = !string.IsNullOrEmpty(BankClientService.ApiState.OperationCodeOfBarcode);
            try
            {
                if (!BankClientService.HasInternetConnection)
                {
                    BankClientService.OnLogout();
                    // This return sits inside the first try block, so the finally still resets the
                    // indicator but the catalog stage is skipped entirely.
                    return;
                }
                else
                {
                    IsViIndicator = true;

                    // Notifications whose State equals 2 are left out of the count.
                    var notifies = (await BankClientService.GetNotifies()).Where(n => n.State != 2).ToList();
                    NotifyCount = notifies.Count;
                    // For example, 0 notifications gives chat.png, 5 gives chat_new.png and 12
                    // gives chat_new_many.png.
                    if (NotifyCount == 0)
                        ChatImage = "chat.png";
                    else if (NotifyCount < 10)
                        ChatImage = "chat_new.png";
                    else
                        ChatImage = "chat_new_many.png";
                    List<TemplateData> templates = await BankClientService.GetTemplatesAsync(1000);
                    if(templates.Count>0)
                    {
                        // count starts at 10 and drops by one per added template, so at most ten
                        // are added. With 25 templates, the loop stops after the tenth.
                        int count = 10;
                        foreach(TemplateData templateData in templates)
                        {
                            Templates.Add(new ELTemplatesViewModel(templateData));
                            --count;
                            if (count <= 0)
                                break;
                        }
                    }
                    // This uses the full fetched count, so it is true whenever any template
                    // exists, even though only ten are shown.
                    IsAnyTemplates = templates.Count > 0;
                }

            }
            catch (Exception e)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
            }

            try
            {
                // Unlike the first stage, a missing connection here triggers logout but does not
                // stop the catalog request.
                if (!BankClientService.HasInternetConnection)
                    BankClientService.OnLogout();
                IsViIndicator = true;
                // Catalog 0 serves as the root, and only its direct children and their children
                // are read.
                CatalogData rootCatalog = await BankClientService.GetCatalogAsync(0);
                foreach (CatalogData catalogData in rootCatalog.Childrens)
                {
                    // The Summary check guards the whole if/else chain, so summary catalogs are
                    // skipped in every case. Captions are compared after ToLower, so any letter
                    // case matches.
                    if(catalogData.CatalogType != CatalogsTypes.Summary)
                        if (catalogData.Caption.ToLower() == "переводы")
                        {
                            TransferCatalog = catalogData;
                            if(catalogData.Childrens !=null && catalogData.Childrens.Count > 0)
                                foreach(CatalogData children in catalogData.Childrens)
                                    TransferCatalogs.Add(new ELCatalogViewModel(children));
                        }
                        else if (catalogData.Caption.ToLower() == "платежи")
                        {
                            PaymentsCatalog = catalogData;
                            if (catalogData.Childrens != null && catalogData.Childrens.Count > 0)
                                foreach (CatalogData children in catalogData.Childrens)
                                    Catalogs.Add(new ELCatalogViewModel(children));
                        }
                        else
                        {
                            // Children of any other non-summary top-level catalog are merged into
                            // Catalogs alongside the payments entries.
                            if(catalogData.Childrens != null && catalogData.Childrens.Count > 0)
                                foreach (CatalogData children in catalogData.Childrens)
                                    Catalogs.Add(new ELCatalogViewModel(children));
                        }
                }
            }
            catch (Exception e)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
            }

            // These are raised after both stages, including after errors, because the computed
            // flags have no link to the collections' own change events.
            OnPropertyChanged("IsTransferCatalogVisible");
            OnPropertyChanged("IsPaymentsCatalogVisible");
        }
    }
}
