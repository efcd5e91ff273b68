using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Search.UI
{
    /// <summary>
    /// Win32 calls used by the search window; they run on Windows only. Window showing is shared
    /// with Search.Provider.NativeMethods.
    /// </summary>
    internal static class NativeMethods
    {
        private const int HorzSize = 4;
        private const uint WmQuit = 0x0012;
        private const uint EventSystemForeground = 0x0003;
        private const uint WinEventOutOfContext = 0x0000;

        /// <summary>
        /// Class name of the Start screen's window.
        /// </summary>
        private const string StartScreenClassName = "ImmersiveLauncher";

        private delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        [StructLayout(LayoutKind.Sequential)]
        private struct Msg
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("user32.dll")]
        private static extern int GetMessage(out Msg lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PostThreadMessage(uint idThread, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        public static void BringWindowToFront(IntPtr hWnd)
        {
            Search.Provider.NativeMethods.BringWindowToFront(hWnd);
        }

        public static void MinimizeNoActivate(IntPtr hWnd)
        {
            Search.Provider.NativeMethods.MinimizeNoActivate(hWnd);
        }

        public static void MinimizeNoActivate(Window window)
        {
            MinimizeNoActivate(new WindowInteropHelper(window).Handle);
        }

        /// <summary>
        /// Gets the width in millimetres of the display that the window is on; a zero handle
        /// gives the screen's.
        /// </summary>
        public static int DeterminePhysicalSize(IntPtr handle)
        {
            IntPtr hdc = GetDC(handle);
            try
            {
                return GetDeviceCaps(hdc, HorzSize);
            }
            finally
            {
                ReleaseDC(handle, hdc);
            }
        }

        /// <summary>
        /// Watches the foreground window on the calling thread until
        /// StopMonitoringStartScreenVisibility is given this thread's id, which is first passed to
        /// threadIdCallback (a delegate taking a uint). visibility (a delegate taking a bool) gets
        /// true each time the Start screen comes to the foreground.
        /// </summary>
        public static void StartMonitoringStartScreenVisibility(Delegate visibility, Delegate threadIdCallback)
        {
            WinEventDelegate onForegroundChanged = (hook, eventType, hwnd, idObject, idChild, thread, time) =>
            {
                var className = new StringBuilder(256);
                if (GetClassName(hwnd, className, className.Capacity) > 0 && className.ToString() == StartScreenClassName)
                {
                    visibility.DynamicInvoke(true);
                }
            };

            // An out-of-context hook is called through this thread's message loop.
            IntPtr eventHook = SetWinEventHook(EventSystemForeground, EventSystemForeground, IntPtr.Zero, onForegroundChanged, 0, 0, WinEventOutOfContext);
            threadIdCallback.DynamicInvoke(GetCurrentThreadId());

            Msg msg;
            // GetMessage returns 0 for WM_QUIT and -1 on error; both end the loop.
            while (GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
            {
            }

            UnhookWinEvent(eventHook);
            GC.KeepAlive(onForegroundChanged);
        }

        /// <summary>
        /// Ends the monitoring loop running on the thread with the given id.
        /// </summary>
        public static void StopMonitoringStartScreenVisibility(uint threadId)
        {
            PostThreadMessage(threadId, WmQuit, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
