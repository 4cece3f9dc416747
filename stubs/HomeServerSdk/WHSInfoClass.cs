// STAND-IN: not the Windows Home Server SDK's interop assembly, whose server can't be had here. It
// offers only what StandbyHelper calls: registering a callback for notifications and unregistering
// it. A plain stand-in of the server: it keeps the registered callback, and ReportBackupState,
// called by a test or a run, reports a backup state to that callback as the server would.

namespace Microsoft.HomeServer.SDK.Interop.v1
{
    /// <summary>
    /// The state of the home server's backup of this computer.
    /// </summary>
    public enum BackupState
    {
        Idle = 0,
        InProgress = 1
    }

    /// <summary>
    /// What a client registers to hear of the server's backups.
    /// </summary>
    public interface IBackupNotifications
    {
        void BackupStateChanged(BackupState state);
    }

    public class WHSInfoClass
    {
        private IBackupNotifications _callback = null;

        public void RegisterForNotifications(IBackupNotifications callback)
        {
            _callback = callback;
        }

        public void UnRegisterForNotifications()
        {
            _callback = null;
        }

        /// <summary>
        /// Reports a backup state to the registered callback, if there is one.
        /// </summary>
        public void ReportBackupState(BackupState state)
        {
            if (_callback != null)
                _callback.BackupStateChanged(state);
        }
    }
}
