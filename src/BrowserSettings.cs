/*
 * Shows and edits the settings of one browser profile: its homepage, its default search engine,
 * its extension switches and whether it is the default browser. The constructor splits the
 * "id#profile" string, fills the controls from the browser and builds the Path prefix that every
 * Clicker.Visit call starts with. Edits stay in the controls and fields until ApplyChanges writes
 * them back to the browser and to the extension objects. The homepage, search and extension
 * handlers share _changed, so ValueChanged is raised for the first such edit of a cycle only.
 * CommitPolicy reads _changed, _makeDefaultBrowser and the browser's open window count to tell the
 * host how to commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BrowserManagerGUI.Helpers;
using BrowserManagerGUI.Wrappers;

namespace BrowserManagerGUI
{
    public partial class BrowserSettings : UserControl, IContent
    {
        private Browser _browser;
        private SearchEngine[] _searchEngines;
        private bool _changed;
        private bool _makeDefaultBrowser;
        /// <summary>
        /// Last applied homepage text; ApplyChanges compares the text box against it.
        /// </summary>
        private string _homepage;
        /// <summary>
        /// Engine currently applied, or SearchEngine.Empty when none matched; ApplyChanges compares
        /// the combo box selection with it by reference.
        /// </summary>
        private SearchEngine _defaultSearchEngine;
        /// <summary>
        /// Latest on/off state per extension id, waiting for ApplyChanges; toggling the same
        /// extension again overwrites its entry.
        /// </summary>
        private Dictionary<string, bool> _newExtensionActivity = new Dictionary<string, bool>();
        /// <summary>
        /// Hover highlight for the rows; the constructor lowers its opacity to 0.05.
        /// </summary>
        private SolidColorBrush SelectionBrush = new SolidColorBrush(Colors.Black);
        private bool _setYandex;

        public BrowserSettings(string browserId)
        {
            string profile;
            // An id such as "GC#2" gives browser "GC" and profile "2"; without '#' the profile is
            // "1".
            int separator = browserId.IndexOf('#');
            if (separator != -1)
            {
                profile = browserId.Substring(separator + 1);
                browserId = browserId.Substring(0, separator);
            }
            else
            {
                profile = "1";
            }

            InitializeComponent();
            SelectionBrush.Opacity = 0.05;

            _browser = Browser.GetBrowser(browserId);
            string defaultSearchEngineName = _browser.DefaultSearchEngine.Name;
            _homepage = _browser.Homepage.Address;
            TitleTextBox.Text = _browser.FullName;

            // The "NO" browser shows its engine name as read-only text and hides the homepage row
            // and the Yandex buttons, so _searchEngines is left unset for it.
            if (_browser.Id == "NO")
            {
                SpacerRow.Height = HomepageRow.Height = new GridLength(0d);
                if (string.IsNullOrEmpty(defaultSearchEngineName))
                {
                    defaultSearchEngineName = SearchEngine.Empty.Name;
                }
                SearchEngineName.Text = defaultSearchEngineName;
                SearchEngineName.Visibility = Visibility.Visible;
                QuickSearchComboBox.Visibility = Visibility.Collapsed;
                SetYandexButton.Visibility = Visibility.Collapsed;
                SetYandexHintButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                List<SearchEngine> engines = new List<SearchEngine>();
                foreach (SearchEngine engine in _browser.SearchEngines)
                {
                    engines.Add(engine);
                }

                // Engines are matched by name; when none has the default's name, Empty is inserted
                // first so the combo box still has an item for the current state.
                _defaultSearchEngine = engines.Find(se => se.Name == defaultSearchEngineName);
                if (_defaultSearchEngine == null)
                {
                    engines.Insert(0, SearchEngine.Empty);
                }

                _searchEngines = engines.ToArray();
                QuickSearchComboBox.ItemsSource = _searchEngines;
                // A matched engine whose name is empty is also shown as Empty.
                if (_defaultSearchEngine == null || string.IsNullOrEmpty(_defaultSearchEngine.Name))
                {
                    _defaultSearchEngine = SearchEngine.Empty;
                }
                QuickSearchComboBox.SelectedItem = _defaultSearchEngine;
                // The handlers are attached after SelectedItem is set, so the initial selection
                // neither logs a visit nor raises ValueChanged.
                QuickSearchComboBox.SelectionChanged += QuickSearchComboBox_SelectionChanged;
                HomePageTextBox.Text = _homepage;
            }

            // Both bindings follow DefaultBrowser.Instance.BrowserId and pass this browser's id to
            // the converters, so the button's enabled state and caption update whenever that id
            // changes, including from MakeDefaultBrowserButton_Click.
            MakeDefaultBrowserButton.SetBinding(UIElement.IsEnabledProperty, new Binding("BrowserId")
            {
                Source = DefaultBrowser.Instance,
                Converter = new DefaultBrowserButtonIsEnbledConverter(),
                ConverterParameter = _browser.Id
            });
            MakeDefaultBrowserButton.SetBinding(ContentControl.ContentProperty, new Binding("BrowserId")
            {
                Source = DefaultBrowser.Instance,
                Converter = new DefaultBrowserButtonContentConverter(),
                ConverterParameter = _browser.Id
            });

            HomePageTextBox.TextChanged += HomepageChanged;
            QuickSearchComboBox.SelectionChanged += SearchEngineChanged;

            int extensionCount = ManagerBrowser.Ctrl.get_ExtensionCount(browserId);
            // Passed to each item as Enabled, so the "NO" browser lists its extensions without
            // letting them be switched.
            bool extensionsEnabled = browserId != "NO";
            List<BrowserExtension> extensions = new List<BrowserExtension>();
            for (int index = 0; index < extensionCount; index++)
            {
                m3comLib.IExtension extension = ManagerBrowser.Ctrl.get_Extension(browserId, index);
                // Active is set by the constructor before ActivityChanged is attached, so loading
                // the list records no change.
                BrowserExtension browserExtension = new BrowserExtension(extension.Id, extension.Name, extension.Enable, extensionsEnabled);
                browserExtension.ActivityChanged += ActivityChangedHandler;
                extensions.Add(browserExtension);
            }
            ExtensionsListBox.ItemsSource = extensions.ToArray();

            // Path becomes "browsers.<name>.<profile>." from the first two characters of the id;
            // for example "FF" with profile "1" gives "browsers.firefox.1.". The id must have at
            // least two characters.
            Path = "browsers.";
            switch (browserId.Substring(0, 2))
            {
                case "IE":
                    Path += "internetexplorer.";
                    break;
                case "GC":
                    Path += "chrome.";
                    break;
                case "OP":
                    Path += "opera.";
                    break;
                case "NO":
                    Path += "opera_blink.";
                    break;
                case "CH":
                    Path += "chromium.";
                    break;
                case "SF":
                    Path += "safari.";
                    break;
                case "FF":
                    Path += "firefox.";
                    break;
                case "RC":
                    Path += "rambler.";
                    break;
                case "YC":
                    Path += "yandex_chrome.";
                    break;
                case "OC":
                    Path += "bromium.";
                    break;
                case "DC":
                    Path += "dragon.";
                    break;
                case "MC":
                    Path += "mail.";
                    break;
                default:
                    Path += "unknown.";
                    break;
            }
            Path = string.Concat(Path, profile, ".");
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Background = SelectionBrush;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Background = Brushes.Transparent;
        }

        /// <summary>
        /// Detaches itself on its first call, so later keystrokes do nothing until ApplyChanges
        /// attaches it again. It is detached even when ValueChanged has no subscriber, and _changed
        /// then stays false.
        /// </summary>
        private void HomepageChanged(object sender, TextChangedEventArgs e)
        {
            HomePageTextBox.TextChanged -= HomepageChanged;
            if (_changed || ValueChanged == null)
            {
                return;
            }
            ValueChanged("hp");
            _changed = true;
        }

        private void SearchEngineChanged(object sender, SelectionChangedEventArgs e)
        {
            QuickSearchComboBox.SelectionChanged -= SearchEngineChanged;
            if (_changed || ValueChanged == null)
            {
                return;
            }
            ValueChanged("qs");
            _changed = true;
        }

        /// <summary>
        /// Sets the shared default browser id, which relabels the button through the bindings.
        /// _makeDefaultBrowser makes CommitPolicy return UsualCommit even when nothing else
        /// changed. Unlike the other handlers, this raises ValueChanged on every click.
        /// </summary>
        private void MakeDefaultBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            Clicker.Visit(Path + "dodflt");
            DefaultBrowser.Instance.BrowserId = _browser.Id;
            _makeDefaultBrowser = true;
            if (ValueChanged != null)
            {
                ValueChanged("dflt");
            }
        }

        private void SetYandexButton_Click(object sender, RoutedEventArgs e)
        {
            Clicker.Visit(string.Concat(Path, "setya"));
            string locale = ManagerBrowser.Ctrl.DistrLocale;

            // The Cyrillic name is tried before the Latin one, both compared case-insensitively.
            int index = Array.FindIndex(_searchEngines, se => string.Compare(se.Name, "Яндекс", true) == 0);
            if (index == -1)
            {
                index = Array.FindIndex(_searchEngines, se => string.Compare(se.Name, "Yandex", true) == 0);
            }
            if (index != -1)
            {
                // Set before changing the index so that QuickSearchComboBox_SelectionChanged skips
                // its "qs." visit for this programmatic change and clears the flag; an index that
                // is already selected fires no change, so the flag is not set then.
                _setYandex = QuickSearchComboBox.SelectedIndex != index;
                QuickSearchComboBox.SelectedIndex = index;
            }

            string yandexUrl;
            // The locale picks the homepage: "tr" gives yandex.com.tr, "uk" gives yandex.ua, and
            // any other locale gives yandex.ru.
            switch (locale)
            {
                case "tr":
                    yandexUrl = "http://www.yandex.com.tr";
                    break;
                case "uk":
                    yandexUrl = "http://www.yandex.ua";
                    break;
                default:
                    yandexUrl = "http://www.yandex.ru";
                    break;
            }

            // A homepage that is already a Yandex host is kept. Setting the text raises
            // HomepageChanged like typing would.
            if (!IsYandex(HomePageTextBox.Text))
            {
                HomePageTextBox.Text = ManagerBrowser.Ctrl.get_HostName(yandexUrl);
            }
        }

        /// <summary>
        /// Records the new state and logs a visit with the name HTML-encoded and its dots turned
        /// into underscores. For example, "Ad.Block" switched on gives
        /// "&lt;Path&gt;extensions.Ad_Block.on".
        /// </summary>
        private void ActivityChangedHandler(string id, string name, bool value)
        {
            _newExtensionActivity[id] = value;
            Clicker.Visit(Path + "extensions." + WebUtility.HtmlEncode(name).Replace(".", "_") + "." + (value ? "on" : "off"));
            if (_changed || ValueChanged == null)
            {
                return;
            }
            ValueChanged("ext");
            _changed = true;
        }

        /// <summary>
        /// The argument says what changed first: "hp", "qs", "ext" or "dflt".
        /// </summary>
        public event Action<string> ValueChanged;

        public void ApplyChanges()
        {
            // Only compares the text with the last applied value; typing back the original text
            // counts as no change. The "NO" browser's box is never filled, so it is skipped.
            if (_browser.Id != "NO" && HomePageTextBox.Text != _homepage)
            {
                string homepage = HomePageTextBox.Text;
                if (IsYandex(homepage))
                {
                    homepage = Regex.Replace(homepage, "(clid=(.*?)(&|$))", "", RegexOptions.IgnoreCase);
                    homepage = string.Format("{0}{1}clid={2}",
                        homepage,
                        homepage.EndsWith("?") || homepage.EndsWith("&") ? "" : homepage.Contains('?') ? "&" : "?",
                        ManagerBrowser.Ctrl.get_RawClid(5));
                }
                _browser.Homepage = new Homepage(homepage);
                _homepage = homepage;
            }

            // A SelectedIndex of -1 means nothing is selected and is skipped. The index can be
            // used on _searchEngines because that array is the combo box's ItemsSource.
            if (QuickSearchComboBox.SelectedItem != _defaultSearchEngine && QuickSearchComboBox.SelectedIndex >= 0)
            {
                _browser.DefaultSearchEngine = _searchEngines[QuickSearchComboBox.SelectedIndex];
                _defaultSearchEngine = _searchEngines[QuickSearchComboBox.SelectedIndex];
            }

            // Walks the browser's extensions again by index and writes only those whose id has a
            // recorded state.
            if (_newExtensionActivity.Count > 0)
            {
                string browserId = _browser.Id;
                int extensionCount = ManagerBrowser.Ctrl.get_ExtensionCount(browserId);
                for (int index = 0; index < extensionCount; index++)
                {
                    m3comLib.IExtension extension = ManagerBrowser.Ctrl.get_Extension(browserId, index);
                    bool active;
                    if (_newExtensionActivity.TryGetValue(extension.Id, out active))
                    {
                        extension.Enable = active;
                    }
                }
            }

            // Opens the next change cycle: ValueChanged can fire again and the self-detaching
            // handlers are attached again.
            _changed = false;
            HomePageTextBox.TextChanged += HomepageChanged;
            QuickSearchComboBox.SelectionChanged += SearchEngineChanged;
        }

        /// <summary>
        /// Opens Hint centred on the clicked button and shows the button's content as its data.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Clicker.Visit(Path + "setya_info");
            Button button = (Button)sender;
            Hint.DataContext = button.Content;
            Hint.PlacementTarget = button;
            Hint.Placement = PlacementMode.Center;
            Hint.IsOpen = true;
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Moves the popup down by half the height of the grid that raised the event.
            Hint.VerticalOffset = e.NewSize.Height / 2d;
        }

        object IContent.Content
        {
            get { return this.Content; }
        }

        public CommitPolicy CommitPolicy
        {
            // With pending changes, the result depends on how many windows of the browser family
            // (the first two characters of Id) are open. None gives UsualCommit and one gives
            // NeedRestart. More than one gives NeedRestart for "GC" and Postopone for any other
            // family. Without changes, the result is UsualCommit only after the default browser
            // was requested. _changed is set only while ValueChanged has a subscriber.
            get
            {
                if (_changed)
                {
                    switch (ManagerBrowser.Ctrl.get_BrowserWindowCount(Id.Substring(0, 2)))
                    {
                        case 0:
                            return BrowserManagerGUI.CommitPolicy.UsualCommit;
                        case 1:
                            return BrowserManagerGUI.CommitPolicy.NeedRestart;
                        default:
                            if (_browser.Id.Substring(0, 2) == "GC")
                            {
                                return BrowserManagerGUI.CommitPolicy.NeedRestart;
                            }
                            return BrowserManagerGUI.CommitPolicy.Postopone;
                    }
                }
                if (!_makeDefaultBrowser)
                {
                    return BrowserManagerGUI.CommitPolicy.NothingCommit;
                }
                return BrowserManagerGUI.CommitPolicy.UsualCommit;
            }
        }

        public string Id
        {
            get { return _browser.Id; }
        }

        private void ClosePopupButton_Click(object sender, RoutedEventArgs e)
        {
            Hint.IsOpen = false;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Logs "qs." plus the selected item's text, with its dots turned into underscores. A
        /// selection made by SetYandexButton_Click skips the visit once and clears the flag.
        /// </summary>
        private void QuickSearchComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_setYandex)
            {
                Clicker.Visit(Path + "qs." + WebUtility.HtmlEncode(QuickSearchComboBox.SelectedItem.ToString()).Replace(".", "_"));
                return;
            }
            _setYandex = false;
        }

        private void HomePageTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Here dots are replaced before HTML encoding, while the other visits replace them
            // after encoding.
            Clicker.Visit(Path + "hp." + WebUtility.HtmlEncode(HomePageTextBox.Text.Replace('.', '_')));
        }

        private static bool IsYandex(string url)
        {
            return Regex.IsMatch(ManagerBrowser.Ctrl.get_HostName(url), "^(www\\.){0,1}yandex\\.(ru|com\\.tr|ua)$");
        }

        /// <summary>
        /// Handles a change of an extension's check box.
        /// </summary>
        private delegate void ExtensionActivityChangedDelegate(string id, string name, bool value);

        /// <summary>
        /// List box item for one extension. Setting Active raises ActivityChanged each time, even
        /// when the value is the same.
        /// </summary>
        private class BrowserExtension
        {
            private bool _activity;

            public BrowserExtension(string id, string name, bool active, bool enabled = true)
            {
                Name = name;
                Active = active;
                Id = id;
                Enabled = enabled;
            }

            public event ExtensionActivityChangedDelegate ActivityChanged;

            public string Name { get; private set; }

            public bool Active
            {
                get { return _activity; }
                set
                {
                    _activity = value;
                    OnActivityChanged();
                }
            }

            public string Id { get; private set; }

            public bool Enabled { get; private set; }

            private void OnActivityChanged()
            {
                ExtensionActivityChangedDelegate handler = ActivityChanged;
                if (handler != null)
                {
                    handler(Id, Name, _activity);
                }
            }
        }
    }
}
