/*
 * Finds an HID device that matches a vendor, product and usage selector, polls it for colour input
 * reports and reads a Bluetooth LE battery level, passing each result to the main window. Three
 * one-shot timers drive the work: a scan timer, a colour poll timer and a battery timer. Each
 * callback re-arms its own timer. initWatcher starts the scan and poll timers. btConnect stores
 * the opened device that readColor polls, and a failed poll clears that state and restarts
 * scanning. After a connection, EnableGATTBatteryCharacteristic opens a matching battery service,
 * starts the battery timer and calls ReadBattery, which reports the level and then releases the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage.Streams;

using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

using Windows.Devices.HumanInterfaceDevice;


using System.Windows.Controls;
using System.Windows;
using Windows.Networking.Sockets;
using Windows.Networking;
using System.Threading;
using System.Diagnostics.Contracts;
using System.Windows.Media;
using Windows.Media.SpeechSynthesis;
using Windows.Media.Playback;

using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;
using Windows.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Media.Animation;

namespace RalneTor
{
    /// <summary>
    /// An empty page that can be used on its own or navigated to within a Frame.
    /// </summary>
    public partial class ColorPen : Page
    {
        /// <summary>
        /// Set only by InitHid, which leaves it true when the device could be opened for read and
        /// write.
        /// </summary>
        private bool isHid;

        /// <summary>
        /// Captured in the constructor; every notification goes through it, mostly from thread-pool
        /// threads started by the timer callbacks.
        /// </summary>
        private MainWindow rootPage;
        private HidDevice device;

        /// <summary>
        /// Last colour passed on. Only a different colour is reported again. The field starts with
        /// alpha 0 and every read colour has alpha 0xFF, so the first successful read is always
        /// reported.
        /// </summary>
        private Windows.UI.Color currentColor;
        /// <summary>
        /// Tracks the link state: reads move it to Connected and failures to Searching, and each
        /// change is acted on only once.
        /// </summary>
        private CoreBTStatus coreBTStatus;

        /// <summary>
        /// Delays in milliseconds between the end of one callback and its next tick; the timers are
        /// static, so every instance shares them.
        /// </summary>
        private int readColorFeq = 500;
        private static Timer colorReadTimer;

        private int btScanFeq = 3500;
        private static Timer scanBTTimer;

        private int batteryScanFeq = 60000;
        private static Timer scanBatteryTimer;
        public Guid COLOR_PEN_BLE_GUID = new Guid("00001f1f-0000-1000-8000-00805f9b34fb");

        private BluetoothLEDevice bluetoothLeDevice = null;

        /// <summary>
        /// Battery Level characteristic kept from the last successful read in
        /// EnableGATTBatteryCharacteristic; ReadBattery reads it again.
        /// </summary>
        private GattCharacteristic batteryCharacteristic = null;
        private GattCharacteristic notifyEventCharacteristic = null;

        /// <summary>
        /// Battery services found by the last search. gattBatteryService stays open only while a
        /// matching service has a read in progress.
        /// </summary>
        private DeviceInformationCollection batteryServices = null;
        private GattDeviceService gattBatteryService = null;


        private int batteryLevel = 0;
        private string batteryImage;
        private BatteryStatus batteryStatus = BatteryStatus.None;

        /// <summary>
        /// A battery service is used only when its device name contains this text.
        /// </summary>
        private string deviceName = "Insta";

        /// <summary>
        /// When false, btConnect does not start battery reading.
        /// </summary>
        public bool bEnableBatteryReading = true;


        /// <summary>
        /// These four values form the HID selector used by btConnect and InitHid; changeHIDconfig
        /// replaces them.
        /// </summary>
        private ushort vendorId = 0x2B0A;
        private ushort productId = 0x1000;

        private ushort usagePage = 0xFFA0;

        private ushort usageId = 0x01;



        public ColorPen()
        {
            this.InitializeComponent();
            rootPage = MainWindow.currentWindow;
        }

        /// <summary>
        /// Starts the first scan after 3.5 seconds and the first colour poll after 0.5 seconds.
        /// </summary>
        public void initWatcher()
        {
            //init core BT watcher
            createBTScanWatcher();

            //init read Report watcher
            createColorWatcher();
        }

        /// <summary>
        /// Takes effect at the next scan, because the selector is rebuilt on each btConnect call
        /// and is not applied to an already opened device.
        /// </summary>
        public void changeHIDconfig(ushort vid, ushort pid, ushort uPage, ushort uid)
        {
            vendorId = vid;
            productId = pid;
            usagePage = uPage;
            usageId = uid;
        }

        /// <summary>
        /// Changes which battery service names are accepted, starting with the next
        /// EnableGATTBatteryCharacteristic call.
        /// </summary>
        public void setDeviceName(string name)
        {
            this.deviceName = name;
        }

        /// <summary>
        /// One-shot: the period argument is Infinite, so the poll repeats only because
        /// readColorCallback calls Change.
        /// </summary>
        private void createColorWatcher()
        {
            colorReadTimer = new Timer(readColorCallback, null, readColorFeq, Timeout.Infinite);
        }

        /// <summary>
        /// Disposing any earlier timer first keeps a single scan timer running when scanning
        /// restarts after a failed read.
        /// </summary>
        private void createBTScanWatcher()
        {
            if (scanBTTimer != null)
                scanBTTimer.Dispose();

            scanBTTimer = new Timer(btScannerCallback, null, btScanFeq, Timeout.Infinite);
        }

        private async void btScannerCallback(object state)
        {
            // The timer is one-shot and is re-armed only after btConnect has been called, so
            // scans never overlap on timer ticks. btConnect is async void, so its awaited
            // work can still be running when the next tick starts.
            await Task.Run(() =>
            {
                btConnect();
                scanBTTimer.Change(btScanFeq, Timeout.Infinite);
            });
        }

        /// <summary>
        /// readColor is async void, so Change runs as soon as readColor reaches its first await.
        /// The 500 ms delay therefore counts from that point, not from the end of the read.
        /// </summary>
        private async void readColorCallback(object state)
        {
            await Task.Run(() =>
            {
                readColor();
                colorReadTimer.Change(readColorFeq, Timeout.Infinite);
            });
        }

        private async void readColor()
        {
            // With no device open, each tick only reports Disconnected and does not change
            // coreBTStatus, so polling continues until btConnect opens a device.
            if (device == null)
            {
                await Task.Run(() =>
                {
                    rootPage.NotifyUserWithMessage("No inputReport yet!", NotifyType.ReportInfoMessage, CoreBTStatus.Disconnected);
                    return;
                });
                return;
            }

            await Task.Run(async () =>
            {
                try
                {
                    // Requests the input report with ID 0x000c; any failure here or below is
                    // handled by the catch.
                    var result = await device.GetInputReportAsync(0x000c);
                    byte[] reportBytes = new byte[result.Data.Length];
                    // A report shorter than seven bytes makes the indexing below throw, and the
                    // catch treats it as a failed read.
                    DataReader.FromBuffer(result.Data).ReadBytes(reportBytes);

                    // Bytes 2, 4 and 6 become red, green and blue. For a report
                    // 0C-00-10-00-20-00-30 the colour is R 0x10, G 0x20, B 0x30.
                    var cc = Windows.UI.Color.FromArgb(0xFF, reportBytes[2], reportBytes[4], reportBytes[6]);
                    
                    if (currentColor != cc)
                    {
                        currentColor = cc;
                        // BitConverter.ToString gives dash-separated hex, for example "0C-00-10".
                        rootPage.NotifyUserWithMessage(BitConverter.ToString(reportBytes), NotifyType.ReportInfoMessage, CoreBTStatus.Connected);
                        rootPage.NotifyUserColorChanged(cc, reportBytes);
                    }
                    

                    //heart beat
                    if (coreBTStatus != CoreBTStatus.Connected)
                    {
                        // The first good read after a failure stops the scan timer, so scanning
                        // runs only while disconnected.
                        coreBTStatus = CoreBTStatus.Connected;
                        scanBTTimer.Dispose();
                    }
                }
                catch (Exception e)
                {
                    rootPage.NotifyUserWithMessage(" (Exception) device found but inputReport is null!  Rescanning BT... ", NotifyType.ReportInfoMessage, CoreBTStatus.Disconnected);

                    // The Searching guard makes a run of failures reset and restart scanning once.
                    // After the reset, device is null, so later ticks take the no-device path
                    // instead.
                    if (coreBTStatus != CoreBTStatus.Searching)
                    {
                        resetBLEdevice();

                        coreBTStatus = CoreBTStatus.Searching;
                        createBTScanWatcher();

                    }
                    
                }



            });
        }


        /// <summary>
        /// Opens only the first match, read-only, and overwrites device even when FromIdAsync
        /// returns null.
        /// </summary>
        public async void btConnect()
        {
            IReadOnlyList<DeviceInformation> HidDevices = await DeviceInformation.FindAllAsync(HidDevice.GetDeviceSelector(usagePage, usageId, vendorId, productId));

            if (HidDevices.Count > 0)
            {
                device = await HidDevice.FromIdAsync(HidDevices.ElementAt(0).Id, Windows.Storage.FileAccessMode.Read);
                if (device != null) 
                {
                    rootPage.NotifyUserWithMessage("HID Ready" + HidDevices.Count.ToString(), NotifyType.ReportInfoMessage, CoreBTStatus.Connected);

                    // The two-second pause comes before the battery search begins.
                    await System.Threading.Tasks.Task.Delay(2000);


                    if (bEnableBatteryReading)
                        EnableGATTBatteryCharacteristic();

                }
            }
            else
                rootPage.NotifyUserWithMessage("Not Found HID Device" + HidDevices.Count.ToString(), NotifyType.ReportInfoMessage, CoreBTStatus.Disconnected);
        }

        /// <summary>
        /// Checks whether the device can be opened for reading and writing, then disposes the
        /// handle at once; any exception counts as false.
        /// </summary>
        private async Task<bool> InitHid()
        {
            
            try
            {
                isHid = false;
                IReadOnlyList<DeviceInformation> result = await DeviceInformation.FindAllAsync(HidDevice.GetDeviceSelector(usagePage, usageId, vendorId, productId));
                if (result.Count > 0)
                {
                    HidDevice tempDevice = await HidDevice.FromIdAsync(result.ElementAt(0).Id, Windows.Storage.FileAccessMode.ReadWrite);
                    if (tempDevice != null)
                    {
                        isHid = true;
                        tempDevice.Dispose();
                    }
                }
                
            }
            catch
            {
                isHid = false;
            }

            return isHid;

        }

        /// <summary>
        /// Replaces any earlier battery timer, so repeated successful service reads never leave two
        /// battery timers running.
        /// </summary>
        private void createBatteryScanWatcher()
        {
            if (scanBatteryTimer != null)
                scanBatteryTimer.Dispose();

            scanBatteryTimer = new Timer(batteryScannerCallback, null, batteryScanFeq, Timeout.Infinite);
        }

        private async void batteryScannerCallback(object state)
        {
            await Task.Run(() =>
            {
                // ReadBattery releases the service after each report, so the next tick reopens it
                // through EnableGATTBatteryCharacteristic, which takes a fresh characteristic.
                if (gattBatteryService == null)
                    EnableGATTBatteryCharacteristic();
                else
                    ReadBattery();
                // Re-armed after every tick, so reads repeat roughly once a minute until
                // resetBLEdevice stops the timer.
                scanBatteryTimer.Change(batteryScanFeq, Timeout.Infinite);
            });
        }

        private void notifyChanged(GattCharacteristic sender, GattValueChangedEventArgs eventArgs)
        {
            var data = new byte[eventArgs.CharacteristicValue.Length];
            DataReader.FromBuffer(eventArgs.CharacteristicValue).ReadBytes(data);

            return;

        }


        /// <summary>
        /// Opens each battery service in turn. A service whose device name does not match, or whose
        /// first read fails, is released before the next one is tried. On the first successful read
        /// the method keeps that service open, starts the battery timer and stops searching.
        /// </summary>
        private async void EnableGATTBatteryCharacteristic()
        {

            batteryServices = await DeviceInformation.FindAllAsync(GattDeviceService.GetDeviceSelectorFromUuid(GattServiceUuids.Battery));

            foreach (var service in batteryServices)
            {   
                gattBatteryService = await GattDeviceService.FromIdAsync(service.Id);
                if (gattBatteryService.Device.Name.Contains(deviceName))
                {
                    // Uses only the first Battery Level characteristic of the service.
                    GattCharacteristic batteryLevelCharacteristic = gattBatteryService.GetCharacteristics(GattCharacteristicUuids.BatteryLevel)[0];

                    var ret = await batteryLevelCharacteristic.ReadValueAsync(BluetoothCacheMode.Uncached);
                    if (ret.Status == GattCommunicationStatus.Success)
                    {
                        createBatteryScanWatcher();
                        batteryCharacteristic = batteryLevelCharacteristic;

                        ReadBattery();
                        break;
                    }
                }
                // Reached only without a successful read, so this service is released.
                resetBattery();

            }

        }

        /// <summary>
        /// Waits six seconds, then reads the characteristic without the cache and maps the level to
        /// an icon. Any exception ends the call silently.
        /// </summary>
        public async void ReadBattery()
        {
            try
            {
                await Task.Delay(6000);
                if (device == null)
                {
                    // With the HID device gone, battery polling stops entirely.
                    scanBatteryTimer.Dispose();
                    return;
                }

                if (batteryCharacteristic == null && bEnableBatteryReading == true)
                    return;

                GattReadResult readResult = await batteryCharacteristic.ReadValueAsync(BluetoothCacheMode.Uncached);
                if (readResult.Status == GattCommunicationStatus.Success)
                {
                    CryptographicBuffer.CopyToByteArray(readResult.Value, out byte[] result);
                    // The first byte of the value is the battery percentage.
                    batteryLevel = result[0];
                    // The level is rounded up to the next icon in steps of ten. For example, 85
                    // maps to 90.png and 91 to 100.png. A level of 0 shows 10.png, the lowest icon.
                    switch (batteryLevel)
                    {
                        case int level when level > 90:
                            batteryImage = "assets/100.png";
                            break;
                        case int level when (level <= 90 && level > 80):
                            batteryImage = "assets/90.png";
                            break;
                        case int level when (level <= 80 && level > 70):
                            batteryImage = "assets/80.png";
                            break;
                        case int level when (level <= 70 && level > 60):
                            batteryImage = "assets/70.png";
                            break;
                        case int level when (level <= 60 && level > 50):
                            batteryImage = "assets/60.png";
                            break;
                        case int level when (level <= 50 && level > 40):
                            batteryImage = "assets/50.png";
                            break;
                        case int level when (level <= 40 && level > 30):
                            batteryImage = "assets/40.png";
                            break;
                        case int level when (level <= 30 && level > 20):
                            batteryImage = "assets/30.png";
                            break;
                        case int level when (level <= 20 && level > 10):
                            batteryImage = "assets/20.png";
                            break;
                        case int level when (level <= 10 && level >= 0):
                            batteryImage = "assets/10.png";
                            break;
                        default:
                            batteryImage = "assets/50.png";
                            break;
                    };

                    rootPage.NotifyUserBatteryLevel(batteryLevel, batteryStatus, batteryImage);


                        // Disposing the service after each report means the next tick's
                        // EnableGATTBatteryCharacteristic call reopens it and replaces
                        // batteryCharacteristic.
                        await Task.Delay(1000);
                        resetBattery();
                }

            }
            catch (Exception fe)
            {

            }
        }


        /// <summary>
        /// Clears the HID device and characteristics, so readColor reports no device until
        /// btConnect runs again. It also stops the battery timer and releases the battery service.
        /// </summary>
        public void resetBLEdevice()
        {
            device = null;
            bluetoothLeDevice = null;

            batteryCharacteristic = null;
            notifyEventCharacteristic = null;
            

            if (scanBatteryTimer != null)
            {
                // Change stops the timer from firing before it is disposed and the field is
                // cleared, so createBatteryScanWatcher starts a new one later.
                scanBatteryTimer.Change(Timeout.Infinite, Timeout.Infinite);
                scanBatteryTimer.Dispose();
                scanBatteryTimer = null;
            }
            
            resetBattery();
        }


        /// <summary>
        /// Releases the open battery service and forgets the search result; both are rebuilt by the
        /// next EnableGATTBatteryCharacteristic call.
        /// </summary>
        public void resetBattery()
        {
            if (gattBatteryService != null)
            {
                gattBatteryService.Dispose();
                gattBatteryService = null;
            }

            if (batteryServices != null)
            {
                batteryServices = null;
            }
        }



        
    }
}
