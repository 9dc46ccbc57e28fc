/*
 * Creates one CoCtrl COM object on first use, shares it through Ctrl, and Authorize forwards the
 * key to it.
 */
using m3comLib;

namespace BrowserManagerGUI.Wrappers
{
    static class ManagerBrowser
    {
        static ManagerBrowser()
        {
            _ctrl = new CoCtrl();
        }

        public static void Authorize(string key)
        {
            _ctrl.Authorize(key);
        }

        public static ICtrl Ctrl
        {
            get { return _ctrl; }
        }

        private static ICtrl _ctrl;
    }

}
