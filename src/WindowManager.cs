using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Publishes the shown dialog's window handle in the named shared memory "ShowDlgWnd-&lt;DlgId&gt;",
    /// where the service that asked for the dialog finds it.
    /// </summary>
    static class WindowManager
    {
        private static MemoryMappedFile _windowMap;

        /// <summary>
        /// Called before the service's event is signalled, so the map exists when the service goes on.
        /// </summary>
        public static void Prepare(string dlgId)
        {
            _windowMap = MemoryMappedFile.CreateOrOpen("ShowDlgWnd-" + dlgId, sizeof(long));
        }

        public static void PublishWindow(string dlgId, Window window)
        {
            using (MemoryMappedViewAccessor accessor = _windowMap.CreateViewAccessor())
            {
                accessor.Write(0, new WindowInteropHelper(window).Handle.ToInt64());
            }
        }

        /// <summary>
        /// Releases the publication; does nothing when nothing was prepared or it is already released.
        /// </summary>
        public static void Destroy()
        {
            MemoryMappedFile windowMap = Interlocked.Exchange(ref _windowMap, null);
            if (windowMap != null)
                windowMap.Dispose();
        }
    }
}
