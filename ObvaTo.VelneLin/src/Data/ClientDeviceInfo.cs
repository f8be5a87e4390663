/*
 * Carries a device's identifier, app version, OS, model, push-notification token and push setting.
 */
namespace ObvaTo.VelneLin.Data
{
    public class ClientDeviceInfo
    {
        public string DeviceId;
        public string AppVersion { get; set; }
        public string OS { get; set; }
        public string Model { get; set; }
        public string PushToken { get; set; }
        public bool PushEnabled { get; set; }
    }
}
