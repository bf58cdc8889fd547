using System.Windows;

namespace RalneTor
{
    /// <summary>
    /// Shows the program's version and, unless hidden, the pen settings info.
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The version line, set by the caller before Show().
        /// </summary>
        public string appVersion
        {
            get { return txtVersion.Text; }
            set { txtVersion.Text = value; }
        }

        public void HidePenSettingInfo()
        {
            penSettingInfo.Visibility = Visibility.Collapsed;
        }
    }
}
