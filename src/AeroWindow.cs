using System;
using System.Windows;
using Wrappers;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Костыли для возможной поддержки Windows XP
    /// </summary>
    public class AeroWindow : Window
    {
        /// <summary>
        /// Стэйты окна
        /// </summary>
        public enum WindowStyles
        {
            /// <summary>
            /// Values match the Win32 window style bits; several names share one value (WS_CHILD
            /// and WS_CHILDWINDOW, WS_ICONIC and WS_MINIMIZE, WS_GROUP and WS_MINIMIZEBOX,
            /// WS_TABSTOP and WS_MAXIMIZEBOX), so a switch over this enum cannot list both names of
            /// a pair.
            /// </summary>
            WS_BORDER = 0x00800000,
            WS_CAPTION = 0x00C00000,
            WS_CHILD = 0x40000000,
            WS_CHILDWINDOW = 0x40000000,
            WS_CLIPCHILDREN = 0x02000000,
            WS_CLIPSIBLINGS = 0x04000000,
            WS_DISABLED = 0x08000000,
            WS_DLGFRAME = 0x00400000,
            WS_GROUP = 0x00020000,
            WS_HSCROLL = 0x00100000,
            WS_ICONIC = 0x20000000,
            WS_MAXIMIZE = 0x01000000,
            WS_MAXIMIZEBOX = 0x00010000,
            WS_MINIMIZE = 0x20000000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_OVERLAPPED = 0x00000000,
            WS_OVERLAPPEDWINDOW = WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX,
            /// <summary>
            /// 0x80000000 does not fit in int, so unchecked keeps the high bit and the member
            /// becomes negative.
            /// </summary>
            WS_POPUP = unchecked((int)0x80000000),
            WS_POPUPWINDOW = WS_POPUP | WS_BORDER | WS_SYSMENU,
            WS_SIZEBOX = 0x40000,
            WS_SYSMENU = 0x00080000,
            WS_TABSTOP = 0x00010000,
            WS_THICKFRAME = 0x00040000,
            WS_TILED = 0x00000000,
            WS_TILEDWINDOW = WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX,
            WS_VISIBLE = 0x10000000,
            WS_VSCROLL = 0x00200000,
        }
        /// <summary>
        /// Стандартная обработка сообщения окна системой
        /// </summary>
        /// <param name="hWnd">Дескриптор окна</param>
        /// <param name="msg">Пришедшее сообщение о нативном событии</param>
        /// <param name="wParam">Первый параметр (ноль или ненычего нет)</param>
        /// <param name="lParam">Второй параметр (ноль или ненычего нет)</param>
        /// <returns>Результат обработки</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private const int WM_NCHITTEST = 0x84;
        private const int WM_SIZING = 0x214;
        private const int HTBORDER = 18;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        DesktopWindowsManager _dwm;
        /// <summary>
        /// Действия при строительстве объекта окна
        /// </summary>
        public AeroWindow()
        {
            // Blur is only set up on Windows 6.x or later with composition on; otherwise _dwm
            // stays null and the window draws without glass.
            if (Environment.OSVersion.Version.Major >= 6 && DesktopWindowsManager.IsCompositionEnabled) // поддерживается ли видимый стек композиции (в XP его нет - видно в OS > Services)
            {
                this._dwm = new DesktopWindowsManager(this);
            }
        }
        /// <summary>
        /// Действия при готовности окна к инициализации с остальными системами
        /// </summary>
        /// <param name="e">Служебные аргументы передачи событий</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native handle only exists from this point, so the blur call and the hook must
            // come after the base call, never in the constructor.
            base.OnSourceInitialized(e);

            // A null _dwm means composition was unavailable when the window was built, so the blur
            // step is skipped.
            if (_dwm != null)
            {
                _dwm.BlurBehindeWindow();
            }
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
            // The hook sees every message before WPF handles it, so anything marked handled here
            // never reaches WPF.
            source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            this.StateChanged += AeroWindow_StateChanged;
        }
        /// <summary>
        /// Обработка события, которое будет в самом верху поддерживаемого браузером стека обработки входящих сообщений окна
        /// Нужно для подавления реакций окна на различные жесты курсора и клавиш, чтоб не ломал анимации и не ставил себя в странные стейты
        /// </summary>
        /// <param name="hwnd">Дескриптор окна</param>
        /// <param name="msg">Пришедшее сообщение о нативном событии</param>
        /// <param name="wParam">Первый параметр (ноль или ненычего нет)</param>
        /// <param name="lParam">Второй параметр (ноль или ненычего нет)</param>
        /// <param name="handled">Флаг обработанности</param>
        /// <returns>Обработанное событие</returns>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms633573(v=vs.85).aspx
            if (msg == WM_NCHITTEST)
            {
                // The system still computes the real hit-test result; only edge and corner results
                // are replaced afterwards.
                handled = true;
                int result = DefWindowProc(hwnd, msg, wParam, lParam).ToInt32();
                switch (result)
                {
                    // Reporting every resize edge or corner as plain border keeps the frame but
                    // drops the resize cursor and edge dragging; caption and client results pass
                    // through unchanged.
                    case HTLEFT:
                    case HTRIGHT:
                    case HTTOP:
                    case HTTOPLEFT:
                    case HTTOPRIGHT:
                    case HTBOTTOM:
                    case HTBOTTOMLEFT:
                    case HTBOTTOMRIGHT:
                        result = HTBORDER;
                        break;
                }

                return new IntPtr(result);
            }
            else if (msg == WM_SIZING)
            {
                // Marking WM_SIZING handled stops any resize that still starts, as a second guard
                // alongside the hit-test change.
                handled = true;
            }

            // For all other messages handled stays false, so WPF and the system process them as
            // usual.
            return IntPtr.Zero;
        }
        /// <summary>
        /// Действия при перемене стейта окна
        /// Не нужно, просто подстраховка
        /// </summary>
        /// <param name="sender">Объект сообщения</param>
        /// <param name="e">Служебные аргументы передачи событий</param>
        private void AeroWindow_StateChanged(object sender, EventArgs e)
        {
            // Any maximize, including a double-click on the caption or a system command, is undone
            // at once, so the window never stays maximized.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }
    }
}
