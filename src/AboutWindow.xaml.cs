using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using BrowserManagerGUI.Wrappers;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Логика взаимодействия для AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : AeroWindow
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Действия при загрузке окна
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Служебные аргументы передачи событий</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            VersionAndDateTextBlock.Text = Properties.Resources.AboutVersionAndReleaseDateText.Replace("%%version%%", string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build)).Replace("%%date%%", Properties.Resources.ReleaseDate);
            BuildTextBlock.Text = Properties.Resources.AboutBuildText.Replace("%%build%%", v.Revision.ToString());

            HomePageHyperlink.Inlines.Add(Properties.Resources.AboutHomepageText);
            FeedbackHyperlink.Inlines.Add(Properties.Resources.AboutFeedbackText);
            LicenseHyperlink.Inlines.Add(Properties.Resources.AboutLicenseText);
            HelpHyperlink.Inlines.Add(Properties.Resources.AboutHelpText);
            OtherSoftHyperlink.Inlines.Add(Properties.Resources.AboutOtherProgramsText);

            CopyrightText.Inlines.Add(new System.Windows.Documents.Run(string.Format(" © {0} ", DateTime.Now.Year)));
            // Company link is built in code because it goes after the year run in the same
            // TextBlock; unlike the XAML links it needs its own cursor, handler and focus
            // settings.
            var h = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(Properties.Resources.AboutCompanyText));
            // Any locale other than "tr" or "uk", including an empty one, falls through to the
            // default set of links.
            switch (ManagerBrowser.Ctrl.DistrLocale)
            {
                case "tr":
                    HomePageHyperlink.NavigateUri = new Uri("http://bm.portal-tr.example/");
                    FeedbackHyperlink.NavigateUri = new Uri("http://contact2.portal-tr.example/bm/");
                    LicenseHyperlink.NavigateUri = new Uri("http://legal.portal-tr.example/desktop_software_agreement/");
                    HelpHyperlink.NavigateUri = new Uri("http://yardim.portal-tr.example/bm");
                    OtherSoftHyperlink.NavigateUri = new Uri("http://soft.portal-tr.example/?from=bm2");
                    h.NavigateUri = new Uri("http://portal-tr.example/");
                    break;
                case "uk":
                    HomePageHyperlink.NavigateUri = new Uri("http://bm.portal-ua.example/");
                    FeedbackHyperlink.NavigateUri = new Uri("http://feedback2.portal-ua.example/bm/");
                    LicenseHyperlink.NavigateUri = new Uri("http://legal.portal-ua.example/desktop_software_agreement/");
                    HelpHyperlink.NavigateUri = new Uri("http://help.portal-ua.example/bm");
                    OtherSoftHyperlink.NavigateUri = new Uri("http://soft.portal-ua.example/?from=bm2");
                    h.NavigateUri = new Uri("http://portal-ua.example/");
                    break;
                default:
                    HomePageHyperlink.NavigateUri = new Uri("http://bm.portal-ru.example/");
                    FeedbackHyperlink.NavigateUri = new Uri("http://feedback2.portal-ru.example/bm/");
                    LicenseHyperlink.NavigateUri = new Uri("http://legal.portal-ru.example/desktop_software_agreement/");
                    HelpHyperlink.NavigateUri = new Uri("http://help.portal-ru.example/bm");
                    OtherSoftHyperlink.NavigateUri = new Uri("http://soft.portal-ru.example/?from=bm2");
                    h.NavigateUri = new Uri("http://portal-ru.example/");
                    break;
            }
            // Every hyperlink routed to Hyperlink_RequestNavigate needs a Tag, because the handler
            // calls Tag.ToString() with no null check.
            HomePageHyperlink.Tag = "about.home";
            LicenseHyperlink.Tag = "about.eula";
            HelpHyperlink.Tag = "about.help";
            OtherSoftHyperlink.Tag = "about.soft";
            h.Tag = "about.copyright";
            FeedbackHyperlink.Tag = "about.feedback";

            h.Cursor = Cursors.Hand;
            h.RequestNavigate += Hyperlink_RequestNavigate;
            h.Focusable = false;
            CopyrightText.Inlines.Add(h);
            // The show event is counted once the dialog has loaded, not when it is constructed.
            Clicker.Visit("about.show");
        }
        /// <summary>
        /// Действия при запросе гиперссылки
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Служебные аргументы передачи событий</param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // sender is assumed to be a Hyperlink; any other sender would throw here before the
            // link opens.
            Clicker.Visit((sender as System.Windows.Documents.Hyperlink).Tag.ToString());
            // Opening the default browser can take a while, so it runs on a pool thread to keep
            // the dialog responsive; a launch that fails there leaves the dialog as it is.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
                }
                catch
                {
                }
            });
            // Handled stops the Hyperlink from trying to navigate inside a window that has no
            // navigation host.
            e.Handled = true;
        }
        /// <summary>
        /// Действия при нажатии кнопки закрытия
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Служебные аргументы передачи событий</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Clicker.Visit("about.close");
            this.Close();
        }
        /// <summary>
        /// Начало перетаскивания окна мышью
        /// Перетаскивать, конечно, особо и нечего, но все же сделано, чтобы можно было уютно осмотреть и подержать окно на весу
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Служебные аргументы передачи событий</param>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is pressed, which is guaranteed because
            // this handler runs on MouseLeftButtonDown.
            this.DragMove(); // drag window
        }
    }
}
