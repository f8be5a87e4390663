/*
 * A single async call that checks and requests notification permission, giving a bool result.
 */
using System.Threading.Tasks;

namespace ObvaTo.VelneLin.Services;

public interface IPostNotificationPermissionService
{
    Task<bool> CheckAndRequestPermissions();
}
