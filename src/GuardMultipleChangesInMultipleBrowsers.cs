using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Home page and/or search engine changes in several browsers, with a host the service
    /// guards; accepting them turns protection on.
    /// </summary>
    class GuardMultipleChangesInMultipleBrowsers : MultipleChangesInMultipleBrowsers
    {
        public GuardMultipleChangesInMultipleBrowsers(IChange[] changes) : base(changes)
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
