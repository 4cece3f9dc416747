using System;
using zaltania.StandbyHelper.App;

namespace zaltania.StandbyHelper
{
    /// <summary>
    /// SageTV's commands, by the number its window takes them as.
    /// </summary>
    public enum SageMessage
    {
        PowerOff = 44
    }

    /// <summary>
    /// Sends commands to a running SageTV, whose window takes them as window messages.
    /// </summary>
    public static class SageMessageWindow
    {
        private const uint SageCommand = (uint)WM.USER + 234;

        /// <summary>
        /// True when a SageTV window (the server's or the client's) got the command.
        /// </summary>
        public static bool SendMessage(SageMessage message)
        {
            try
            {
                IntPtr window = NativeMethods.FindWindow("SageApp", "SageWin");
                if (window == IntPtr.Zero)
                    window = NativeMethods.FindWindow("SageClientApp", "SageWin");

                if (window == IntPtr.Zero)
                {
                    FileLogger.Log(FileLoggerLevel.Normal, "No SageTV window for {0}", message);
                    return false;
                }

                NativeMethods.SendMessage(window, SageCommand, (IntPtr)message, (IntPtr)message);
                FileLogger.Log(FileLoggerLevel.Normal, "Sent {0} to SageTV", message);
                return true;
            }
            catch (Exception e)
            {
                FileLogger.Log(FileLoggerLevel.Error, "SageMessageWindow {0} Error: {1}", message, e.Message);
                return false;
            }
        }
    }
}
