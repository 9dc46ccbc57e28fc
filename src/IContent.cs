using System;

namespace BrowserManagerGUI
{
    /// <summary>
    /// One page of the settings window, as ContentManager and MainWindow see it.
    /// </summary>
    public interface IContent
    {
        object Content { get; }

        /// <summary>
        /// Statistics path prefix of the page, ending with a dot.
        /// </summary>
        string Path { get; }

        string Id { get; }

        CommitPolicy CommitPolicy { get; }

        event Action<string> ValueChanged;

        void ApplyChanges();
    }
}
