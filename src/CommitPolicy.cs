namespace BrowserManagerGUI
{
    /// <summary>
    /// How a page's pending changes must be written. ContentManager ranks them NothingCommit,
    /// UsualCommit, Postopone, NeedRestart, from weakest to strongest, which is not the
    /// declaration order.
    /// </summary>
    public enum CommitPolicy
    {
        NothingCommit,
        UsualCommit,
        NeedRestart,
        Postopone
    }
}
