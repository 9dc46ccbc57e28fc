/*
 * Tests Browser against a state file written by TestState: each test first calls WriteBrowsers to
 * write three browser entries, then gets Browser objects by id and checks their values, or reads
 * the saved file back through TestState.Read.
 */
using System;
using System.Linq;
using m3comLib;
using Xunit;

namespace BrowserManagerGUI.Tests
{
    public class BrowserTests
    {
        private static void WriteBrowsers()
        {
            var state = new State();
            var ie = new BrowserEntry { Id = "IE", Name = "Internet Explorer", HP = "www.msn.com", QS = "bing" };
            ie.SearchEngines.Add(new SearchEngineEntry { Id = "bing", Name = "Bing" });
            ie.SearchEngines.Add(new SearchEngineEntry { Id = "yandex", Name = "Yandex" });
            state.Browsers.Add(ie);
            // GC's QS names "removed", which is not among GC's search engines (it lists none), so
            // its DefaultSearchEngine reads as SearchEngine.Empty in the second test.
            state.Browsers.Add(new BrowserEntry { Id = "GC", Name = "Chrome", QS = "removed" });
            // GC1 shares the two-letter family "GC" with GC, which makes it the profile in the
            // third test.
            state.Browsers.Add(new BrowserEntry { Id = "GC1", Name = "Chrome (Work)" });
            TestState.Write(state);
        }

        [Fact]
        public void AnIdTheServiceDoesNotKnowThrowsArgumentOutOfRange()
        {
            WriteBrowsers();
            // FF is not among the three written entries.
            Assert.Throws<ArgumentOutOfRangeException>(() => Browser.GetBrowser("FF"));
        }

        [Fact]
        public void HomepageAndSearchEngineAreReadFromAndWrittenToTheService()
        {
            WriteBrowsers();
            Browser ie = Browser.GetBrowser("IE");
            Assert.Equal("www.msn.com", ie.Homepage.Address);
            Assert.Equal("Bing", ie.DefaultSearchEngine.Name);

            ie.Homepage = new Homepage("yandex.ru");
            ie.DefaultSearchEngine = ie.SearchEngines.Single(engine => engine.Name == "Yandex");

            // Reading the file back checks that both setters wrote through, not just changed the
            // object.
            BrowserEntry saved = TestState.Read().FindBrowser("IE");
            Assert.Equal("yandex.ru", saved.HP);
            // QS holds the engine's Id, "yandex", not its Name, "Yandex".
            Assert.Equal("yandex", saved.QS);
            Assert.Equal("Yandex", ie.DefaultSearchEngine.Name);
            // An engine id the browser does not list reads as "not set".
            Assert.Same(SearchEngine.Empty, Browser.GetBrowser("GC").DefaultSearchEngine);
        }

        [Fact]
        public void ProfilesAreCountedPerTwoLetterFamily()
        {
            WriteBrowsers();
            Browser chrome = Browser.GetBrowser("GC");
            Browser work = Browser.GetBrowser("GC1");
            Browser ie = Browser.GetBrowser("IE");

            Assert.False(chrome.IsProfile);
            Assert.True(work.IsProfile);
            // GC and GC1 both start with "GC", so each counts 2 profiles, while IE stands alone
            // and counts 1.
            Assert.Equal(2, chrome.ProfilesCount);
            Assert.Equal(2, work.ProfilesCount);
            Assert.Equal(1, ie.ProfilesCount);
            // Browsers keeps the order in which the entries were written.
            Assert.Equal(new[] { "IE", "GC", "GC1" }, Browser.Browsers.Select(browser => browser.Id).ToArray());
        }
    }
}
