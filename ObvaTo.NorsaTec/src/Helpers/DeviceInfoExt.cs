using Xamarin.Essentials;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Сведения об устройстве для передачи на сервер
    /// </summary>
    public static class DeviceInfoExt
    {
        /// <summary>
        /// Производитель и модель устройства, например "Samsung SM-A515F"
        /// </summary>
        public static string GetModelDevice()
        {
            return $"{DeviceInfo.Manufacturer} {DeviceInfo.Model}".Trim();
        }
    }
}
