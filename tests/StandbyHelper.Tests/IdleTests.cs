/*
 * Tests Form1's standby decision by calling its timer's Tick directly, then counting "Forcing
 * Standby" lines in the log after a mark. StartIdle sets thresholds that every load meets, and
 * moves _standbyTime and _lastActive a minute back. After that each tick counts as idle unless the
 * test adds something that keeps the machine awake. That can be a home server backup, a sound on
 * the shared default endpoint, input through the mouse hook, or a running safe application.
 */
using System;
using System.Reflection;
using CoreAudioApi;
using Microsoft.HomeServer.SDK.Interop.v1;
using Xunit;
using zaltania.StandbyHelper;
using zaltania.StandbyHelper.App.Properties;

namespace StandbyHelper.Tests
{
    public class IdleTests : App
    {
        /// <summary>
        /// With 2 here, three idle ticks ask for nothing and the fourth asks for sleep.
        /// </summary>
        private const int IdleCount = 2;

        /// <summary>
        /// Monitoring on, thresholds that any load meets, and the idle time and last standby long past.
        /// </summary>
        private void StartIdle(Action<Settings> change = null)
        {
            Start(s =>
            {
                s.EnableStandby = true;
                // An IdleMin of 0, with _lastActive a minute back, means the idle time is already
                // long enough.
                s.IdleMin = 0;
                s.IdleProc = 1000;
                s.IdleDisk = int.MaxValue;
                s.IdleNetwork = int.MaxValue;
                s.IdleCount = IdleCount;
                if (change != null)
                    change(s);
            });
            // These are set after Start, on the form that Start created.
            SetField("_standbyTime", DateTime.Now.AddMinutes(-1));
            SetField("_lastActive", DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void Idle_ticks_ask_for_sleep_after_Idle_Count_plus_one_of_them()
        {
            StartIdle();
            int mark = Log().Length;

            // IdleCount + 1 ticks, three here, leave no request. The next tick makes one, and its
            // result is logged as False.
            Tick(IdleCount + 1);
            Assert.Equal(0, SleepRequests(mark));
            Tick();
            Assert.Equal(1, SleepRequests(mark));
            Assert.Contains("Forcing Standby Result: False", Log(mark));
        }

        [Fact]
        public void A_home_server_backup_pauses_the_count_without_resetting_it()
        {
            StartIdle(s => s.WHSAware = true);
            // This is the object the form registered with, so ReportBackupState reaches the form's
            // callback.
            WHSInfoClass server = Field<WHSInfoClass>("_pInfo");
            int mark = Log().Length;

            // One idle tick brings the count to 1. During the backup, four ticks leave it at 1.
            // Afterwards two ticks make three idle ticks in all, and the next one, the fourth,
            // asks for sleep.
            Tick();
            server.ReportBackupState(BackupState.InProgress);
            Tick(IdleCount + 2);
            Assert.Equal(0, SleepRequests(mark));
            Assert.Equal(1, Field<int>("_idleCount"));

            server.ReportBackupState(BackupState.Idle);
            Tick(IdleCount);
            Assert.Equal(0, SleepRequests(mark));
            Tick();
            Assert.Equal(1, SleepRequests(mark));
        }

        [Fact]
        public void A_sound_keeps_the_machine_awake()
        {
            StartIdle(s => s.MonitorAudioLevel = true);
            // GetDefaultAudioEndpoint returns one shared device, so this is the meter the form
            // reads.
            AudioMeterInformation meter = new MMDeviceEnumerator().GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia).AudioMeterInformation;
            int mark = Log().Length;

            try
            {
                // The finally sets the level back to 0, so later tests read silence even if the
                // assertion fails.
                meter.MasterPeakValue = 0.2f;
                Tick(IdleCount + 2);
                Assert.Equal(0, SleepRequests(mark));
            }
            finally
            {
                meter.MasterPeakValue = 0;
            }

            // Four silent ticks, IdleCount + 2, are enough for one request.
            Tick(IdleCount + 2);
            Assert.Equal(1, SleepRequests(mark));
        }

        [Fact]
        public void Input_restarts_the_idle_time_and_the_count()
        {
            StartIdle(s => s.IdleMin = 1);
            // IdleMin is 1 and _lastActive two minutes back, so two ticks bring _idleCount to 2
            // before the input.
            SetField("_lastActive", DateTime.Now.AddMinutes(-2));
            Tick(IdleCount);
            Assert.Equal(IdleCount, Field<int>("_idleCount"));

            // An input event, as Windows calls the low-level hook with it.
            Delegate hook = (Delegate)typeof(LowLevelHook).GetField("_proc", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Field<LowLevelHook>("_mouseHook"));
            try
            {
                hook.DynamicInvoke(0, IntPtr.Zero, IntPtr.Zero);
            }
            catch (TargetInvocationException e) when (e.InnerException is EntryPointNotFoundException || e.InnerException is DllNotFoundException)
            {
                // Passing the event on to the next hook needs Windows itself.
            }

            Assert.Equal(0, Field<int>("_idleCount"));
            Assert.InRange((DateTime.Now - Field<DateTime>("_lastActive")).TotalSeconds, 0, 5);
            // With IdleMin at 1, a tick just after input is not idle, so the count stays at 0.
            Tick();
            Assert.Equal(0, Field<int>("_idleCount"));
        }

        [Fact]
        public void A_running_safe_application_keeps_the_machine_awake_and_shows_in_Query()
        {
            // Run starts a process named shsafeapp from another folder. The check is therefore
            // expected to match on the name alone.
            StartIdle(s => s.SafeApplications = new System.Collections.Specialized.StringCollection { "/opt/apps/shsafeapp.exe" });
            int mark = Log().Length;
            Click("btnQuery");
            Assert.EndsWith("Safe App: False", Find("txtIdleResults").Text);

            Run("shsafeapp");
            Click("btnQuery");
            Assert.EndsWith("Safe App: True", Find("txtIdleResults").Text);
            Tick(IdleCount + 2);
            Assert.Equal(0, SleepRequests(mark));
        }
    }
}
