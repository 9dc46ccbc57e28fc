namespace BrowserManagerGUI
{
    /// <summary>
    /// The choice made in RestartBrowsersWindow.
    /// </summary>
    public enum RestartBehaviour
    {
        Cancel,
        Restart,
        Postopone
    }
}
