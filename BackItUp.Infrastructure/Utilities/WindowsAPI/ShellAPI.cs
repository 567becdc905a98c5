using System;
using System.Runtime.InteropServices;

namespace Utilities.WindowsAPI
{
    public static class ShellAPI
    {
        public enum ShowCommands
        {
            SW_NORMAL = 1,
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string operation, string file, string parameters, string directory, ShowCommands showCmd);
    }
}
