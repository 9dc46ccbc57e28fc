/*
 * Turns one service change into a popup: type "HP" picks the home page text and group "hp.", any
 * other type the search engine text and "qs."; accept and decline go straight to the change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// One home page or search engine change.
    /// </summary>
    class SingleChange : AbstractChange
    {
        /// <summary>
        /// Protected so the guard variant can pass it to Guard.
        /// </summary>
        protected IChange _change;

        public SingleChange(IChange change)
        {
            if (change == null)
            {
                throw new ArgumentNullException("change");
            }
            _change = change;
        }

        protected override List<Inline> GetDescription()
        {
            return ParseInlines(GetText());
        }

        /// <summary>
        /// The description with the values put in, before its bold tags are parsed.
        /// </summary>
        protected virtual string GetText()
        {
            if (_change.Type == "HP")
            {
                return Properties.Resources.PopupHomepageChangeText.Replace("%%browser%%", _change.Browser).Replace("%%homepage%%", _change.To);
            }
            // Reached for every type but "HP", filling %%engine%% with the change's To value.
            return Properties.Resources.PopupSearchEngineChangeText.Replace("%%browser%%", _change.Browser).Replace("%%engine%%", _change.To);
        }

        protected override string GetGroup()
        {
            return _change.Type == "HP" ? "hp." : "qs.";
        }

        /// <summary>
        /// No extra step here; the guard variant calls this before turning protection on.
        /// </summary>
        public override void Accept()
        {
            _change.Accept();
        }

        public override void Decline()
        {
            _change.Decline();
        }
    }
}
