
/*
 * Pairs SbpGetUidInfoView with the shared base view model and hands the base constructor a fixed
 * caption string.
 */
namespace ObvaTo.NorsaTec.Views
{
    public class SbpGetUidInfoViewModel : ObvaTo.VelneLin.ViewModels.SbpGetUidInfoBaseViewModel, ObvaTo.VelneLin.ViewModels.IViewModel<SbpGetUidInfoView>
    {
        public SbpGetUidInfoViewModel()
            : base("Сканирование QR СБП")
        { }
    }
}
