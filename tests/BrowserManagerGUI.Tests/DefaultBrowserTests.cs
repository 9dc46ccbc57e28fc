/*
 * Checks DefaultBrowser.Instance and the static ApplyChanges and DiscardChanges, first with IsWin8
 * unset and then set, reading what was written through TestState.Read and the dialogs shown
 * through TestState.Log.
 */
using BrowserManagerGUI.Helpers;
using m3comLib;
using Xunit;

namespace BrowserManagerGUI.Tests
{
    public class DefaultBrowserTests
    {
        [Fact]
        public void OffWin8TheChoiceIsWrittenOnceOnApply()
        {
            TestState.Write(new State { DefaultBrowserId = "IE" });
            DefaultBrowser.Instance.BrowserId = "FF";
            Assert.Equal("FF", DefaultBrowser.Instance.BrowserId);
            // Off Win8, setting BrowserId only holds the choice in memory; the file keeps IE until
            // ApplyChanges.
            Assert.Equal("IE", TestState.Read().DefaultBrowserId);

            DefaultBrowser.ApplyChanges();
            Assert.Equal("FF", TestState.Read().DefaultBrowserId);

            // A second ApplyChanges with no new choice leaves the freshly written IE in place.
            TestState.Write(new State { DefaultBrowserId = "IE" });
            DefaultBrowser.ApplyChanges();
            Assert.Equal("IE", TestState.Read().DefaultBrowserId);
        }

        [Fact]
        public void OnWin8ChoosingAsksTheSystemAndApplyWritesNothing()
        {
            var state = new State { IsWin8 = true, DefaultBrowserId = "GC" };
            state.TranslatedItems.Add(new KeyValueEntry { Key = "select_another", Value = "Choose another browser" });
            TestState.Write(state);

            DefaultBrowser.Instance.BrowserId = "FF";
            // On Win8 the setter opens the system dialog, logged with the translated
            // select_another text, and BrowserId still reports GC from the file.
            Assert.Equal("GC", DefaultBrowser.Instance.BrowserId);
            Assert.Contains("DefaultBrowser dialog Choose another browser", TestState.Log);

            DefaultBrowser.DiscardChanges();
            Assert.Contains("DefaultBrowser dialog Revert changing", TestState.Log);

            // On Win8, ApplyChanges leaves the file untouched, and a DiscardChanges after it shows
            // no revert dialog.
            TestState.Write(new State { IsWin8 = true, DefaultBrowserId = "IE" });
            DefaultBrowser.ApplyChanges();
            Assert.Equal("IE", TestState.Read().DefaultBrowserId);
            Assert.DoesNotContain("Revert changing", TestState.Log);
            DefaultBrowser.DiscardChanges();
            Assert.DoesNotContain("Revert changing", TestState.Log);
        }
    }
}
