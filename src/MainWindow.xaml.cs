/*
 * Code-behind for the settings window. Edits in ContentManager's panels enable Apply, and Apply
 * commits them according to ContentManager.CommitPolicy after telling the control which write
 * strategy to use. When browsers must restart, a modal dialog lets the user restart now, postpone
 * or cancel. The commit order is strategy, then ContentManager.ApplyChanges, then
 * DefaultBrowser.ApplyChanges. Closing the window reverts an unapplied default-browser change.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;
using BrowserManagerGUI.Helpers;
using BrowserManagerGUI.Wrappers;

namespace BrowserManagerGUI
{
    public partial class MainWindow
    {
        /// <summary>
        /// When set, HandleUserChoice writes the "postopone" strategy before committing.
        /// </summary>
        private bool _postopone;

        public MainWindow()
        {
            InitializeComponent();
            TitleButtons.InformationClick += InfoButton_Click;
            ContentManager.ValueChanged += SomeValueChangedHandler;
            ContentManager.ContentUpdated += ContentUpdated;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The target panels exist only once the window has loaded, so ContentManager fills
            // them here and not in the constructor.
            ContentManager.PrepareMainWindow(ItemsList, SettingsContent, DarkSideFooterContent);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The visit path is the current content's Path with "cancel" appended. Closing also
            // triggers the discard in AeroWindow_Closing.
            Clicker.Visit((DataContext as IContent).Path + "cancel");
            this.Close();
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // The about box is requested through the control, with this window's handle passed as
            // an int.
            ManagerBrowser.Ctrl.ShowDialog("about", handle.ToInt32());
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void SomeValueChangedHandler(string valueId)
        {
            // Any change enables Apply with the CommitButton style; ApplyButton_Click restores
            // YaButton afterwards.
            ApplyButton.IsEnabled = true;
            ApplyButton.Style = (Style)Application.Current.FindResource("CommitButton");
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Clicker.Visit((DataContext as IContent).Path + "save");
            switch (ContentManager.CommitPolicy)
            {
                case CommitPolicy.NothingCommit:
                    break;
                case CommitPolicy.UsualCommit:
                    ManagerBrowser.Ctrl.WriteStrategy = "casual";
                    HandleUserChoice();
                    break;
                case CommitPolicy.NeedRestart:
                {
                    string[] runningBrowsers = ContentManager.BrowsersToRestart;
                    // With no running browsers nothing needs restarting, so the commit uses the
                    // casual strategy.
                    if (runningBrowsers.Length == 0)
                    {
                        _postopone = false;
                        ManagerBrowser.Ctrl.WriteStrategy = "casual";
                    }
                    else
                    {
                        var restartBrowsersWindow = new RestartBrowsersWindow(runningBrowsers);
                        restartBrowsersWindow.ShowDialog();
                        switch (restartBrowsersWindow.RestartBehaviour)
                        {
                            case RestartBehaviour.Cancel:
                                // Returns before HandleUserChoice, so nothing is committed and
                                // Apply stays enabled.
                                return;
                            case RestartBehaviour.Restart:
                            {
                                _postopone = false;
                                // Each running browser adds its first two characters and a comma.
                                // For entries starting "ab" and "cd", the strategy becomes
                                // "restart:ab,cd,".
                                StringBuilder restartRequest = new StringBuilder("restart:");
                                for (int i = 0; i < runningBrowsers.Length; ++i)
                                {
                                    restartRequest.Append(runningBrowsers[i].Substring(0, 2));
                                    restartRequest.Append(',');
                                }

                                ManagerBrowser.Ctrl.WriteStrategy = restartRequest.ToString();
                                ManagerBrowser.Ctrl.StartBrowsers();
                                break;
                            }
                            case RestartBehaviour.Postopone:
                                _postopone = true;
                                break;
                        }
                    }
                    HandleUserChoice();
                    break;
                }
                case CommitPolicy.Postopone:
                    _postopone = true;
                    HandleUserChoice();
                    break;
            }
            ApplyButton.IsEnabled = false;
            ApplyButton.Style = (Style)Application.Current.FindResource("YaButton");
        }

        private void InstallYandexBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            string link; 
            // Locales other than "tr" and "uk" fall back to the default download page.
            switch (ManagerBrowser.Ctrl.DistrLocale)
            { 
                case "tr":
                    link = "http://browser.yandex.com.tr/?from=dist_bm";
                    break;
                case "uk":
                    link = "http://browser.yandex.ua/?from=dist_bm";
                    break;
                default:
                    link = "http://browser.yandex.ru/?from=dist_bm";
                    break;
            }
           
            Process.Start(link);
        }

        private void HideAdButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves the opt-out first, then hides the panel found by name in the list's template.
            YandexBrowser.ShowAd = false;
            ((FrameworkElement)ItemsList.Template.FindName("AdPanel", ItemsList)).Visibility = Visibility.Collapsed;
        }

        private void HandleUserChoice()
        {
            // Written last, so it overrides any strategy the switch in ApplyButton_Click set.
            if (_postopone)
            {
                ManagerBrowser.Ctrl.Log("Postopone");
                ManagerBrowser.Ctrl.WriteStrategy = "postopone";
            }
            ContentManager.ApplyChanges();
            DefaultBrowser.ApplyChanges();
        }

        private void ContentUpdated()
        {
            ScrollViewer.ScrollToTop(); 
        }

        private void AeroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including after Apply; DefaultBrowser reverts only a pending
            // Win8 change.
            DefaultBrowser.DiscardChanges();
        }

        private static void OpenYandexPage(object o)
        {
            string url;
            switch (ManagerBrowser.Ctrl.DistrLocale)
            {
                case "tr":
                    url = "http://yandex.com.tr/?clid=";
                    break;
                case "uk":
                    url = "http://yandex.ua/?clid=";
                    break;
                default:
                    url = "http://yandex.ru/?clid=";
                    break;
            }

            // The clid from the control is appended directly to the locale's home page URL.
            url += ManagerBrowser.Ctrl.get_RawClid(5);
            // A launch that fails on the pool thread is ignored instead of ending the process.
            try
            {
                Process.Start(url);
            }
            catch
            {
            }
        }

        private void VisitYandexButton_Click(object sender, RoutedEventArgs e)
        {
            Clicker.Visit("logoya");
            // The page opens on a pool thread, so the click handler returns without waiting for
            // the browser launch.
            ThreadPool.QueueUserWorkItem(OpenYandexPage);
        }
    }
}
