/*
 * Wraps one default-browser change for the popup. It shows fixed resource text under the group
 * "dflt." and forwards Accept and Decline to the wrapped change. It also exposes both browser
 * names and their icons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using BrowserManagerGUI.Wrappers;
using m3comLib;

namespace BrowserManagerGUI
{
    class DefaultBrowserChange : AbstractChange
    {
        private IChange _change;
        /// <summary>
        /// A null change is rejected here, so the members below dereference _change without checks.
        /// </summary>
        public DefaultBrowserChange(IChange change)
        {
            if (change == null)
            {
                throw new ArgumentNullException("change");
            }
            _change = change;
        }

        protected override List<Inline> GetDescription()
        {
            return new List<Inline>{new Run(Properties.Resources.PopupDefaultBrowserChangeText)};
        }

        protected override string GetGroup()
        {
            return "dflt.";
        }

        public override void Accept()
        {
            _change.Accept();
        }

        public override void Decline()
        {
            _change.Decline();
        }

        public string From { get { return _change.From; } }
        public string To { get { return _change.To; } }
        /// <summary>
        /// The id "YB" is served from YandexBrowser.Icon. Any other id is resolved to the browser's
        /// path, and the icon is loaded from that path.
        /// </summary>
        public System.Windows.Media.ImageSource FromIcon 
        {
            get
            {
                if (_change.FromId == "YB") 
                {
                    return YandexBrowser.Icon;
                }
                return Browser.GetBrowserIcon(ManagerBrowser.Ctrl.get_PathToBrowser(_change.FromId));
            }
        }
        /// <summary>
        /// Same lookup as FromIcon, applied to the target browser id.
        /// </summary>
        public System.Windows.Media.ImageSource ToIcon 
        {
            get
            {
                if (_change.ToId == "YB")
                {
                    return YandexBrowser.Icon;
                }
                return Browser.GetBrowserIcon(ManagerBrowser.Ctrl.get_PathToBrowser(_change.ToId));
            }
        }
        
    }
}
