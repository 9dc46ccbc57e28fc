using System.Linq;
using BrowserManagerGUI.Wrappers;
using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// What the guard popups add to their plain forms: the guarded host in the description, a
    /// "_guard" group, and protection turned on after accepting.
    /// </summary>
    static class Guard
    {
        /// <summary>
        /// Appends the sentence naming the guarded hosts of the changes (distinct, comma-separated).
        /// </summary>
        public static string AddHostText(string text, params IChange[] changes)
        {
            string hosts = string.Join(", ", changes.Select(GetHost).Where(h => !string.IsNullOrEmpty(h)).Distinct());
            return text + " " + Properties.Resources.PopupGuardHostText.Replace("%%host%%", hosts);
        }

        /// <summary>
        /// "hp." gives "hp_guard.", matching the popup's DlgId.
        /// </summary>
        public static string GetGroup(string group)
        {
            return group.TrimEnd('.') + "_guard.";
        }

        /// <summary>
        /// Sets protection "on" for each kind ("hp", "qs") among the changes whose ToUrl has a host
        /// to guard.
        /// </summary>
        public static void Protect(params IChange[] changes)
        {
            foreach (string kind in changes.Where(c => !string.IsNullOrEmpty(GetHost(c))).Select(c => c.Type.ToLowerInvariant()).Distinct().ToList())
            {
                ManagerBrowser.Ctrl.set_Protect(kind, "on");
            }
        }

        private static string GetHost(IChange change)
        {
            return ManagerBrowser.Ctrl.get_HostToGuard(change.ToUrl);
        }
    }
}
