using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RalneTor
{
    /// <summary>
    /// Full screen eyedropper over a screenshot of the primary screen; a left click picks the
    /// pixel under the cursor.
    /// </summary>
    public partial class ScreenshotWindow : Window
    {
        public MainWindow parentWindow;
        private System.Drawing.Bitmap screenshotBitmap;

        /// <summary>
        /// The screen is captured here, before the window shows, so the capture holds what lies
        /// under it.
        /// </summary>
        public ScreenshotWindow()
        {
            InitializeComponent();

            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            screenshotBitmap = new System.Drawing.Bitmap((int)(SystemParameters.PrimaryScreenWidth * dpi.DpiScaleX), (int)(SystemParameters.PrimaryScreenHeight * dpi.DpiScaleY));
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(screenshotBitmap))
            {
                graphics.CopyFromScreen(0, 0, 0, 0, screenshotBitmap.Size);
            }

            MemoryStream stream = new MemoryStream();
            screenshotBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            screenshot.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        /// <summary>
        /// The dropper's tip, its lower left corner, follows the mouse.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(this);
            Canvas.SetLeft(dropper, position.X);
            Canvas.SetTop(dropper, position.Y - dropper.Height);
        }

        /// <summary>
        /// Hands the pixel on in the pen report's layout: R, G and B at bytes 2, 4 and 6.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pixel = PointToScreen(e.GetPosition(this));
            System.Drawing.Color picked = screenshotBitmap.GetPixel((int)pixel.X, (int)pixel.Y);

            byte[] colorBytes = new byte[7];
            colorBytes[2] = picked.R;
            colorBytes[4] = picked.G;
            colorBytes[6] = picked.B;
            parentWindow.NotifyUserColorChanged(Windows.UI.Color.FromArgb(0xFF, picked.R, picked.G, picked.B), colorBytes);

            parentWindow.Show();
            Close();
        }
    }
}
