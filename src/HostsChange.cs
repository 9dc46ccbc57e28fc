/*
 * Wraps one hosts-file change: a fixed resource text under the group "hosts.", with Accept and
 * Decline passed straight to the wrapped change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using m3comLib;

namespace BrowserManagerGUI
{
    class HostsChange : AbstractChange
    {
        private IChange _change;
        /// <summary>
        /// Rejects null so Accept and Decline can call the wrapped change without checks.
        /// </summary>
        public HostsChange(IChange change)
        {
            if (change == null)
            {
                throw new ArgumentNullException("change");
            }
            _change = change;
        }

        protected override List<Inline> GetDescription()
        {
            return new List<Inline> { new Run(Properties.Resources.PopupHostsFileChangeText) };
        }

        protected override string GetGroup()
        {
            return "hosts.";
        }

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
