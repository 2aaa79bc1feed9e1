/*
 * Stops or restarts the product's Windows service and returns whether that worked.
 */
namespace SetupHelper.Service
{
    public interface IPelvatoWindowsServiceHelper
    {
        bool StopWindowsService();

        bool RestartWindowsService();
    }
}
