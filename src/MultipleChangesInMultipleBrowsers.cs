/*
 * Chooses the popup text and statistics group by which change types the batch holds, and passes
 * accept or decline to every change in turn; GetText, GetGroup and the array stay open to the
 * guard variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Home page and/or search engine changes in several browsers.
    /// </summary>
    class MultipleChangesInMultipleBrowsers : AbstractChange
    {
        /// <summary>
        /// Protected so the guard variant can hand the same changes to Guard.
        /// </summary>
        protected IChange[] _changes;

        public MultipleChangesInMultipleBrowsers(IChange[] changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException("changes");
            }
            _changes = changes;
        }

        private bool HasHomepage { get { return _changes.Any(c => c.Type == "HP"); } }
        private bool HasSearchEngine { get { return _changes.Any(c => c.Type == "QS"); } }

        protected override List<Inline> GetDescription()
        {
            return ParseInlines(GetText());
        }

        /// <summary>
        /// The description naming the browsers (distinct, comma-separated), before its bold tags
        /// are parsed.
        /// </summary>
        protected virtual string GetText()
        {
            string text;
            // Any change not typed HP counts as a search engine, so a batch with no HP change,
            // even an empty one, gets the search engine text.
            if (HasHomepage && HasSearchEngine)
                text = Properties.Resources.PopupMultipleHomepagesAndSearchEnginesChangeText;
            else if (HasHomepage)
                text = Properties.Resources.PopupMultipleHomepagesChangeText;
            else
                text = Properties.Resources.PopupMultipleSearchEnginesChangeText;
            // Changes in browsers A, B and A fill the list with "A, B".
            return text.Replace("%%browsers%%", string.Join(", ", _changes.Select(c => c.Browser).Distinct()));
        }

        /// <summary>
        /// "hp_qs2.", "hp2." or "qs2." by the kinds present, as the popup's DlgId.
        /// </summary>
        protected override string GetGroup()
        {
            // Same test as the text: no HP change gives "qs2.".
            if (HasHomepage && HasSearchEngine)
                return "hp_qs2.";
            return HasHomepage ? "hp2." : "qs2.";
        }

        public override void Accept()
        {
            // Goes in array order; an exception stops the remaining changes.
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
