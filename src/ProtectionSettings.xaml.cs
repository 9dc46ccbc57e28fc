/*
 * Builds the protection settings page from values read through ManagerBrowser.Ctrl: five
 * protection options with three states each, and two on/off program options. Each item records its
 * own first edit and forwards it once to the page, which raises its own ValueChanged once so the
 * host sees the page as dirty. ApplyChanges writes back only the items flagged as changed, then
 * clears every flag so later edits are reported again. Selecting values and opening hints also
 * pass path strings built from Path and a per-item group to Clicker.Visit.
 */
using System;
using BrowserManagerGUI.Wrappers;
using BrowserManagerGUI.Properties;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrowserManagerGUI
{
    public partial class ProtectionSettings : UserControl, IContent
    {
        #region "Main logic"

        /// <summary>
        /// Supplies hint text to a button; the group is kept only to build the path sent on each
        /// read.
        /// </summary>
        class HintHelper
        {
            string _text;
            string _path;
            /// <summary>
            /// Every read of Text, not only the first, calls Clicker.Visit before returning the
            /// text.
            /// </summary>
            public string Text { get { Clicker.Visit(_path); return _text; } }
            
            public HintHelper(string text, string group)
            {
                _text = text;
                // With group "home." the path is "setting.home.info".
                _path = ProtectionSettings.Path + group + "info";
            }
        }

        /// <summary>
        /// Holds one three-state protection option as an index that ComboBox bindings can use, and
        /// reports its first change through ValueChanged.
        /// </summary>
        class ProtectionSettingItem
        {
            /// <summary>
            /// Stays -1 until the constructor converts the initial value, so SelectedItem would
            /// throw if read first.
            /// </summary>
            int _selectedIndex = -1;
            bool _changed;
            public bool Changed { get { return _changed;  } set { _changed = value; } }
            public string Title { get; private set; }
            public HintHelper Hint { get; private set; }
            string Group { get; set; }

            /// <summary>
            /// This and ItemIndexToString are inverse mappings between "off", "on", "auto" and 0,
            /// 1, 2; any other input throws ArgumentOutOfRangeException.
            /// </summary>
            public static int StringItemToIndex(string value)
            {
                switch (value)
                {
                    case "off": return 0;
                    case "on": return 1;
                    case "auto": return 2;
                }
                throw new ArgumentOutOfRangeException("value");
            }

            public static string ItemIndexToString(int value)
            {
                switch (value)
                {
                    case 0: return "off";
                    case 1: return "on";
                    case 2: return "auto";
                    default: throw new ArgumentOutOfRangeException("SelectedIndex");
                }
            }

            public string SelectedItem
            {
                get
                {
                    return ItemIndexToString(_selectedIndex);
                }
            }

            public int SelectedIndex
            {
                get { return _selectedIndex; }
                // Calls OnChange even when the new index equals the old one, so setting any value
                // marks the item changed.
                set
                {
                    _selectedIndex = value;
                    OnChange();
                    // Index 1 visits the suffix "mess", while indexes 0 and 2 use "off" and
                    // "auto"; other indexes visit nothing.
                    switch (_selectedIndex)
                    {
                        case 0:
                            Clicker.Visit(Path + Group + "off");
                            break;
                        case 1:
                            Clicker.Visit(Path + Group + "mess");
                            break;
                        case 2:
                            Clicker.Visit(Path + Group + "auto");
                            break;
                    }
                }
            }

            public string Id { get; private set; }
            public event Action<string> ValueChanged;

            public ProtectionSettingItem(string id, string title, string value)
            {
                Id = id;
                Title = title;

                // An id other than these five leaves Group and Hint null.
                switch (id)
                {
                    case "hp":
                        Group = "home.";
                        Hint = new HintHelper(BrowserManagerGUI.Properties.Resources.ProtectionSettingsHomepageHintText, Group);
                        break;
                    case "qs":
                        Group = "search.";
                        Hint = new HintHelper(BrowserManagerGUI.Properties.Resources.ProtectionSettingsDefaultSearchEngineHintText, Group);
                        break;
                    case "dflt":
                        Group = "dflt.";
                        Hint = new HintHelper(BrowserManagerGUI.Properties.Resources.ProtectionSettingsDefaultBrowserHintText, Group);
                        break;
                    case "hosts":
                        Group = "hosts.";
                        Hint = new HintHelper(BrowserManagerGUI.Properties.Resources.ProtectionSettingsHostsFileHintText, Group);
                        break;
                    case "scut":
                        Group = "scut.";
                        Hint = new HintHelper(BrowserManagerGUI.Properties.Resources.ProtectionSettingsBrowsersShortcutsHintText, Group);
                        break;
                }
                // Sets the field directly so the initial value neither raises ValueChanged nor
                // visits a path.
                _selectedIndex = StringItemToIndex(value);
            }

            /// <summary>
            /// Raises ValueChanged only for the first change; Changed is set only once a subscriber
            /// exists, and ApplyChanges clears it again.
            /// </summary>
            void OnChange()
            {
                if (_changed || ValueChanged == null)
                    return;
                ValueChanged(Id);
                _changed = true;
            }
        }

        /// <summary>
        /// On/off counterpart of ProtectionSettingItem, used for the tray icon and autorun options.
        /// </summary>
        class ProgramSettingItem
        {
            bool _active;
            bool _changed;
            public bool Changed { get { return _changed; } set { _changed = value; } }
            public string Title { get; set; }
            string Group { get; set; }
            public bool Active
            {
                get { return _active; }
                set
                {
                    _active = value;
                    OnChange();
                    // A true value with group "icon." visits "setting.icon.on".
                    Clicker.Visit(Path + Group + (value ? "on" : "off"));
                }
            }
            public string Id { get; private set; }
            public event Action<string> ValueChanged;

            public ProgramSettingItem(string id, string title, bool active)
            {
                Id = id;
                Title = title;
                _active = active;

                // Unlike protection items, an unknown id throws here instead of leaving Group
                // unset.
                switch (id)
                {
                    case "tray":
                        Group = "icon.";
                        break;
                    case "autorun":
                        Group = "start.";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("id");
                }
            }

            void OnChange()
            {
                if (_changed || ValueChanged == null)
                    return;
                ValueChanged(Id);
                _changed = true;
            }
        }

        #endregion

        ProtectionSettingItem[] _protectionItems;
        ProgramSettingItem[] _programItems;
        bool _changed;
        /// <summary>
        /// Black at 70% opacity, used as the text colour of a ComboBox while it shows the disabled
        /// option.
        /// </summary>
        SolidColorBrush _grayedBrush;
        public static string Path { get { return "setting."; } }

        public ProtectionSettings()
        {
            // Created before InitializeComponent so the brush already exists if SelectionChanged
            // fires while the XAML loads.
            _grayedBrush = new SolidColorBrush(Colors.Black) { Opacity = 0.7 };
            InitializeComponent();

            _protectionItems = new ProtectionSettingItem[] {
                new ProtectionSettingItem("qs", BrowserManagerGUI.Properties.Resources.ProtectionSettingsDefaultSearchEngineText, ManagerBrowser.Ctrl.get_Protect("qs")), 
                new ProtectionSettingItem("hp", BrowserManagerGUI.Properties.Resources.ProtectionSettingsHomepageText, ManagerBrowser.Ctrl.get_Protect("hp")),
                new ProtectionSettingItem("dflt", BrowserManagerGUI.Properties.Resources.ProtectionSettingsDefaultBrowserText, ManagerBrowser.Ctrl.get_Protect("dflt")), 
                new ProtectionSettingItem("hosts", BrowserManagerGUI.Properties.Resources.ProtectionSettingsHostFileText, ManagerBrowser.Ctrl.get_Protect("hosts")), 
                new ProtectionSettingItem("scut", BrowserManagerGUI.Properties.Resources.ProtectionSettingsBrowsersShortcutsText, ManagerBrowser.Ctrl.get_Protect("scut")), 
            };

            _programItems = new ProgramSettingItem[]
            {
                new ProgramSettingItem("tray", BrowserManagerGUI.Properties.Resources.ProtectionSettingsShowTrayIconText, ManagerBrowser.Ctrl.TrayIcon),
                new ProgramSettingItem("autorun", BrowserManagerGUI.Properties.Resources.ProtectionSettingsAutostartText, ManagerBrowser.Ctrl.AutoRun),
            };

            // Handlers are attached only after every item is built, so loading the initial values
            // raises no change events.
            foreach (var item in _protectionItems)
                item.ValueChanged += OnChange;
            foreach (var item in _programItems)
                item.ValueChanged += OnChange;

            ProtectionOptionsList.ItemsSource = _protectionItems;
            ProgramOptionsList.ItemsSource = _programItems;
        }

        /// <summary>
        /// The hint buttons have a HintHelper as their content; reading its Text also visits that
        /// hint's info path.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var btn = (Button)sender;
            var hint = (HintHelper)btn.Content;
            Hint.DataContext = hint.Text;
            Hint.PlacementTarget = btn;
            Hint.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            Hint.IsOpen = true;
        }

        /// <summary>
        /// Reports only the first item change to the host until ApplyChanges clears _changed.
        /// </summary>
        private void OnChange(string valueId)
        {
            if (_changed || ValueChanged == null)
                return;
            ValueChanged(valueId);
            _changed = true;
        }

        /// <summary>
        /// Does nothing unless some item reported a change since the last apply.
        /// </summary>
        public void ApplyChanges()
        {
            if (!_changed)
                return;
            foreach (var item in _protectionItems)
            {
                if (!item.Changed)
                    continue;
                // SelectedItem turns the index back into "off", "on" or "auto" before it is
                // written.
                ManagerBrowser.Ctrl.set_Protect(item.Id, item.SelectedItem);
                item.Changed = false;
            }
            foreach (var item in _programItems)
            {
                if (!item.Changed)
                    continue;
                switch (item.Id)
                {
                    case "tray":
                        ManagerBrowser.Ctrl.TrayIcon = item.Active;
                        break;
                    case "autorun":
                        ManagerBrowser.Ctrl.AutoRun = item.Active;
                        break;
                }
                item.Changed = false;
            }
            // Cleared last, after every item flag, so the next edit raises ValueChanged again.
            _changed = false;
        }

        #region IContent

        object IContent.Content { get { return this.Content; } }
        string IContent.Path { get { return Path; } }
        /// <summary>
        /// Any unapplied change asks for a usual commit; otherwise the host is told there is
        /// nothing to commit.
        /// </summary>
        public CommitPolicy CommitPolicy { get { return _changed ? CommitPolicy.UsualCommit : CommitPolicy.NothingCommit; } }
        public event Action<string> ValueChanged;
        public string Id { get { return "Protection"; } }

        #endregion

        private void Grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Moves the hint popup down by half the grid height; a height of 400 gives an offset
            // of 200.
            Hint.VerticalOffset = e.NewSize.Height / 2;
        }

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A selection change that adds no item leaves the colour as it is.
            if (e.AddedItems.Count == 0)
                return;
            var cb = (ComboBox)sender;
            // The cast to object makes this a reference comparison with the resource string, not a
            // text comparison.
            if (((ComboBoxItem)e.AddedItems[0]).Content == (object)BrowserManagerGUI.Properties.Resources.DisabledProtectOptionText)
            {
                cb.Foreground = _grayedBrush;
            }
            else
            {
                cb.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        private void ClosePopupButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hint.IsOpen = false;
        }
    }
}
