using BrowserManagerGUI.Wrappers;
using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Lookups in the service's change list. Touches no WPF type, so it also runs under Mono.
    /// </summary>
    static class ChangeList
    {
        /// <summary>
        /// The change of this type with the highest Id not above lastId, or null when there is none.
        /// </summary>
        public static IChange FindChange(int lastId, string type)
        {
            IChange result = null;
            int resultId = 0;
            int count = ManagerBrowser.Ctrl.ChangeCount;
            for (int i = 0; i < count; ++i)
            {
                IChange change = ManagerBrowser.Ctrl.Change[i];
                if (change.Type != type)
                    continue;
                int id = change.Id;
                if (id <= lastId && (result == null || id > resultId))
                {
                    result = change;
                    resultId = id;
                }
            }

            return result;
        }
    }
}
