/*
 * Wraps one browser shortcut change. The description names the browser through a resource template
 * with bold markup, and declining first repairs the shortcuts before declining the change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using BrowserManagerGUI.Wrappers;
using m3comLib;

namespace BrowserManagerGUI
{
    class SingleShortcutChange : AbstractChange
    {
        private IChange _change;

        public string Browser { get { return _change.Browser; } }
        /// <summary>
        /// Browser ids longer than two characters are treated as profiles, for example "GC" is not
        /// a profile but any longer id is.
        /// </summary>
        protected bool IsProfile { get { return _change.BrowserId.Length > 2; } }

        public SingleShortcutChange(IChange change)
        {
            if (change == null)
            {
                throw new ArgumentNullException("change");
            }
            _change = change;
        }
        protected override List<Inline> GetDescription()
        {
            // The %%browser%% placeholder is filled before ParseInlines runs, so a browser name
            // containing bold tags would also be parsed as markup.
            return ParseInlines(Properties.Resources.PopupBrowserShortcutChangeText.Replace("%%browser%%", _change.Browser));
        }

        protected override string GetGroup()
        {
            return "scut.";
        }

        public override void Accept()
        {
            _change.Accept();
        }

        /// <summary>
        /// FixShortcuts runs before Decline. If either call throws, the change is accepted instead,
        /// so the change still ends up resolved one way or the other, even when the repair already
        /// succeeded.
        /// </summary>
        public override void Decline()
        {
            try
            {
                ManagerBrowser.Ctrl.FixShortcuts(_change.To);
                _change.Decline();
            }
            catch
            {
                _change.Accept();
            }
        }
    }
}
