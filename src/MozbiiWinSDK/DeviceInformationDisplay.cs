/*
 * Wraps a Windows DeviceInformation so XAML can bind to it. Every getter except GlyphBitmapImage
 * reads straight through to the wrapped object, and change notices go out through
 * INotifyPropertyChanged. The constructor stores the object and starts loading its glyph image in
 * the background, so a new instance has a null GlyphBitmapImage until that load finishes and
 * announces it. Update applies a DeviceInformationUpdate to the wrapped object in place and then
 * raises PropertyChanged for the values it exposes, so bound views refresh without needing a new
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Windows.Devices.Enumeration;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml;
using Windows.Storage.Streams;

namespace MozbiiWinSDK
{
    public class DeviceInformationDisplay : INotifyPropertyChanged
    {
        private DeviceInformation deviceInfo;

        public DeviceInformationDisplay(DeviceInformation deviceInfoIn)
        {
            deviceInfo = deviceInfoIn;
            // This call is not awaited: the constructor returns at the method's first await, so
            // callers get the object before the glyph exists.
            UpdateGlyphBitmapImage();
        }

        public DeviceInformationKind Kind
        {
            get
            {
                return deviceInfo.Kind;
            }
        }

        public string Id
        {
            get
            {
                return deviceInfo.Id;
            }
        }

        public string Name
        {
            get
            {
                return deviceInfo.Name;
            }
        }

        public BitmapImage GlyphBitmapImage
        {
            get;
            private set;
        }

        public bool CanPair
        {
            get
            {
                return deviceInfo.Pairing.CanPair;
            }
        }

        public bool IsPaired
        {
            get
            {
                return deviceInfo.Pairing.IsPaired;
            }
        }

        public IReadOnlyDictionary<string, object> Properties
        {
            get
            {
                return deviceInfo.Properties;
            }
        }

        public DeviceInformation DeviceInformation
        {
            get
            {
                return deviceInfo;
            }

            private set
            {
                deviceInfo = value;
            }
        }

        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            // This changes the wrapped object itself, so the read-through getters return the new
            // values at once; the notices below only tell bindings to read again.
            deviceInfo.Update(deviceInfoUpdate);

            // Each name must match a property name exactly, because bindings match on the string.
            OnPropertyChanged("Kind");
            OnPropertyChanged("Id");
            OnPropertyChanged("Name");
            OnPropertyChanged("DeviceInformation");
            OnPropertyChanged("CanPair");
            OnPropertyChanged("IsPaired");
        }

        /// <summary>
        /// Loads the device's glyph thumbnail into GlyphBitmapImage and announces it. A BitmapImage
        /// can be made only on a XAML thread; elsewhere, as in a console program, GlyphBitmapImage
        /// stays null, since a failure in this async void method would end the process.
        /// </summary>
        private async void UpdateGlyphBitmapImage()
        {
            try
            {
                DeviceThumbnail deviceThumbnail = await deviceInfo.GetGlyphThumbnailAsync();
                BitmapImage glyphBitmapImage = new BitmapImage();
                await glyphBitmapImage.SetSourceAsync(deviceThumbnail);
                GlyphBitmapImage = glyphBitmapImage;
                OnPropertyChanged("GlyphBitmapImage");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(" UpdateGlyphBitmapImage Error " + ex.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied first so that a handler removed on another thread between the
            // null check and the call cannot leave a null to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
