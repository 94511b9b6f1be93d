/*
 * Builds one string describing the device from Xamarin.Essentials DeviceInfo: type, idiom,
 * manufacturer, model, platform, OS version and name, each written as *Label->value.
 */
using Xamarin.Essentials;

namespace NormeDor.Services
{
    internal static class DeviceInfos
    {
        internal static string GetClientName()
        {
            return "*DeviceType->" + DeviceInfo.DeviceType.ToString() + "*Idiom->" + DeviceInfo.Idiom.ToString() + "*Manufacturer->" + DeviceInfo.Manufacturer + "*DeviceModel->" + DeviceInfo.Model + "*Platform->" + DeviceInfo.Platform.ToString() +
                "*OperatingSystemVersionNumber->" + DeviceInfo.VersionString + "*DeviceName->" + DeviceInfo.Name;
        }
    }
}
