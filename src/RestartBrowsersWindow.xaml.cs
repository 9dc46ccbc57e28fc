using System.Linq;
using System.Windows;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Asks whether to restart the listed browsers now, after their next start, or not to apply
    /// at all. The Cancel button (IsCancel) and any other way of closing leave Cancel.
    /// </summary>
    public partial class RestartBrowsersWindow : AeroWindow
    {
        /// <summary>
        /// Takes page ids such as "GC1" and lists their browsers' names; an id the service does
        /// not know, such as "YandexBrowser", is listed as it is.
        /// </summary>
        public RestartBrowsersWindow(string[] browsers)
        {
            InitializeComponent();
            BrowsersList.ItemsSource = browsers
                .Select(id => Browser.Browsers.FirstOrDefault(browser => browser.Id == id)?.FullName ?? id)
                .ToArray();
        }

        public RestartBehaviour RestartBehaviour { get; private set; }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            RestartBehaviour = RestartBehaviour.Restart;
            Close();
        }

        private void PostponeButton_Click(object sender, RoutedEventArgs e)
        {
            RestartBehaviour = RestartBehaviour.Postopone;
            Close();
        }
    }
}
