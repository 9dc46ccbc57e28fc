/*
 * Checks that Clicker.WaitExecutingRequests returns only once every earlier Clicker.Visit request
 * has reached a local HttpListener started at the configured StatisticsUrl.
 */
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace BrowserManagerGUI.Tests
{
    public class ClickerTests
    {
        [Fact]
        public void VisitsMadeBeforeWaitHaveAllReachedTheListenerWhenItReturns()
        {
            var received = new ConcurrentQueue<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(ConfigurationManager.AppSettings["StatisticsUrl"]);
                listener.Start();
                // The background task answers exactly three requests, one for each Visit below.
                System.Threading.Tasks.Task.Run(() =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // Answers slowly, so a wait that returns early finds visits still missing.
                        Thread.Sleep(200);
                        received.Enqueue(context.Request.Url.AbsolutePath);
                        context.Response.Close();
                    }
                });

                Clicker.Visit("about.show");
                Clicker.Visit("setting.home.on");
                Clicker.Visit("log.detail");
                Clicker.WaitExecutingRequests();

                // Each received path ends in the visited name; the paths are sorted before
                // comparing, so the order in which the requests arrive is not checked.
                Assert.Equal(new[] { "/stat/about.show", "/stat/log.detail", "/stat/setting.home.on" }, received.OrderBy(p => p).ToArray());
            }
        }
    }
}
