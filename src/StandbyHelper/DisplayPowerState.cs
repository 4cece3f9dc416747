using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using zaltania.StandbyHelper.App;

namespace zaltania.StandbyHelper
{
    /// <summary>
    /// A hidden top-level window registered for the monitor's power setting: DisplayOn follows the
    /// display turning off and on, and DisplayChange is raised at each change. Dispose unregisters
    /// and destroys the window.
    /// </summary>
    public class DisplayPowerState : HiddenWindow
    {
        private const int PBT_POWERSETTINGCHANGE = 0x8013;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static readonly Guid GUID_MONITOR_POWER_ON = new Guid("02731015-4510-4526-99E6-E5A17EBD1AEA");

        /// <summary>
        /// Taken as on until the first notice says otherwise. It stays true if registration failed.
        /// </summary>
        private bool _displayOn = true;
        private IntPtr _notification = IntPtr.Zero;

        public event EventHandler DisplayChange;

        public DisplayPowerState()
        {
            try
            {
                Guid powerSetting = GUID_MONITOR_POWER_ON;
                // Ties the notices to this window's handle, so they arrive in WndProc below as
                // WM_POWERBROADCAST.
                _notification = RegisterPowerSettingNotification(Handle, ref powerSetting, DEVICE_NOTIFY_WINDOW_HANDLE);
                if (_notification == IntPtr.Zero)
                    FileLogger.Log(FileLoggerLevel.Error, "RegisterPowerSettingNotification Error: {0}", Marshal.GetLastWin32Error());
            }
            catch (Exception e)
            {
                // Missing before Windows Vista, and off Windows.
                FileLogger.Log(FileLoggerLevel.Error, "RegisterPowerSettingNotification Error: {0}", e.Message);
            }
        }

        public bool DisplayOn
        {
            get { return _displayOn; }
        }

        protected override void WndProc(ref Message m)
        {
            // Other power broadcasts and all other messages pass straight to base.WndProc.
            if (m.Msg == (int)WM.POWERBROADCAST && (int)m.WParam == PBT_POWERSETTINGCHANGE)
            {
                POWERBROADCAST_SETTING setting = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(m.LParam, typeof(POWERBROADCAST_SETTING));
                if (setting.PowerSetting == GUID_MONITOR_POWER_ON)
                {
                    // The data is a DWORD: 0 the display is off, 1 it is on.
                    _displayOn = setting.Data != 0;
                    // Raised from the window's message handling, after DisplayOn is updated.
                    if (DisplayChange != null)
                        DisplayChange(this, EventArgs.Empty);
                }
            }

            base.WndProc(ref m);
        }

        public override void Dispose()
        {
            // Zeroed after unregistering, so a second Dispose does nothing here. This runs before
            // base.Dispose destroys the window.
            if (_notification != IntPtr.Zero)
            {
                UnregisterPowerSettingNotification(_notification);
                _notification = IntPtr.Zero;
            }

            base.Dispose();
        }

        /// <summary>
        /// Pack 4 puts DataLength at offset 16 and Data at 20, after the 16-byte GUID. Only the
        /// first four data bytes are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public int Data;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterPowerSettingNotification(IntPtr Handle);
    }
}
