/*
 * Tests of standby handling that drive the application's private trackers and handlers by
 * delivering power and display messages directly, then watch real processes and the resume
 * commands reported by Resumed. Each test writes a resume script and starts the application with
 * Applications entries. It runs processes matching those entries, then sends suspend, resume,
 * display or resolution events. Closing is checked by waiting up to ten seconds for exit.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace StandbyHelper.Tests
{
    public class StandbyTests : App
    {
        /// <summary>
        /// Power broadcast event codes sent as the message parameter; WindowTests expects Standby
        /// to report these as EnterStandby and Resume.
        /// </summary>
        private const int PBT_APMSUSPEND = 4;
        private const int PBT_APMRESUMESUSPEND = 7;

        /// <summary>
        /// Sends WM_POWERBROADCAST with the given code to the object held in the private _tracker
        /// field, so tests trigger standby handling without the machine suspending.
        /// </summary>
        private void PowerBroadcast(int code)
        {
            Deliver(Field<object>("_tracker"), WM_POWERBROADCAST, code);
        }

        [Fact]
        public void Standby_closes_an_application_killing_it_after_its_grace_and_resume_starts_its_command_once()
        {
            string resume = ResumeScript("resumecmd");
            // An entry's fields are separated by semicolons: program path, resume command, then
            // the arguments appended to that command.
            Start(s => s.Applications = new StringCollection { "/opt/apps/shstubborn.exe;" + resume + ";--from standby" });
            // A program that ignores the request to close.
            Process app = Run("shstubborn", "/bin/sh", "-c \"trap '' TERM; while :; do sleep 1; done\"");

            PowerBroadcast(PBT_APMSUSPEND);
            // The trap ignores TERM, so exiting within ten seconds means the process was forced to
            // end rather than closed by request.
            Assert.True(app.WaitForExit(10000));

            PowerBroadcast(PBT_APMRESUMESUSPEND);
            // The repeated resume must not start the command again: one line is expected, the
            // command followed by the entry's arguments.
            PowerBroadcast(PBT_APMRESUMESUSPEND);
            Assert.Equal(new[] { "resumecmd --from standby" }, Resumed());
        }

        [Fact]
        public void With_Sleep_Sage_SageTV_is_closed_when_no_SageTV_window_takes_Power_Off()
        {
            // Log length before starting, so Log(mark) reads only lines written during this test.
            int mark = Log().Length;
            Start(s =>
            {
                s.SleepSage = true;
                s.Applications = new StringCollection { "/opt/SageTV/SageTVtest.exe" };
            });
            Process sage = Run("SageTVtest");

            // With SleepSage set, the failed Power Off attempt is expected in the log, and the
            // process must still exit.
            PowerBroadcast(PBT_APMSUSPEND);
            Assert.True(sage.WaitForExit(10000));
            Assert.Contains("SageMessageWindow PowerOff Error", Log(mark));
        }

        [Fact]
        public void Display_off_closes_and_on_resumes_but_a_resume_while_it_is_off_resumes_nothing()
        {
            string resume = ResumeScript("displaycmd");
            Start(s =>
            {
                s.HandleDisplayOnOff = true;
                s.Applications = new StringCollection { "/opt/apps/shdisplayapp;" + resume };
            });
            Process app = Run("shdisplayapp");
            // The private _dps field holds the display tracker; DisplayPower sends it a monitor
            // power value, 0 for off and 1 for on.
            object display = Field<object>("_dps");

            DisplayPower(display, 0);
            Assert.True(app.WaitForExit(10000));
            // While the display is off, a resume broadcast starts nothing; the command runs only
            // once the display comes back on.
            PowerBroadcast(PBT_APMRESUMESUSPEND);
            Assert.Empty(Resumed());

            DisplayPower(display, 1);
            Assert.Equal(new[] { "displaycmd" }, Resumed());
        }

        [Fact]
        public void Resolution_changes_close_at_the_Off_size_and_resume_at_the_startup_size()
        {
            string resume = ResumeScript("rescmd");
            // Settings shared by both starts below; the second start leaves OffWidth and OffHeight
            // unset.
            Action<zaltania.StandbyHelper.App.Properties.Settings> settings = s =>
            {
                s.HandleResolutionChanges = true;
                s.Applications = new StringCollection { "/opt/apps/shresapp;" + resume };
            };

            // Off size set: the screen's size now is the Off size, so applications close.
            Start(s =>
            {
                settings(s);
                s.OffWidth = Screen.PrimaryScreen.Bounds.Width;
                s.OffHeight = Screen.PrimaryScreen.Bounds.Height;
            });
            Process app = Run("shresapp");
            // Calls the private display settings handler directly, with no real change of screen
            // mode.
            Call(Form, "SystemEvents_DisplaySettingsChanged", null, EventArgs.Empty);
            Assert.True(app.WaitForExit(10000));

            // No Off size: the size at startup resumes them.
            Start(settings);
            Run("shresapp");
            // After the suspend, a settings change at the same size as at startup runs the resume
            // command.
            PowerBroadcast(PBT_APMSUSPEND);
            Call(Form, "SystemEvents_DisplaySettingsChanged", null, EventArgs.Empty);
            Assert.Equal(new[] { "rescmd" }, Resumed());
        }

        [Fact]
        public void Close_Applications_entries_work_with_and_without_their_resume_command_and_arguments()
        {
            string withArgs = ResumeScript("argscmd");
            string withoutArgs = ResumeScript("plaincmd");
            // Arguments with no resume command are not a command of their own.
            string argsOnly = ResumeScript("argsonly");
            Start(s => s.Applications = new StringCollection
            {
                "/opt/apps/shappone;" + withArgs + ";-a 1",
                "/opt/apps/shapptwo;" + withoutArgs,
                "/opt/apps/shappthree",
                "/opt/apps/shappfour;;" + argsOnly,
            });

            // The dgvApps grid splits each entry into path, resume command and arguments, with
            // missing fields as empty strings; the empty middle field of shappfour leaves its
            // command empty and keeps its arguments.
            DataTable grid = (DataTable)((DataGridView)Find("dgvApps")).DataSource;
            Assert.Equal(new[] { "/opt/apps/shappone", withArgs, "-a 1" }, grid.Rows[0].ItemArray);
            Assert.Equal(new[] { "/opt/apps/shapptwo", withoutArgs, "" }, grid.Rows[1].ItemArray);
            Assert.Equal(new[] { "/opt/apps/shappthree", "", "" }, grid.Rows[2].ItemArray);
            Assert.Equal(new[] { "/opt/apps/shappfour", "", argsOnly }, grid.Rows[3].ItemArray);

            Process[] apps = { Run("shappone"), Run("shapptwo"), Run("shappthree"), Run("shappfour") };
            PowerBroadcast(PBT_APMSUSPEND);
            // Every entry closes, whether or not it has a resume command.
            Assert.All(apps, app => Assert.True(app.WaitForExit(10000)));
            PowerBroadcast(PBT_APMRESUMESUSPEND);
            // Only the two entries with a resume command produce lines; resume order isn't fixed,
            // so lines are sorted before comparing.
            Assert.Equal(new[] { "argscmd -a 1", "plaincmd" }, Resumed().OrderBy(line => line));
        }
    }
}
