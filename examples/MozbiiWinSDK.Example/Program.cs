using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace MozbiiWinSDK.Example
{
    /// <summary>
    /// Prints the protection level choices, a new DeviceSelectorInfo and one property read from a
    /// device property dictionary; on Windows it also lists the devices found.
    /// </summary>
    class Program
    {
        static void Main()
        {
            foreach (ProtectionLevelSelectorInfo choice in ProtectionSelectorChoices.Selectors)
            {
                Console.WriteLine("Protection level: " + choice.DisplayName + " (" + choice.ProtectionLevel + ")");
            }

            DeviceSelectorInfo selectorInfo = new DeviceSelectorInfo() { DisplayName = "All devices" };
            Console.WriteLine("Selector: " + selectorInfo.DisplayName + ", class " + selectorInfo.DeviceClassSelector + ", kind " + selectorInfo.Kind);

            Dictionary<string, object> properties = new Dictionary<string, object>() { { "System.Devices.Aep.IsConnected", true } };
            object isConnected = new GeneralPropertyValueConverter().Convert(properties, typeof(object), "System.Devices.Aep.IsConnected", "");
            Console.WriteLine("System.Devices.Aep.IsConnected: " + isConnected);

            if (OperatingSystem.IsWindows())
            {
                ListDevices().Wait();
            }
        }

        /// <summary>
        /// Each device is wrapped as a bound device list would wrap it.
        /// </summary>
        static async Task ListDevices()
        {
            foreach (DeviceInformation deviceInfo in await DeviceInformation.FindAllAsync())
            {
                DeviceInformationDisplay device = new DeviceInformationDisplay(deviceInfo);
                Console.WriteLine(device.Name + ", " + device.Kind + ", paired: " + device.IsPaired);
            }
        }
    }
}
