using Microsoft.HomeServer.SDK.Interop.v1;

namespace zaltania.StandbyHelper.App
{
    /// <summary>
    /// Hears the Windows Home Server's notifications and keeps the backup state it last reported.
    /// </summary>
    public class WHSNotifications : IBackupNotifications
    {
        private BackupState _backupState = BackupState.Idle;

        public BackupState BackupState
        {
            get { return _backupState; }
        }

        public void BackupStateChanged(BackupState state)
        {
            FileLogger.Log(FileLoggerLevel.Normal, "WHS Backup State: {0}", state);
            _backupState = state;
        }
    }
}
