using System;
using System.Windows;
using System.Windows.Input;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Popup by the tray icon that asks whether to keep (accept) or undo (decline) a change.
    /// </summary>
    public partial class PopupWindow : AeroWindow
    {
        private AbstractChange _change;
        private Point _trayIcon;

        /// <summary>
        /// trayIcon is in screen pixels; the popup's bottom-right corner is put there.
        /// </summary>
        public PopupWindow(AbstractChange change, Point trayIcon)
        {
            InitializeComponent();
            _change = change;
            _trayIcon = trayIcon;
            DataContext = change;
            DescriptionTextBlock.Inlines.AddRange(change.Description);
            if (change is DefaultBrowserChange)
            {
                DefaultBrowserPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Puts the bottom-right corner at the tray icon point, kept inside the work area. Runs
        /// on every size change, the first one coming after the window's source exists, so the
        /// point can be turned from device pixels into device-independent units.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Point point = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(_trayIcon);
            Rect workArea = SystemParameters.WorkArea;
            Left = Math.Max(workArea.Left, Math.Min(point.X, workArea.Right) - ActualWidth);
            Top = Math.Max(workArea.Top, Math.Min(point.Y, workArea.Bottom) - ActualHeight);
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            Clicker.Visit("dlgtray." + _change.Group + "accept");
            _change.Accept();
            Close();
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            Clicker.Visit("dlgtray." + _change.Group + "decline");
            _change.Decline();
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
