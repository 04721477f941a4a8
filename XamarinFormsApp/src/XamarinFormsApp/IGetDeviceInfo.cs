/*
 * Platform service that describes this device; the platform head registers it as a dependency.
 */
namespace XamarinFormsApp
{
    public interface IGetDeviceInfo
    {
        DeviceInfo GetDeviceInfo();
    }
}
