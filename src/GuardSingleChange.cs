using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// A single change to a value whose host the service guards; accepting it turns protection on.
    /// </summary>
    class GuardSingleChange : SingleChange
    {
        public GuardSingleChange(IChange change) : base(change)
        {
        }

        protected override string GetText()
        {
            return Guard.AddHostText(base.GetText(), _change);
        }

        protected override string GetGroup()
        {
            return Guard.GetGroup(base.GetGroup());
        }

        public override void Accept()
        {
            base.Accept();
            Guard.Protect(_change);
        }
    }
}
