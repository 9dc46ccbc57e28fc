/*
 * Builds the history tab's list of browser-setting changes from the change log held by
 * ManagerBrowser.Ctrl. DisplayMoreChanges walks the log from its last index down to zero and drops
 * filtered entries. It sorts each remaining change into an active ChangeInfo (with a details
 * button) or an inactive one (without), then binds them to ChangesItems with a separator and a
 * "More" marker. ChangeInfo supplies the icon, description, date text and button visibility to the
 * item template, and its ShowDetails opens a dialog that can decline the change. A "More" click
 * raises _inactiveCap and rebuilds the whole list from scratch.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BrowserManagerGUI.Wrappers;
using m3comLib;

namespace BrowserManagerGUI
{
    public partial class ChangesHistory : UserControl, IContent
    {
        /// <summary>
        /// How many inactive entries the first walk shows and each "More" click adds; active
        /// entries are limited by one per kind per browser plus one default-browser entry.
        /// </summary>
        const int MaxChangesAtOnce = 5;
        // Grows by MaxChangesAtOnce with each "More" click.
        int _inactiveCap = MaxChangesAtOnce;
        // Set during a walk when the cap leaves a change out.
        bool _moreChanges;
        /// <summary>
        /// Holds the first HP and QS change found per browser and the first DFLT change; rebuilt on
        /// every walk.
        /// </summary>
        List<ChangeInfo> _activeChanges = new List<ChangeInfo>();
        List<ChangeInfo> _inactiveChanges = new List<ChangeInfo>();
        /// <summary>
        /// Once true, every later DFLT change in the same walk goes to the inactive list instead.
        /// </summary>
        bool _defaultBrowserAdded = false;
        /// <summary>
        /// Keyed by BrowserId, records which change kinds already have their active entry for that
        /// browser.
        /// </summary>
        Dictionary<string, BrowserUsedChanges> _usedChanges = new Dictionary<string, BrowserUsedChanges>();
        public ChangesHistory()
        {
            InitializeComponent();
            // First walk runs with _inactiveCap at MaxChangesAtOnce, so at most 5 inactive entries
            // appear.
            DisplayMoreChanges();
        }

        /// <summary>
        /// Adds a change without a details button; once the inactive list holds _inactiveCap items
        /// the change is left out and _moreChanges set. For DFLT the icon is that of the browser
        /// the default moved away from (FromId); otherwise it is the changed browser's icon. The
        /// browserId argument is not read.
        /// </summary>
        private void AddInactiveBrowserChange(string browserId, IChange change)
        {
            // The cap is checked before any icon lookup, so once the list is full, every further
            // change only sets _moreChanges. For example, with a cap of 5 and 5 items already
            // held, the sixth change is left out and "More" is shown.
            if (_inactiveChanges.Count >= _inactiveCap)
            {
                _moreChanges = true;
                return;
            }
            try
            {
                ImageSource img = null;
                // If a lookup throws ArgumentOutOfRangeException, the change is logged and not
                // added, so it does not count toward the cap. An empty path leaves img null and
                // the entry is still added without an icon.
                if (change.Type == "DFLT")
                {
                    if (change.FromId == "YB")
                        img = YandexBrowser.Icon;
                    else if (!String.IsNullOrEmpty(ManagerBrowser.Ctrl.PathToBrowser[change.FromId]))
                        img = Browser.GetBrowser(change.FromId).Icon;
                }
                else if (!String.IsNullOrEmpty(ManagerBrowser.Ctrl.PathToBrowser[change.BrowserId]))
                    img = Browser.GetBrowser(change.BrowserId).Icon;

                _inactiveChanges.Add(new ChangeInfo(img, change, false));
            }
            catch (ArgumentOutOfRangeException )
            {
                ManagerBrowser.Ctrl.Log("Browser for id " + change.BrowserId + "not found");
            }
        }

        /// <summary>
        /// Walks the change log newest first, so the first HP and QS change per browser and the
        /// first DFLT change become active entries with details; older ones of the same kind go to
        /// the capped inactive list. Each call starts afresh, so nothing is listed twice; a "More"
        /// item ends the list while the cap leaves older changes out.
        /// </summary>
        private void DisplayMoreChanges()
        {
            _activeChanges.Clear();
            _inactiveChanges.Clear();
            _usedChanges.Clear();
            _defaultBrowserAdded = false;
            _moreChanges = false;
            int allChange = ManagerBrowser.Ctrl.ChangeCount;
            int allProfiles = 0;
            foreach (var item in Browser.Browsers)
            {
                allProfiles += item.ProfilesCount;
            }

            // The first change seen of each kind takes the active slot, so the direction of this
            // loop decides which changes become active.
            for (int i = allChange - 1; i >= 0; --i)
            {
                IChange change = ManagerBrowser.Ctrl.get_Change(i);
                // Skipped changes never appear, never count toward the cap and never set
                // _moreChanges.
                if (change.NeedResolve || change.Src == "" || change.Src == "init" 
                    || change.Src == "restored" || change.Src == "user" || change.Src == "unchanged" 
                    || change.Src == "innoc" || change.Src == "unprotect" || change.BrowserId == "MC")
                {
                    continue;
                }
                switch (change.Type)
                {
                    case "HP":
                    case "QS":
                        {
                            try
                            {
                                // The browser is looked up before any slot is marked used, so if
                                // the lookup throws, the slot stays free for the next change of
                                // that kind.
                                Browser browser = Browser.GetBrowser(change.BrowserId);
                                BrowserUsedChanges usedChange;
                                if (!_usedChanges.TryGetValue(change.BrowserId, out usedChange))
                                {
                                    usedChange = new BrowserUsedChanges();
                                    _usedChanges[change.BrowserId] = usedChange;

                                }
                                // For example, reading HP(a), HP(a), QS(a) in loop order makes the
                                // first HP active, the second HP inactive and the QS active, since
                                // HP and QS keep separate flags.
                                if ((change.Type == "HP" && !usedChange.Homepage) || (change.Type == "QS" && !usedChange.SearchEngine))
                                {
                                    _activeChanges.Add(new ChangeInfo(browser.Icon, change));
                                    if (change.Type == "HP")
                                        usedChange.Homepage = true;
                                    else
                                        usedChange.SearchEngine = true;
                                }
                                else
                                    AddInactiveBrowserChange(change.BrowserId, change);
                            }
                            catch (ArgumentOutOfRangeException )
                            {
                                ManagerBrowser.Ctrl.Log("Browser for id " + change.BrowserId + "not found");
                            }
                        }
                        break;
                    case "HOSTS":
                        {
                            // HOSTS changes never take an active slot, and they do not go through
                            // AddInactiveBrowserChange, so they repeat its cap check here;
                            // continue simply moves on to the next log index.
                            if (_inactiveChanges.Count >= _inactiveCap)
                            {
                                _moreChanges = true;
                                continue;
                            }

                            // Uses the Uri constructor, which loads the icon as a BitmapImage from
                            // the application's resources.
                            _inactiveChanges.Add(new ChangeInfo(
                                new Uri("pack://application:,,,/BrowserManagerGUI;component/Resources/HostsFileIcon.png", UriKind.Absolute),
                                change, false));
                        }
                        break;
                    case "DFLT":
                        {
                            // If the icon lookup throws, the break below still leaves the switch
                            // while _defaultBrowserAdded stays false, so the next DFLT change can
                            // take the active slot.
                            if (!_defaultBrowserAdded)
                            {
                                try
                                {
                                    ImageSource img = null;
                                    if (change.FromId == "YB")
                                        img = YandexBrowser.Icon;
                                    else if (!String.IsNullOrEmpty(ManagerBrowser.Ctrl.PathToBrowser[change.FromId]))
                                        img = Browser.GetBrowser(change.FromId).Icon;

                                    _activeChanges.Add(new ChangeInfo(img, change));
                                    _defaultBrowserAdded = true;
                                }
                                catch (ArgumentOutOfRangeException )
                                {
                                    ManagerBrowser.Ctrl.Log("Browser for id " + change.BrowserId + "not found");
                                }
                                break;
                            }
                            // Every DFLT change after the active one goes to the capped inactive
                            // list.
                            AddInactiveBrowserChange(change.FromId, change);
                        }
                        break;
                    default:
                        // Any other type goes to the inactive list; Description and ShowDetails
                        // handle only HP, QS, HOSTS, DFLT and SCUT and throw
                        // ArgumentOutOfRangeException for anything else.
                        AddInactiveBrowserChange(change.BrowserId, change);
                        break;
                }

            }
            
            // Order shown: active entries, then a separator only when both groups are non-empty,
            // then inactive entries, then "More" while changes are left out.
            List<ChangeItem> source = new List<ChangeItem>(_activeChanges);
            if (_inactiveChanges.Count > 0)
            {
                if (_activeChanges.Count > 0)
                    source.Add(new InactiveChangesHeader());
                source.AddRange(_inactiveChanges);
            }
            if (_moreChanges)
                source.Add(new ReadMoreChanges());
            // It's required for update list 
            ChangesItems.ItemsSource = null;
            ChangesItems.ItemsSource = source;
        }

        public event Action<string> ValueChanged;
        public void ApplyChanges()
        {
            // Do nothing
        }

        /// <summary>
        /// This page only displays history, so there are no settings for the host to commit.
        /// </summary>
        public CommitPolicy CommitPolicy
        {
            get { return CommitPolicy.NothingCommit; }
        }

        /// <summary>
        /// Identifies this page to the host as "History".
        /// </summary>
        public string Id
        {
            get { return "History"; }
        }

        private void DetailsButton_Click(object sender, RoutedEventArgs e)
        {
            // The visit is recorded before the Tag checks, so even a click that fails is counted.
            Clicker.Visit(Path + "detail");
            Button button  = (Button)sender;
            if (button.Tag == null)
            {
                ManagerBrowser.Ctrl.Log("Can't show change detail!");
                return;
            }
            // The Tag must hold a ChangeInfo; a null Tag or any other type is logged and ignored.
            ChangeInfo info = button.Tag as ChangeInfo;
            if (info == null)
            {
                ManagerBrowser.Ctrl.Log("Can't show change detail!");
                return;
            }
            info.ShowDetails();
        }

        /// <summary>
        /// Prefix for this page's Clicker.Visit keys, for example "log.detail" above.
        /// </summary>
        public string Path
        {
            get { return "log."; }
        }

        /// <summary>
        /// Per-browser flags that show whether the active HP slot and the active QS slot are
        /// already taken.
        /// </summary>
        private class BrowserUsedChanges
        {
            public bool Homepage { get; set; }
            public bool SearchEngine { get; set; }
        }

        private void ReadMoreChanges_Click(object sender, RoutedEventArgs e)
        {
            // The cap grows 5, 10, 15 and so on; DisplayMoreChanges clears everything first, so
            // the list is rebuilt rather than appended to.
            _inactiveCap += MaxChangesAtOnce;
            DisplayMoreChanges();
        }
    }

    /// <summary>
    /// Empty common base so one ItemsSource can hold change entries, the separator and the "More"
    /// marker.
    /// </summary>
    public class ChangeItem
    {
    }

    public class ChangeInfo : ChangeItem
    {
        private IChange _change;
        private Image _image;
        /// <summary>
        /// Returns the Source of the Image built in the constructor; this is null when no icon was
        /// found.
        /// </summary>
        public ImageSource BrowserIcon
        {
            get { return _image.Source; }
        }

        public string Description
        {
            get
            {
                switch (_change.Type)
                {
                    case "HP":
                        return Properties.Resources.ChangesHistoryHomepageChangedText;
                    case "QS":
                        return Properties.Resources.ChangesHistorySearchEngineChangedText;
                    case "HOSTS":
                        return Properties.Resources.ChangesHistoryHostsFileChangedText;
                    case "DFLT":
                        return Properties.Resources.ChangesHistoryDefaultBrowserChangedText;
                    case "SCUT":
                        return Properties.Resources.ChangesHistoryShortcutChangedText;
                    default:
                        throw new ArgumentOutOfRangeException("Change.Type");
                }
            }
        }

        public string Date
        {
            get
            {
                DateTime date = _change.Date;
                DateTime now = DateTime.Now;
                // Compares calendar dates only, so a change made late the previous evening shows
                // the yesterday text just after midnight. Two or more days back, or any negative
                // difference, falls to the day.month.two-digit-year format.
                switch ((now.Date - date.Date).Days)
                {
                        case 0:
                            return Properties.Resources.ChangesHistoryTodayText;
                        case 1:
                            return Properties.Resources.ChangesHistoryYesterdayText;
                        default:
                            return date.ToString("dd.MM.yy");
                }
            }
        }

        public bool WithDetails { get; private set; }

        public Visibility DetailsButtonVisibility
        {
            get
            {
                if (WithDetails)
                    return Visibility.Visible;
                // Hidden, not Collapsed, keeps the button's space, so rows with and without
                // details stay aligned.
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// The two-argument constructors default withDetails to true and are the ones used for
        /// active entries.
        /// </summary>
        public ChangeInfo(ImageSource img, IChange change) : this(img, change, true)
        {
            
        }

        public ChangeInfo(ImageSource img, IChange change, bool withDetails)
        {
            _image = new Image {Source = img};
            _change = change;
            WithDetails = withDetails;
        }

        public ChangeInfo(Uri iconURI, IChange change) : this(iconURI, change, true)
        {
        }

        public ChangeInfo(Uri iconURI, IChange change, bool withDetails)
        {
            _image = new Image {Source = new BitmapImage(iconURI)};
             _change = change;
            WithDetails = withDetails;
        }

        /// <summary>
        /// Opens the detail dialog for this change and declines it when the user confirms
        /// declining. showDeclineButton is true when the browser's current value still differs
        /// from the value before the change; IE's search engine is compared by name instead of by
        /// id.
        /// </summary>
        public void ShowDetails()
        {
            AbstractChange change;
            bool showDeclineButton = true;
            switch (_change.Type)
            {
                case "HP":
                    change = new SingleChange(_change);
                    // Decline is offered only while the current homepage still differs from the
                    // pre-change value. HOSTS, DFLT and SCUT changes keep the default of true.
                    showDeclineButton = ManagerBrowser.Ctrl.HP[_change.BrowserId] != _change.From;
                    break;
                case "QS":
                    change = new SingleChange(_change);
                    if (_change.BrowserId != "IE")
                        showDeclineButton = ManagerBrowser.Ctrl.QS[_change.BrowserId] != _change.FromId;
                    else
                        showDeclineButton = Browser.GetBrowser("IE").DefaultSearchEngine.Name != _change.From;
                    break;
                case "HOSTS":
                    change = new HostsChange(_change);
                    break;
                case "DFLT":
                    change = new DefaultBrowserChange(_change);
                    break;
                case "SCUT":
                    change = new SingleShortcutChange(_change);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("_change.Type");
            }
            
            ChangeDetailWindow detailsWindow = new ChangeDetailWindow(showDeclineButton);
            detailsWindow.DataContext = change;
            // The decline runs only when the dialog returns true and the user chose to decline;
            // the history list is not rebuilt afterwards.
            if (detailsWindow.ShowDialog().Value && detailsWindow.DeclaineChanges)
            {
                Clicker.Visit("log.detail.save");
                _change.Decline();
            }
        }
    }

    /// <summary>
    /// Marker item placed last while _moreChanges is set; clicking it runs ReadMoreChanges_Click.
    /// </summary>
    public class ReadMoreChanges  : ChangeItem
    {
    }

    /// <summary>
    /// Marker item placed between the active and inactive groups when both are non-empty.
    /// </summary>
    public class InactiveChangesHeader : ChangeItem
    {
    }
}
