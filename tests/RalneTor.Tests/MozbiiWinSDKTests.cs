/*
 * Checks that the property converter reads one named entry and that the protection level choices
 * come in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MozbiiWinSDK;
using Windows.Devices.Enumeration;
using Xunit;

namespace RalneTor.Tests
{
    public class MozbiiWinSDKTests
    {
        [Fact]
        public void ConverterReadsTheNamedProperty()
        {
            GeneralPropertyValueConverter converter = new GeneralPropertyValueConverter();
            Dictionary<string, object> properties = new Dictionary<string, object>() { { "System.Devices.Aep.IsConnected", true } };

            // The stored value comes back as it was: a boxed true.
            Assert.Equal(true, converter.Convert(properties, typeof(object), "System.Devices.Aep.IsConnected", ""));
            // A value that is not a dictionary gives null, not an exception.
            Assert.Null(converter.Convert("not a dictionary", typeof(object), "System.Devices.Aep.IsConnected", ""));
            Assert.Null(converter.Convert(properties, typeof(object), null, ""));
            // A null or empty property name also gives null.
            Assert.Null(converter.Convert(properties, typeof(object), "", ""));
            // The converter works one way only, so ConvertBack throws.
            Assert.Throws<NotSupportedException>(() => converter.ConvertBack(true, typeof(object), null, ""));
        }

        [Fact]
        public void SelectorsGivesTheFourChoicesInANewList()
        {
            List<ProtectionLevelSelectorInfo> selectors = ProtectionSelectorChoices.Selectors;

            // The expected order is Default, None, Encryption, then EncryptionAndAuthentication.
            Assert.Equal(new[] { DevicePairingProtectionLevel.Default, DevicePairingProtectionLevel.None, DevicePairingProtectionLevel.Encryption, DevicePairingProtectionLevel.EncryptionAndAuthentication },
                selectors.Select(s => s.ProtectionLevel));
            Assert.Equal("Encryption and authentication", selectors[3].DisplayName);
            // Clearing the returned list and reading Selectors again still gives four choices. So
            // each read must build a new list, and a caller's change cannot reach later readers.
            selectors.Clear();
            Assert.Equal(4, ProtectionSelectorChoices.Selectors.Count);
        }
    }
}
