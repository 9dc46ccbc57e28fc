/*
 * Applies Desktop Window Manager effects to one WPF window: it either extends the glass frame into
 * the client area or blurs behind the whole window. Both paths make the HwndSource background
 * transparent so the effect shows through. Both need the window's HWND, so they must run after the
 * window's source is initialized. ExtendFrame swallows failures; BlurBehindeWindow lets them
 * propagate.
 */
using System;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace Wrappers
{
    class DesktopWindowsManager
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
            
            /// <summary>
            /// Parameters arrive as left, top, right, bottom but are assigned by name, because the
            /// fields must keep the native MARGINS order of left, right, top, bottom.
            /// </summary>
            public MARGINS(int left, int top, int right, int bottom)
            {
                this.cxLeftWidth = left;
                this.cyTopHeight = top;
                this.cxRightWidth = right;
                this.cyBottomHeight = bottom;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DwmBlurbehind
        {
            public DwmBlurBehindDwFlags dwFlags;
            /// <summary>
            /// Struct bool fields marshal as a four-byte Win32 BOOL by default, which matches the
            /// native layout.
            /// </summary>
            public bool Enabled;
            public IntPtr BlurRegion;
            public bool TransitionOnMaximized;
            public DwmBlurbehind(DwmBlurBehindDwFlags flags, bool enabled, IntPtr region, bool transitionOnMaximized)
            {
                dwFlags = flags;
                Enabled = enabled;
                BlurRegion = region;
                TransitionOnMaximized = transitionOnMaximized;
            }
        }

        private enum DwmBlurBehindDwFlags : int
        {
            DwmBbEnable = 0x00000001,
            DwmBbBlurRegion = 0x00000002,
            DwmBbTransitionOnMaximized = 0x00000004
        };

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception. The two calls declared
        /// without it return their int result, which callers here ignore.
        /// </summary>
        [DllImport("DwmApi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);

        [DllImport("DwmApi.dll", PreserveSig = false)]
        private static extern void DwmEnableBlurBehindWindow(IntPtr hwnd, ref DwmBlurbehind blurBehind);

        [DllImport("DwmApi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled(out bool enabled);
        
        public static Boolean IsCompositionEnabled
        {
            get
            {
                bool compositionEnabled;
                DwmIsCompositionEnabled(out compositionEnabled);
            
                return compositionEnabled;
            }
        }

        public DesktopWindowsManager(Window managedWindow)
        {
            _window = managedWindow;
        }

        public void ExtendFrame(int size)
        {
            // Uses the same margin on all four sides.
            ExtendFrame(size, size, size, size);
        }
        
        public void ExtendFrame(int left, int top, int right, int bottom) 
        {
            var margins = new MARGINS(left, top, right, bottom);
            
            try
            {
                // Before an HWND exists the handle is zero and FromHwnd returns null. The
                // resulting exception ends in the empty catch and leaves the window unchanged.
                IntPtr hwnd = new WindowInteropHelper(_window).Handle;
                HwndSource mainWindowSrc = HwndSource.FromHwnd(hwnd);
                mainWindowSrc.CompositionTarget.BackgroundColor = Colors.Transparent;
                DwmExtendFrameIntoClientArea(mainWindowSrc.Handle, ref margins);
            }
            catch 
            {
            }
        }

        public void BlurBehindeWindow()
        {
            var blurBehindParam = new DwmBlurbehind 
            {
                dwFlags = DwmBlurBehindDwFlags.DwmBbEnable,
                Enabled = true
            };

            var hwnd = new WindowInteropHelper(_window).Handle;
            var mainWindowSrc = HwndSource.FromHwnd(hwnd);

            mainWindowSrc.CompositionTarget.BackgroundColor = Colors.Transparent;
            DwmEnableBlurBehindWindow(hwnd, ref blurBehindParam);
 
            int nPolicy = 2;
            // The last argument is the size of the int value in bytes.
            DwmSetWindowAttribute(hwnd, 2, ref nPolicy, 4);
        }

        private Window _window;
    }
}
