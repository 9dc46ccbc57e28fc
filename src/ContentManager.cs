using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrowserManagerGUI.Wrappers;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Builds the settings window's pages and answers for all of them at once.
    /// </summary>
    static class ContentManager
    {
        /// <summary>
        /// Policies from weakest to strongest.
        /// </summary>
        private static readonly CommitPolicy[] PolicyStrength =
        {
            CommitPolicy.NothingCommit,
            CommitPolicy.UsualCommit,
            CommitPolicy.Postopone,
            CommitPolicy.NeedRestart
        };

        /// <summary>
        /// The pages, in the order of their titles in the list.
        /// </summary>
        private static List<IContent> _contents = new List<IContent>();

        public static event Action<string> ValueChanged;

        public static event Action ContentUpdated;

        /// <summary>
        /// The strongest policy of all pages.
        /// </summary>
        public static CommitPolicy CommitPolicy
        {
            get
            {
                CommitPolicy result = CommitPolicy.NothingCommit;
                foreach (IContent content in _contents)
                {
                    CommitPolicy policy = content.CommitPolicy;
                    if (Array.IndexOf(PolicyStrength, policy) > Array.IndexOf(PolicyStrength, result))
                    {
                        result = policy;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Ids of the pages that need a restart while their family (the first two characters of
        /// the id) still has a window open.
        /// </summary>
        public static string[] BrowsersToRestart
        {
            get
            {
                return _contents
                    .Where(content => content.CommitPolicy == CommitPolicy.NeedRestart
                        && ManagerBrowser.Ctrl.get_BrowserWindowCount(content.Id.Substring(0, 2)) > 0)
                    .Select(content => content.Id)
                    .ToArray();
            }
        }

        /// <summary>
        /// Creates the pages and lists their titles in itemsList; selecting a title shows the
        /// page in settingsContent and makes it the window's DataContext. The first page is
        /// selected at once. darkSideFooterContent needs nothing beyond its template.
        /// </summary>
        public static void PrepareMainWindow(ListBox itemsList, ContentControl settingsContent, ContentControl darkSideFooterContent)
        {
            // Each browser gets its 1-based number within its two-letter family: "GC", "GC1" and
            // "GC2" become "GC#1", "GC1#2" and "GC2#3". The wrapped browser has a page of its own.
            Dictionary<string, int> familyNumbers = new Dictionary<string, int>();
            foreach (Browser browser in Browser.Browsers)
            {
                string family = browser.Id.Substring(0, 2);
                int number;
                familyNumbers.TryGetValue(family, out number);
                familyNumbers[family] = ++number;
                if (browser.Id == YandexBrowser.BrowserId)
                {
                    continue;
                }
                AddPage(itemsList, new BrowserSettings(browser.Id + "#" + number), browser.FullName);
            }

            if (YandexBrowser.IsInstalled)
            {
                AddPage(itemsList, new YandexBrowserSettings(), Properties.Resources.AdYandexBrowserText);
            }
            AddPage(itemsList, new ProtectionSettings(), Properties.Resources.ListItemProtectionText);
            AddPage(itemsList, new ChangesHistory(), Properties.Resources.ListItemChangesHistoryText);

            // The ad panel lives in the list's template.
            if (YandexBrowser.IsInstalled || !YandexBrowser.ShowAd)
            {
                ((FrameworkElement)itemsList.Template.FindName("AdPanel", itemsList)).Visibility = Visibility.Collapsed;
            }

            itemsList.SelectionChanged += (sender, e) =>
            {
                // Ctrl+click can leave nothing selected; the shown page then stays.
                if (itemsList.SelectedIndex < 0)
                {
                    return;
                }
                IContent page = _contents[itemsList.SelectedIndex];
                settingsContent.Content = page;
                Window.GetWindow(settingsContent).DataContext = page;
                if (ContentUpdated != null)
                {
                    ContentUpdated();
                }
            };
            itemsList.SelectedIndex = 0;
        }

        public static void ApplyChanges()
        {
            foreach (IContent content in _contents)
            {
                content.ApplyChanges();
            }
        }

        private static void AddPage(ListBox itemsList, IContent page, string title)
        {
            page.ValueChanged += valueId =>
            {
                if (ValueChanged != null)
                {
                    ValueChanged(valueId);
                }
            };
            _contents.Add(page);
            itemsList.Items.Add(title);
        }
    }
}
