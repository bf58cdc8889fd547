/*
 * Main WPF window of a color-pen utility. Its public Notify methods take color readings, Bluetooth
 * state and battery images, and they may be called off the UI thread, so they route control
 * changes through Dispatcher.Invoke. A new color updates the swatch and the color-space texts and
 * is passed to Commander, ColorHelper and Logger. A change in Bluetooth state swaps the status
 * image and shows or hides the battery. The screen picker hides this window and opens a
 * ScreenshotWindow that holds it as parent. Closing goes through ShutDownProcess, which sends the
 * color record before the application ends.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using Windows.Foundation;
using Windows.System;
using Windows.Devices.Enumeration;
using System.Threading;

/// <summary>
///  GUI main controller
/// -> send the notification to UI
/// </summary>
namespace RalneTor
{
    /// <summary>
    /// Main Window GUI with xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        ///  hard-corded info
        /// -> product info
        /// </summary>
        /// 
        private string appPrefix = "CK-H-";
        public string appVender = "Torvivan";
        public string appName = "CK+H";
        public string appVersion;

        // Local GUI values
        private int counterOfColored;
        /// <summary>
        /// Static reference to the constructed window; it is set in the constructor and handed to
        /// ScreenshotWindow as its parent.
        /// </summary>
        public static MainWindow currentWindow;
        /// <summary>
        /// String and integer copies of the last RGB values; NotifyUserColorChanged rewrites both
        /// forms together before passing them to Commander.pushColor.
        /// </summary>
        private string cR = "100";
        private string cG = "200";
        private string cB = "255";
        private int iR = 100;
        private int iG = 100;
        private int iB = 255;

        // Global color values
        private byte[] colorBytes = new byte[7];
        Color whiteColor;
        Color savedCrownColor;
        private Windows.UI.Color currentColor;

        //Logger
        public Commander Commander;
        private ColorHelper ColorHelper;
        private Logger Logger;

        CoreBTStatus previousBtStatus;

        // color pen manager
        private ColorPen coreColorPen;

        /// <summary>
        /// Set by the screen-picker button and cleared after the next color notice, so only the
        /// first reading after a pick is logged as picked.
        /// </summary>
        private bool isScreenPicking;
        /// <summary>
        /// Becomes true once ShutDownProcess has finished its send attempt; until then,
        /// AppIsClosing turns a close request into a send.
        /// </summary>
        private bool isWebAPIcompleted;


        public MainWindow()
        {
            InitializeComponent();
            currentWindow = this;

            // This runs before Commander and ColorHelper exist, so initLogger must not use them.
            initLogger();

            whiteColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");

            coreColorPen = new ColorPen();
            coreColorPen.initWatcher();

            this.Commander = new Commander();
            this.ColorHelper = new ColorHelper();
        }

        private void initMozbiiDll()
        {
        }

        private void initLogger()
        {
            this.Logger = new Logger();

            this.Logger.logID = appPrefix;
            this.Logger.parentWindow = this;

            String version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.Logger.WriteToFile("Version : " + appPrefix + version);

            this.Logger.WriteToFile("Installed Directory  " + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));

            // Only the FilePath of the per-user roaming-and-local configuration is used here;
            // nothing is read from it.
            var fileName = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            this.Logger.WriteToFile("Config Path : " + fileName);

            appVersion = version;
            this.Logger.InitColorRecord();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast requires rectColor's Fill to be a SolidColorBrush when the window loads;
            // any other brush type throws InvalidCastException.
            savedCrownColor = ((SolidColorBrush)rectColor.Fill).Color;

            ShowAllColorValue(savedCrownColor.R, savedCrownColor.G, savedCrownColor.B);
        }

        private void testDLL()
        {
        }

        /// <summary>
        /// color update from the color tool
        /// </summary>
        /// <param name="newColor"></param>
        /// <param name="inputBytes"></param>
        public void NotifyUserColorChanged(Windows.UI.Color newColor, byte[] inputBytes)
        {          
            // Every notice is counted, including repeats of the same color. On the first notice
            // the counter becomes 1 and LogNewColor is skipped; from the second notice on, every
            // reading is logged, even one equal to the current color.
            counterOfColored++;
            // Red, green and blue come from bytes 2, 4 and 6, so inputBytes must hold at least
            // seven bytes.
            iR = inputBytes[2];
            iG = inputBytes[4];
            iB = inputBytes[6];
            cR = iR.ToString();
            cG = iG.ToString();
            cB = iB.ToString();
            if (counterOfColored > 1)
            {
                this.ColorHelper.LogNewColor(iR, iG, iB);
            }            

                // Only a color that differs from the last one is pushed, copied, logged and shown;
                // repeats stop here but still reach the picking-flag reset below.
                if (this.currentColor != newColor)
                {
                    this.currentColor = newColor;
                    this.Commander.pushColor(cR, cG, cB, iR, iG, iB);
                    this.Commander.CopyColor();

                    // Log the msg.
                    this.Logger.LogCurrentColor(isScreenPicking, iR, iG, iB);

                    // Invoke blocks the calling thread until the UI thread has run the update; the
                    // lambda reads the fields iR, iG and iB when it runs.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowAllColorValue(iR, iG, iB);

                        Color newUIColor = Color.FromRgb(inputBytes[2], inputBytes[4], inputBytes[6]);
                        rectColor.Fill = new SolidColorBrush(newUIColor);

                        // This replaces the text that ShowAllColorValue just set: for example,
                        // 100, 200 and 255 give "#64C8FF".
                        txtColorValue.Text = "#" + iR.ToString("X2") + iG.ToString("X2") + iB.ToString("X2");
                    }));
                }

            // reset picking flag
            isScreenPicking = false;
        }

        /// <summary>
        /// normal status update to the UI
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="type"></param>
        public void NotifyUserWithMessage(string strMessage, NotifyType type, CoreBTStatus newBTStatus)
        {
            try
            {
                // Marshals onto the UI thread because UpdateStatus sets controls; an exception
                // from the dispatch or the update is caught and dropped, so the caller never sees
                // it.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.UpdateStatus(strMessage, type, newBTStatus);
                }));
            }
            catch (Exception exMessage)
            {
            }
        }

        /// <summary>
        /// BT status update
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="type"></param>
        private void UpdateStatus(string strMessage, NotifyType type, CoreBTStatus btStatus)
        {

            // previousBtStatus turns repeated reports of the same state into no-ops, so images
            // change and the battery is read once per transition.
            switch (btStatus)
            {
                case CoreBTStatus.Connected:
                    if (previousBtStatus != CoreBTStatus.Connected)
                    {
                        previousBtStatus = CoreBTStatus.Connected;
                        btnBTStatusImg.Source = new BitmapImage(new Uri("assets/BT on.png", UriKind.RelativeOrAbsolute));

						battery.Visibility = System.Windows.Visibility.Visible;

                        {
                            // The battery is read each time the state moves into Connected, not on
                            // repeated Connected reports.
                            coreColorPen.ReadBattery();
                        }
                    }
                    break;
                case CoreBTStatus.Disconnected:
                    if (previousBtStatus != CoreBTStatus.Disconnected)
                    {
                        previousBtStatus = CoreBTStatus.Disconnected;
                        btnBTStatusImg.Source = new BitmapImage(new Uri("assets/BT off.png", UriKind.RelativeOrAbsolute));
					
						// Hidden keeps the battery image's layout space while it is invisible.
						battery.Visibility = System.Windows.Visibility.Hidden;
					}
                    break;
                // The remaining states leave previousBtStatus unchanged. For example, a Connected
                // that follows Connected, Searching, Connected is still a repeat and does nothing.
                case CoreBTStatus.None:
                    break;
                case CoreBTStatus.Searching:
                    break;
                case CoreBTStatus.WatcherStopped:
                    break;
            }
        }

        public void NotifyUserBatteryLevel(int batteryLevel, BatteryStatus batteryStatus, string batteryImg)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // batteryImg must be a valid relative or absolute URI string; a malformed one
                // throws UriFormatException inside the dispatched call.
                battery.Source = new BitmapImage(new Uri(batteryImg, UriKind.RelativeOrAbsolute));
            }));
        }

        public void ShowAllColorValue(int iR, int iG, int iB)
        {
            // ColorHelper does the conversions, and this method only copies its texts into
            // controls, so it must run on the UI thread.
            AllColorStruct allColor = this.ColorHelper.CalcAllColor(iR, iG, iB);
            txtColorValue.Text = allColor.Hex;
            txtColorRGB.Text = allColor.txtRGB;
            txtColorCMYK.Text = allColor.txtCMYK;
            txtColorHSB.Text = allColor.txtHSB;
            txtColorLab.Text = allColor.txtLAB;
        }

		private void btnFindColor_Click(object sender, RoutedEventArgs e)
		{
			// The next NotifyUserColorChanged reads this flag, so that its log entry is marked as
			// picked.
			isScreenPicking = true; // mark color picker
			Hide();
			// This blocks the UI thread for 200 ms between hiding this window and creating the
			// screenshot window.
			Thread.Sleep(200);

			// set the parent window to capture and mark the mouse click event
			ScreenshotWindow win = new ScreenshotWindow();
			// The screenshot window gets this window through the static reference and reuses its
			// dropper image.
			win.parentWindow = currentWindow;
			win.dropper.Source = btnFakeFinder.Source;
			win.Show();
		}

        private void btnFaq_Click(object sender, RoutedEventArgs e)
        {
			// Builds the same prefixed version string as initLogger, from the assembly, rather
			// than reading appVersion.
			String version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            SettingWindow settingWindow = new SettingWindow();
            settingWindow.appVersion = "● Version :" + appPrefix + version;
            settingWindow.HidePenSettingInfo();
            settingWindow.Show();
		}

		private void QuitBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Logger.WriteToFile("Shutdown clicked " + DateTime.Now);

            ShutDownProcess();
        }

        /// <summary>
        /// Because this method is async void, callers continue at the first await, and Shutdown
        /// runs only after the send has finished or thrown.
        /// </summary>
        async void ShutDownProcess()
        {
            this.Logger.WriteToFile("ShutDownProcess " + DateTime.Now);

            // Send colorrecord 
            try
            {
                // The record is marked as not a full session before it is sent.
                this.Logger.ColorRecord.session_full = false;

                await this.Logger.SendColorRecordAPI();
            }
            catch (Exception exc)
            {
                this.Logger.WriteToFile(" \n!!!!  Error in ShutDownProcess " + exc.Message);
            }

            // Set whether the send succeeded or threw, so AppIsClosing will not start another
            // send.
            isWebAPIcompleted = true;
            App.Current.Shutdown();
        }

        /// <summary>
        /// Event: Exit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppIsClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Logger.WriteToFile("AppIsClosing " + DateTime.Now);

            // A close before any completed send saves the CSV, cancels this close and starts
            // ShutDownProcess, whose Shutdown call ends the app once the send is over.
            if (this.isWebAPIcompleted == false)
            {
                // make local csv file
                this.ColorHelper.SaveColorRecordToCSV();

                e.Cancel = true;
                this.ShutDownProcess();
            }
            else
            {
                this.Logger.WriteToFile("Final Bye ~ " + DateTime.Now);
            }
        }

        private void DragMove(object sender, MouseButtonEventArgs e)
        {
            // The parameterless call resolves to Window.DragMove, not to this handler, so it does
            // not recurse; Window.DragMove throws InvalidOperationException unless the left mouse
            // button is down.
            DragMove();
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the window rather than hiding it.
            WindowState = WindowState.Minimized;
            this.Logger.WriteToFile("Windows Minimized " + DateTime.Now);
        }
    }
}
