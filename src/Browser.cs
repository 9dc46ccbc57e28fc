using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BrowserManagerGUI.Wrappers;
using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// One browser or profile known to the service. Every value is read from or written to
    /// ManagerBrowser.Ctrl when used; nothing is cached, and no field holds a WPF type.
    /// </summary>
    class Browser
    {
        private Browser(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an id the service does not list.
        /// </summary>
        public static Browser GetBrowser(string id)
        {
            if (!BrowserIds.Contains(id))
            {
                throw new ArgumentOutOfRangeException("id");
            }
            return new Browser(id);
        }

        /// <summary>
        /// All browsers and profiles of the service, in its order.
        /// </summary>
        public static IEnumerable<Browser> Browsers
        {
            get { return BrowserIds.Select(id => new Browser(id)); }
        }

        /// <summary>
        /// The icon of the executable at path; null for an empty or missing path.
        /// </summary>
        public static ImageSource GetBrowserIcon(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
            {
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        public string Id { get; private set; }

        public string FullName
        {
            get { return ManagerBrowser.Ctrl.get_BrowserName(Id); }
        }

        public ImageSource Icon
        {
            get { return GetBrowserIcon(ManagerBrowser.Ctrl.get_PathToBrowser(Id)); }
        }

        public Homepage Homepage
        {
            get { return new Homepage(ManagerBrowser.Ctrl.HP[Id]); }
            set { ManagerBrowser.Ctrl.set_HP(Id, value.Address); }
        }

        /// <summary>
        /// The engine whose Id the service reports as current, or SearchEngine.Empty when none of
        /// the browser's engines has it.
        /// </summary>
        public SearchEngine DefaultSearchEngine
        {
            get
            {
                string engineId = ManagerBrowser.Ctrl.QS[Id];
                return SearchEngines.FirstOrDefault(engine => engine.Id == engineId) ?? SearchEngine.Empty;
            }
            set { ManagerBrowser.Ctrl.set_QS(Id, value.Id); }
        }

        public IEnumerable<SearchEngine> SearchEngines
        {
            get
            {
                int count = ManagerBrowser.Ctrl.get_SearchEngineCount(Id);
                for (int i = 0; i < count; i++)
                {
                    ISearchEngine engine = ManagerBrowser.Ctrl.get_SearchEngine(Id, i);
                    yield return new SearchEngine(engine.Name, engine.Id);
                }
            }
        }

        /// <summary>
        /// Ids longer than two characters ("GC1") are profiles of the two-letter family ("GC").
        /// </summary>
        public bool IsProfile
        {
            get { return Id.Length > 2; }
        }

        /// <summary>
        /// The number of the service's browsers whose id starts with the same two letters.
        /// </summary>
        public int ProfilesCount
        {
            get
            {
                string family = Id.Substring(0, 2);
                return BrowserIds.Count(id => id.Substring(0, 2) == family);
            }
        }

        private static IEnumerable<string> BrowserIds
        {
            get
            {
                int count = ManagerBrowser.Ctrl.BrowserCount;
                for (int i = 0; i < count; i++)
                {
                    yield return ManagerBrowser.Ctrl.get_BrowserId(i);
                }
            }
        }
    }
}
