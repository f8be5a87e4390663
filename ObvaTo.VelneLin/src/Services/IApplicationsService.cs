/*
 * Platform hooks to launch an app, check that it is installed and open its store page.
 */
using System.Threading.Tasks;

namespace ObvaTo.VelneLin.Services;

public interface IApplicationsService
{
    bool LaunchApp(string packageNameOrUri);

    bool CheckAppInstalled(string packageNameOrUri);

    Task OpenAppPageInMarket(string appId);
}
