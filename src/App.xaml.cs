/*
 * Starts the GUI. With no arguments it relaunches the main executable with "/gui". Otherwise it
 * shows one dialog described by parameters that another process left in a named memory-mapped
 * file. Startup sets a UI culture from loc.txt, reads the parameter block, prepares WindowManager,
 * signals the event handle from the command line, authorizes with MagicKey and opens the dialog
 * named by DlgId. Any failure on that path shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Diagnostics;
using BrowserManagerGUI.Properties;
using BrowserManagerGUI.Wrappers;
using Microsoft.Win32;


namespace BrowserManagerGUI
{
    public partial class App
    {
        [DllImportAttribute("kernel32.dll", EntryPoint = "SetEvent")]
        private static extern bool SetEvent(IntPtr hEvent);

        [DllImportAttribute("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImportAttribute("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        
        [DllImportAttribute("user32.dll", EntryPoint = "AttachThreadInput")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        /// <summary>
        /// Shows the resource splash image while MainWindow is constructed, then fades the splash
        /// out over 200 ms. Errors from closing the splash are ignored so the window is still
        /// returned.
        /// </summary>
        private Window CreateMainWindow(bool showSplashScreen)
        {
            SplashScreen splashScreen = null;

            if (showSplashScreen)
            {
                splashScreen = new SplashScreen(string.Format("Resources/{0}.png", BrowserManagerGUI.Properties.Resources.SplashScreenName));
                splashScreen.Show(false);
            }

            Window result = new MainWindow();

            if (splashScreen != null)
            {
                try
                {
                    splashScreen.Close(TimeSpan.FromMilliseconds(200));
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Maps DlgId to a window: "opt" gives the main window, "about" gives the about box, and
        /// any other id gives a popup for the change that AbstractChange derives from the
        /// parameters. A missing DlgId throws at the first log call, before the try; exceptions
        /// inside the try are logged and rethrown.
        /// </summary>
        private void ShowDialog(Dictionary<string, string> parameters)
        {
            Window window = null;
            ManagerBrowser.Ctrl.Log("ShowDialog");
            ManagerBrowser.Ctrl.Log("Passed param DlgId: " + parameters["DlgId"]);
            try
            {
                // Focus is forced only for COM requests; the popup branch resets this so popups
                // appear without taking focus.
                bool activate = parameters.TryGetValue("FromCOM", out var v) && v == "true";
                switch (parameters["DlgId"])
                {
                    case "opt":
                        {
                            var showSplashScreen = "false";
                            // An absent key leaves null, which is not "true", so no splash is
                            // shown.
                            parameters.TryGetValue("ShowSplashScreen", out showSplashScreen);
                            window = CreateMainWindow(showSplashScreen == "true");
                            break;
                        }
                    case "about":
                        {
                            window = new AboutWindow();
                            break;
                        }
                    default:
                        {
                            var change = AbstractChange.GetChange(parameters);
                            // A null change produces no window, so nothing is shown or published.
                            if(change != null)
                                window = new PopupWindow(change, new Point(double.Parse(parameters["TrayIconX"]), double.Parse(parameters["TrayIconY"])));
                            activate = false;
                            break;
                        }
                }

                if (window != null)
                {
                    if (activate)
                    {
                        DependencyPropertyChangedEventHandler handler = null;
                        // Runs on the first visibility change, once the window has an HWND, and
                        // then unsubscribes so it runs only once. Toggling Topmost on and off
                        // raises the window without leaving it pinned.
                        handler = (s, e) =>
                        {
                            window.Activate();
                            window.Topmost = true;
                            window.Topmost = false;
                            window.Focus();

                            uint fgWindowPID;
                            // Links the foreground thread's input to this window's thread so focus
                            // can move across processes. The PID output is discarded, and the link
                            // is detached when the window closes.
                            uint fgThread = GetWindowThreadProcessId(GetForegroundWindow(), out fgWindowPID);
                            uint windowThread = GetWindowThreadProcessId(new WindowInteropHelper(window).Handle, out fgWindowPID);
                            AttachThreadInput(fgThread, windowThread, true);
                            window.Closed += (cs, ce) => AttachThreadInput(fgThread, windowThread, false);

                            window.IsVisibleChanged -= handler;
                        };
                        window.IsVisibleChanged += handler;
                    }

                    window.Show();
                    WindowManager.PublishWindow(parameters["DlgId"], window);
                }
            }
            catch (Exception ex)
            {
                ManagerBrowser.Ctrl.Log(ex.ToString());
                throw;
            }
        }

        private void ChangeLanguage()
        {
            try
            {
                // loc.txt is read from beside the running executable. Its first line must be a
                // culture name such as "en-US". A missing file keeps the default culture; a bad
                // name or an empty file throws and is swallowed.
                string locPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "loc.txt");

                if (File.Exists(locPath))
                {
                    using (StreamReader reader = new StreamReader(locPath))
                    {
                        string loc = reader.ReadLine();
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(loc);
                    }
                }
            }
            catch
            {
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Runs before any window exists, so resources loaded later use the chosen UI culture.
            ChangeLanguage();

            // With no arguments, it starts the executable recorded under the current user's
            // registry key with "/gui" and exits without showing anything.
            if (e.Args.Length == 0)
            {
                using (RegistryKey bmKey = Registry.CurrentUser.OpenSubKey("Software\\Yandex\\BM"))
                {
                    string exePath = (string)bmKey.GetValue("ExePath");
                    Process.Start(new ProcessStartInfo(exePath, "/gui"));
                }
                Shutdown();
                return;
            }
            
            var args = e.Args;
            // The expected arguments are the mapping-name suffix and the event handle as a decimal
            // integer. With only one argument, e.Args[1] throws in the finally block and the outer
            // catch shuts down.
            if (args.Length > 2)
            {
                Shutdown();
                return;
            }

            try
            {
                Dictionary<string, string> paramDictionary = new Dictionary<string, string>();
                try
                {
                    // The block is UTF-16 text made of NUL-separated key=value pairs. For example,
                    // "DlgId=opt\0MagicKey=ab=\0\0" yields DlgId "opt" and MagicKey "ab=", and the
                    // trailing NULs are dropped as empty entries. A pair without '=' throws on
                    // values[1].
                    using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting("ShowDlgParams-" + e.Args[0]))
                    {
                        using (MemoryMappedViewStream vMap = mmf.CreateViewStream())
                        {
                            BinaryReader reader = new BinaryReader(vMap);
                            var str = new byte[vMap.Length];
                            reader.Read(str, 0, str.Length);
                            string paramString = Encoding.Unicode.GetString(str).Trim();
                            var paramPairs = paramString.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);

                            foreach (var pair in paramPairs)
                            {
                                // Split at the first '=' only, so a value may hold '=' (a base64
                                // MagicKey often ends in it). A later duplicate key overwrites an
                                // earlier one.
                                var values = pair.Split(new char[] { '=' }, 2);
                                paramDictionary[values[0]] = values[1];
                            }
                        }
                    }

                    WindowManager.Prepare(paramDictionary["DlgId"]);
                }
                finally
                {
                    // The event is signaled whether or not reading succeeded, so the process
                    // holding the handle is released in both cases.
                    IntPtr hEvent = new IntPtr(int.Parse(e.Args[1]));
                    SetEvent(hEvent);
                }
                // A missing MagicKey throws here and leads to Shutdown before any window is
                // created.
                ManagerBrowser.Authorize(paramDictionary["MagicKey"]);
                ShowDialog(paramDictionary);

            }
            catch (Exception)
            {
                Shutdown();
                return;
            }
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ManagerBrowser.Ctrl.Log(e.Exception.ToString());
            WindowManager.Destroy();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Windows are destroyed first, and then exit blocks in Clicker.WaitExecutingRequests.
            WindowManager.Destroy();
            Clicker.WaitExecutingRequests();
        }
    }
}
