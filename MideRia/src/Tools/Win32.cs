using System;
using System.Runtime.InteropServices;

namespace MideRia.Tools
{
    /// <summary>
    /// The Windows calls 001 makes: console, window placement, the shared close message and the
    /// network-list check.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// The standard handle for broadcasting a message to all top-level windows.
        /// </summary>
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);
        private const uint SMTO_NORMAL = 0;
        private const uint BROADCAST_TIMEOUT_MS = 1000;
        private const string CLOSE_MESSAGE_NAME = "VIATALK2_CLOSE";
        private const string NetworkListManagerClsid = "DCB00C01-570F-4A9B-8D69-199FDBA5723B";

        private static uint closeMsg;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out NativeRectangle lpRect);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] NativeMonitorInfo lpmi);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [StructLayout(LayoutKind.Sequential)]
        public struct NativeRectangle
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// MONITORINFO; Work is the monitor's work area (without the taskbar).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NativeMonitorInfo
        {
            public int Size = Marshal.SizeOf(typeof(NativeMonitorInfo));
            public NativeRectangle Monitor;
            public NativeRectangle Work;
            public int Flags;
        }

        /// <summary>
        /// The registered close message shared by the connect windows and MiniWindow; registered
        /// on first use, so it is never 0.
        /// </summary>
        public static uint CloseMsg
        {
            get
            {
                if (closeMsg == 0) closeMsg = RegisterCloseMessage();
                return closeMsg;
            }
        }

        public static uint RegisterCloseMessage()
        {
            return RegisterWindowMessage(CLOSE_MESSAGE_NAME);
        }

        /// <summary>
        /// Sends the close message to every top-level window, so a running instance leaves its
        /// mini and connect windows.
        /// </summary>
        public static void BroadcastLeaveMini()
        {
            SendMessageTimeout(HWND_BROADCAST, CloseMsg, IntPtr.Zero, IntPtr.Zero, SMTO_NORMAL, BROADCAST_TIMEOUT_MS, out _);
        }

        /// <summary>
        /// Brings the window to the foreground even when another process owns the focus, by
        /// attaching to the foreground thread's input for the call.
        /// </summary>
        public static void ForceWindowToFront(IntPtr hwnd)
        {
            uint foreThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            uint appThread = GetCurrentThreadId();
            bool attach = foreThread != 0 && foreThread != appThread;
            if (attach) AttachThreadInput(foreThread, appThread, true);
            BringWindowToTop(hwnd);
            SetForegroundWindow(hwnd);
            if (attach) AttachThreadInput(foreThread, appThread, false);
        }

        /// <summary>
        /// Asks the Windows network list manager whether any network reaches the internet.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            var manager = (INetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(NetworkListManagerClsid)));
            try
            {
                return manager.IsConnectedToInternet;
            }
            finally
            {
                Marshal.ReleaseComObject(manager);
            }
        }
    }
}
