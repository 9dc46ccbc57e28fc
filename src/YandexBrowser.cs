using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using BrowserManagerGUI.Wrappers;
using m3comLib;
using Microsoft.Win32;

namespace BrowserManagerGUI
{
    /// <summary>
    /// The browser with its own settings page, read through ManagerBrowser.Ctrl like any other.
    /// </summary>
    static class YandexBrowser
    {
        public const string BrowserId = "YB";

        /// <summary>
        /// The key App reads ExePath from; ShowAd is kept beside it.
        /// </summary>
        private const string SettingsKey = "Software\\Yandex\\BM";

        public static bool IsInstalled
        {
            get { return !string.IsNullOrEmpty(ManagerBrowser.Ctrl.get_PathToBrowser(BrowserId)); }
        }

        /// <summary>
        /// The file version of the browser's exe, or "" when its path is empty or not on disk.
        /// </summary>
        public static string Version
        {
            get
            {
                string path = ManagerBrowser.Ctrl.get_PathToBrowser(BrowserId);
                return string.IsNullOrEmpty(path) || !File.Exists(path) ? "" : FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
        }

        /// <summary>
        /// The name of the current search engine.
        /// </summary>
        public static string SearchEngine
        {
            get { return Browser.GetBrowser(BrowserId).DefaultSearchEngine.Name; }
        }

        public static IEnumerable<IExtension> Extensions
        {
            get
            {
                int count = ManagerBrowser.Ctrl.get_ExtensionCount(BrowserId);
                for (int i = 0; i < count; i++)
                {
                    yield return ManagerBrowser.Ctrl.get_Extension(BrowserId, i);
                }
            }
        }

        public static ImageSource Icon
        {
            get { return Browser.GetBrowserIcon(ManagerBrowser.Ctrl.get_PathToBrowser(BrowserId)); }
        }

        /// <summary>
        /// Whether the settings window offers to install the browser. Kept as the DWORD "ShowAd"
        /// under HKCU; true until set false.
        /// </summary>
        public static bool ShowAd
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                {
                    return key == null || (int)key.GetValue("ShowAd", 1) != 0;
                }
            }
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                {
                    key.SetValue("ShowAd", value ? 1 : 0, RegistryValueKind.DWord);
                }
            }
        }
    }
}
