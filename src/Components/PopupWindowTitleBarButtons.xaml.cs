/*
 * Title-bar buttons for a popup window whose DataContext must be an AbstractChange. Close records
 * the click and accepts the change on a thread-pool thread, then tears down WindowManager and
 * shuts the application down. Settings opens the options dialog, attached to the popup's native
 * window handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Threading;
using BrowserManagerGUI.Wrappers;

namespace BrowserManagerGUI.Components
{
    /// <summary>
    /// Interaction logic for PopupWindowTitleBarButtons.xaml
    /// </summary>
    public partial class PopupWindowTitleBarButtons : UserControl
    {
        public PopupWindowTitleBarButtons()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            AbstractChange change = (AbstractChange)parentWindow.DataContext;
            Clicker.Visit("dlgtray." + change.Group + "close");

            // Without this, closing the last window could end the application before the
            // background Accept finishes.
            App.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Accept runs before Destroy and Shutdown; Shutdown is sent through the Dispatcher
            // because it must run on the UI thread.
            ThreadPool.QueueUserWorkItem(o => { ((AbstractChange)o).Accept(); WindowManager.Destroy(); App.Current.Dispatcher.Invoke(new Action(() => App.Current.Shutdown())); }, change);
            parentWindow.Close();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            AbstractChange change = (AbstractChange)parentWindow.DataContext;
            Clicker.Visit("dlgtray." + change.Group + "setting");

            // The native handle lets the options dialog attach to the popup window.
            IntPtr ptr = new WindowInteropHelper(parentWindow).Handle;

            ManagerBrowser.Ctrl.ShowDialog("opt", ptr.ToInt32());

        }
    }
}
