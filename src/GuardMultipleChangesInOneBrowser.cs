using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// A home page and a search engine change in one browser, with a host the service guards;
    /// accepting them turns protection on.
    /// </summary>
    class GuardMultipleChangesInOneBrowser : MultipleChangesInOneBrowser
    {
        public GuardMultipleChangesInOneBrowser(IChange[] changes) : base(changes)
        {
        }

        protected override string GetText()
        {
            return Guard.AddHostText(base.GetText(), _changes);
        }

        protected override string GetGroup()
        {
            return Guard.GetGroup(base.GetGroup());
        }

        public override void Accept()
        {
            base.Accept();
            Guard.Protect(_changes);
        }
    }
}
