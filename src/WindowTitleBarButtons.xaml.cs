using System.Windows;
using System.Windows.Controls;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Title bar buttons of the settings window: information, raised to the window, and close.
    /// </summary>
    public partial class WindowTitleBarButtons : UserControl
    {
        public WindowTitleBarButtons()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler InformationClick;

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (InformationClick != null)
            {
                InformationClick(sender, e);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
