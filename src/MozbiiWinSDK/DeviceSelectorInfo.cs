/*
 * Plain settings types for choosing devices. DeviceSelectorInfo names a device class, a kind and a
 * selector string. Two structs each pair a display name with either enumeration kinds or a pairing
 * protection level. ProtectionSelectorChoices lists the four protection levels with their labels.
 */
using Windows.Devices.Enumeration;
using System.Collections.Generic;

namespace MozbiiWinSDK
{
    public class DeviceSelectorInfo
    {
        /// <summary>
        /// These defaults make an unconfigured selector cover all device classes, with no specific
        /// kind.
        /// </summary>
        public DeviceSelectorInfo()
        {
            Kind = DeviceInformationKind.Unknown;
            DeviceClassSelector = DeviceClass.All;
        }

        public string DisplayName { get; set; }
        public DeviceClass DeviceClassSelector { get; set; }

        public DeviceInformationKind Kind { get; set; }

        public string Selector { get; set; }
    }

    public struct DeviceInformationKindChoice
    {
        public string DisplayName { get; set; }

        public DeviceInformationKind[] DeviceInformationKinds { get; set; }
    }

    public struct ProtectionLevelSelectorInfo
    {
        public string DisplayName { get; set; }

        public DevicePairingProtectionLevel ProtectionLevel { get; set; }
    }

    public static class ProtectionSelectorChoices
    {
        public static List<ProtectionLevelSelectorInfo> Selectors
        {
            get
            {
                // Each read builds a fresh list, so a caller that edits its copy does not change
                // what later callers get.
                return new List<ProtectionLevelSelectorInfo>()
                {
                    { new ProtectionLevelSelectorInfo() {DisplayName="Default", ProtectionLevel=DevicePairingProtectionLevel.Default} },
                    { new ProtectionLevelSelectorInfo() {DisplayName="None", ProtectionLevel=DevicePairingProtectionLevel.None} },
                    { new ProtectionLevelSelectorInfo() {DisplayName="Encryption", ProtectionLevel=DevicePairingProtectionLevel.Encryption} },
                    { new ProtectionLevelSelectorInfo() {DisplayName="Encryption and authentication", ProtectionLevel=DevicePairingProtectionLevel.EncryptionAndAuthentication} }
                };
            }
        }
    }
}
