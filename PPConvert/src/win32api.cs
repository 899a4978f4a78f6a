/*
 * Collects the Win32 declarations that the rest of the program calls through P/Invoke: memory
 * release, DLL search path, window messages, ini reading and debugger output.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace PPConvert
{
    class win32api
    {
        /// <summary>
        /// MEM_RELEASE is the VirtualFree flag for freeing a whole reservation, which requires
        /// dwSize to be zero.
        /// </summary>
        public const int MEM_RELEASE = 0x8000;
        /// <summary>
        /// 0xFFFF is the handle that sends a message to all top-level windows.
        /// </summary>
        public static IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);
        public static UInt32 SMTO_NORMAL = 0;

        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern bool VirtualFree(IntPtr lpAddress, UIntPtr dwSize, uint dwFreeType);

        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern bool SetDllDirectory(string lpPathName);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, UInt32 wParam, UInt32 lParam, UInt32 fuFlags, UInt32 uTimeout, Int32 lpdwResult);


        //Ini File operation
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(
            string section,			// Section name
            string key,				// Key name
            string def,				// Default value
            StringBuilder retVal,	// Destination
            int size,				// Destination size
            string settingIniPath);	// ini file path

        [DllImport("kernel32.dll")]
        public static extern void OutputDebugString(string lpOutputString);
    }
}
