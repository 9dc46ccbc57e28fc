using System.Configuration;
using System.Net;
using System.Threading;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Reports what the user does: each visit is one HTTP GET of the "StatisticsUrl" setting with the
    /// path appended, sent on the thread pool so the UI never waits. A failed request is dropped.
    /// </summary>
    static class Clicker
    {
        private const int MaxWaitMilliseconds = 5000;
        private static readonly object _lock = new object();
        private static int _executingRequests;

        public static void Visit(string path)
        {
            lock (_lock)
            {
                _executingRequests++;
            }
            ThreadPool.QueueUserWorkItem(Send, path);
        }

        /// <summary>
        /// Blocks until the requests in flight have ended, for MaxWaitMilliseconds at most.
        /// </summary>
        public static void WaitExecutingRequests()
        {
            int deadline = System.Environment.TickCount + MaxWaitMilliseconds;
            lock (_lock)
            {
                int remaining;
                while (_executingRequests > 0 && (remaining = deadline - System.Environment.TickCount) > 0)
                {
                    Monitor.Wait(_lock, remaining);
                }
            }
        }

        private static void Send(object path)
        {
            try
            {
                WebRequest request = WebRequest.Create(ConfigurationManager.AppSettings["StatisticsUrl"] + path);
                request.Timeout = MaxWaitMilliseconds;
                using (request.GetResponse())
                {
                }
            }
            catch
            {
            }
            finally
            {
                lock (_lock)
                {
                    if (--_executingRequests == 0)
                        Monitor.PulseAll(_lock);
                }
            }
        }
    }
}
