using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// A home page and a search engine change in one browser.
    /// </summary>
    class MultipleChangesInOneBrowser : AbstractChange
    {
        protected IChange[] _changes;

        public MultipleChangesInOneBrowser(IChange[] changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException("changes");
            }
            _changes = changes;
        }

        protected override List<Inline> GetDescription()
        {
            return ParseInlines(GetText());
        }

        /// <summary>
        /// The description with the values put in, before its bold tags are parsed; the first HP
        /// and the first QS change give them.
        /// </summary>
        protected virtual string GetText()
        {
            IChange hp = _changes.First(c => c.Type == "HP");
            IChange qs = _changes.First(c => c.Type == "QS");
            return Properties.Resources.PopupHomepageAndSearchEngineChangeText.Replace("%%browser%%", hp.Browser).Replace("%%homepage%%", hp.To).Replace("%%engine%%", qs.To);
        }

        protected override string GetGroup()
        {
            return "hp_qs.";
        }

        public override void Accept()
        {
            foreach (IChange change in _changes)
            {
                change.Accept();
            }
        }

        public override void Decline()
        {
            foreach (IChange change in _changes)
            {
                change.Decline();
            }
        }
    }
}
