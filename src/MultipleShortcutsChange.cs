/*
 * Groups shortcut changes of several browsers into one popup whose text lists the browsers once
 * each and whose statistics group is always "scut2."; accept and decline go to every wrapped
 * change in array order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Shortcut changes of several browsers; each is handled as a SingleShortcutChange.
    /// </summary>
    class MultipleShortcutsChange : AbstractChange
    {
        private SingleShortcutChange[] _changes;

        public MultipleShortcutsChange(IChange[] changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException("changes");
            }
            // Wrapping happens once here, so the description, accept and decline all work on the
            // same wrapper objects.
            _changes = changes.Select(c => new SingleShortcutChange(c)).ToArray();
        }

        protected override List<Inline> GetDescription()
        {
            // Distinct keeps a browser with several shortcut changes to one mention.
            string browsers = string.Join(", ", _changes.Select(c => c.Browser).Distinct());
            return ParseInlines(Properties.Resources.PopupMultipleBrowserShortcutsChangeText.Replace("%%browsers%%", browsers));
        }

        protected override string GetGroup()
        {
            return "scut2.";
        }

        public override void Accept()
        {
            foreach (SingleShortcutChange change in _changes)
            {
                change.Accept();
            }
        }

        public override void Decline()
        {
            foreach (SingleShortcutChange change in _changes)
            {
                change.Decline();
            }
        }
    }
}
