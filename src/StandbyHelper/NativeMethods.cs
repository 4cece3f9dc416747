using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using zaltania.SageTVLauncher;
using zaltania.StandbyHelper.App;

namespace zaltania.StandbyHelper
{
    /// <summary>
    /// Window messages handled or sent by this program.
    /// </summary>
    public enum WM
    {
        SYSCOMMAND = 0x0112,
        POWERBROADCAST = 0x0218,
        USER = 0x0400
    }

    /// <summary>
    /// user32 calls made by Form1 and the program's windows.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Sent to this handle, a message goes to every top-level window.
        /// </summary>
        public static readonly IntPtr HWND_BROADCAST = (IntPtr)0xFFFF;
        public const int WM_HOTKEY = 0x0312;

        // RegisterHotKey's modifier bits, which differ from KeyModifier's.
        private const uint MOD_ALT = 0x0001;
        private const uint MOD_CONTROL = 0x0002;
        private const uint MOD_SHIFT = 0x0004;
        private const uint MOD_WIN = 0x0008;

        public enum SystemMenuCommands
        {
            SC_MONITORPOWER = 0xF170
        }

        /// <summary>
        /// Logs at Verbose with the enum names, as "SendMessage SYSCOMMAND SC_MONITORPOWER 2".
        /// wParam goes through int to fit IntPtr.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, WM msg, SystemMenuCommands wParam, IntPtr lParam)
        {
            FileLogger.Log(FileLoggerLevel.Verbose, "SendMessage {0} {1} {2}", msg, wParam, lParam);
            return SendMessage(hWnd, (uint)msg, (IntPtr)(int)wParam, lParam);
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Overload for passing the window name as a raw pointer, such as IntPtr.Zero.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, IntPtr lpszWindow);

        /// <summary>
        /// Registers key with modifier as hotkey id of form's window; WM_HOTKEY then carries id.
        /// A failure is logged and the program carries on without the hotkey.
        /// </summary>
        public static bool RegisterHotKey(Form form, Keys key, KeyModifier modifier, int id)
        {
            // Maps bit by bit: Control|Shift becomes 0x2|0x4 = 0x6, and Shift|Windows becomes 0xC.
            uint modifiers = 0;
            if ((modifier & KeyModifier.Alt) != 0)
                modifiers |= MOD_ALT;
            if ((modifier & KeyModifier.Control) != 0)
                modifiers |= MOD_CONTROL;
            if ((modifier & KeyModifier.Shift) != 0)
                modifiers |= MOD_SHIFT;
            if ((modifier & KeyModifier.Windows) != 0)
                modifiers |= MOD_WIN;

            string error;
            try
            {
                // key is passed as is, so it must be a plain key code; modifiers travel only in
                // modifier. Reading form.Handle creates the window handle if there is none yet.
                if (RegisterHotKey(form.Handle, id, modifiers, (uint)key))
                    return true;
                // Read at once, before another call can overwrite the last error.
                error = Marshal.GetLastWin32Error().ToString();
            }
            catch (Exception e)
            {
                // The call throws where user32 is absent, as under Mono. This is logged like a
                // refused registration.
                error = e.Message;
            }

            FileLogger.Log(FileLoggerLevel.Error, "RegisterHotKey Key: {0} Modifiers: 0x{1:X} Id: {2} Error: {3}", key, modifiers, id, error);
            return false;
        }

        public static bool UnregisterHotKey(Form form, int id)
        {
            try
            {
                // A false return from Windows is passed back without a log line; only exceptions
                // are logged.
                return UnregisterHotKey(form.Handle, id);
            }
            catch (Exception e)
            {
                FileLogger.Log(FileLoggerLevel.Error, "UnregisterHotKey Id: {0} Error: {1}", id, e.Message);
                return false;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
