/*
 * Tests Form1's settings window, tray menu, hotkeys and file logger. Each test starts a fresh form
 * through App.Start on its own saved settings. It then checks the Settings read back, private
 * fields read by reflection, or the log text written after a mark. A mark is the log length taken
 * first, so a test sees only lines written during its own run. The logger subclasses replace
 * FileLogger's shared _instance, so the test that installs a failing one puts a working logger
 * back at the end.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using zaltania.SageTVLauncher;
using zaltania.StandbyHelper;
using zaltania.StandbyHelper.App;
using zaltania.StandbyHelper.App.Properties;

namespace StandbyHelper.Tests
{
    public class FormTests : App
    {
        /// <summary>
        /// Turns each entry of keyIds into its name, so tests can compare the registered hotkeys as
        /// strings in registration order.
        /// </summary>
        private string[] HotKeys()
        {
            return Field<IList>("keyIds").Cast<object>().Select(id => id.ToString()).ToArray();
        }

        [Fact]
        public void Load_fills_the_tabs_from_the_saved_settings_and_the_tray_menu_holds_its_items()
        {
            // Each value set here is read back from a control below. The log level and the
            // detect-display key are left at their defaults, to check how defaults show.
            Start(s =>
            {
                s.IdleMin = 12;
                s.MonitorSage = true;
                s.SageServer = "http://127.0.0.1:1";
                s.SpeakerCount = (int)Speakers.FivePointOne;
                s.ResetDisplayKey = (int)Keys.F9;
                s.ResetKeyModifier = (int)(KeyModifier.Control | KeyModifier.Shift);
                // One entry holds semicolon-separated fields. The dgvApps check expects the second
                // field in the row's second column.
                s.Applications = new StringCollection { "/opt/a.exe;/opt/b.exe;-x" };
            });

            Assert.Equal(4, ((TabControl)Find("tabControl1")).TabPages.Count);
            Assert.Equal("12", Find("txtIdleMin").Text);
            Assert.True(((CheckBox)Find("chkMonitorSage")).Checked);
            Assert.Equal("http://127.0.0.1:1", Find("txtSageServer").Text);
            Assert.Equal("FivePointOne", Find("cbSpeakerConfig").Text);
            Assert.Equal("Normal", Find("cbLogLevel").Text);
            Assert.Equal("F9", Find("cbResetDisplay").Text);
            Assert.Equal("Not Set", Find("cbDetectDisplay").Text);
            Assert.Equal(KeyModifier.Control | KeyModifier.Shift, ((Modifiers)Find("modResetDisplay")).ModifiedBy);
            Assert.Equal("/opt/b.exe", ((DataTable)((DataGridView)Find("dgvApps")).DataSource).Rows[0][1]);
            // The tray menu is expected to hold exactly these three items, in this order.
            Assert.Equal(new[] { "Settings", "Disable For", "Close" }, Field<ContextMenuStrip>("contextMenuStrip1").Items.Cast<ToolStripItem>().Select(i => i.Text));
        }

        [Fact]
        public void Save_writes_the_fields_and_applies_the_hooks_timer_and_hotkeys_again()
        {
            // These are default settings, so a saved value that differs from the default can only
            // have come from the edits below.
            Start();
            Find("txtIdleMin").Text = "25";
            ((CheckBox)Find("chkEnableStandby")).Checked = true;
            // Only the detect-display key is set, so exactly one hotkey is expected after saving.
            Find("cbDetectDisplay").Text = "F8";
            ((Modifiers)Find("modDetectDisplay")).ModifiedBy = KeyModifier.Alt;
            ((DataTable)((DataGridView)Find("dgvSafeApps")).DataSource).Rows.Add("/opt/safe.exe");
            Click("btnSave");

            Settings saved = new Settings();
            Assert.Equal(25, saved.IdleMin);
            Assert.True(saved.EnableStandby);
            Assert.Equal((int)Keys.F8, saved.DetectDisplayKey);
            Assert.Equal((int)KeyModifier.Alt, saved.DetectDisplayModifier);
            Assert.Equal(new[] { "/opt/safe.exe" }, saved.SafeApplications.Cast<string>());
            // The server field is not edited, so its default is expected to come through Save
            // unchanged.
            Assert.Equal("http://localhost:8080", saved.SageServer);
            Assert.True(Field<System.Windows.Forms.Timer>("timerStandby").Enabled);
            Assert.NotNull(Field<LowLevelHook>("_mouseHook"));
            Assert.NotNull(Field<LowLevelHook>("_keyboardHook"));
            Assert.Equal(new[] { "DetectDisplay" }, HotKeys());
            Assert.False(Form.Visible);
        }

        [Fact]
        public void Save_with_a_non_number_shows_the_error_and_saves_nothing()
        {
            Start();
            Find("txtIdleMin").Text = "soon";
            // This field holds a valid value, so the check on IdleProc shows that the bad field
            // stops the whole save: IdleProc stays at its saved default of 10.
            Find("txtIdleProc").Text = "55";

            string shown = null;
            // Click does not return while the modal message box is open. This timer runs on the
            // same message loop, finds the box among Application.OpenForms, records its type name
            // and closes it, so that Click can return.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
            closer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form);
                if (box != null)
                {
                    shown = box.GetType().Name;
                    box.Close();
                }
            };
            closer.Start();
            Click("btnSave");
            closer.Dispose();

            Assert.Contains("MessageBox", shown);
            Assert.Equal(10, new Settings().IdleProc);
        }

        [Fact]
        public void Cancel_rebuilds_the_close_applications_grid_from_the_saved_settings()
        {
            // The saved entry has two empty fields. The row added next goes only into the grid and
            // is never saved.
            Start(s => s.Applications = new StringCollection { "/opt/a.exe;;" });
            ((DataTable)((DataGridView)Find("dgvApps")).DataSource).Rows.Add("/opt/new.exe", "", "");
            // Cancel is expected to drop the unsaved row, leaving only the saved path in the first
            // column.
            Click("btnCancel");

            DataTable grid = (DataTable)((DataGridView)Find("dgvApps")).DataSource;
            Assert.Equal(new object[] { "/opt/a.exe" }, grid.Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.False(Form.Visible);
        }

        [Fact]
        public void Disable_For_moves_the_start_of_the_idle_time_and_Reset_brings_it_back_to_now()
        {
            Start();
            ToolStripMenuItem disableFor = Field<ToolStripMenuItem>("disableForToolStripMenuItem");
            foreach (ToolStripMenuItem item in disableFor.DropDownItems)
            {
                // Each item is expected to put _lastActive that many minutes ahead of now; Reset
                // puts it at now. The number is the first word of the item's text, so for an item
                // whose text starts with 30 the check allows 29.9 to 30.1 minutes.
                item.PerformClick();
                int minutes = item.Text == "Reset" ? 0 : int.Parse(item.Text.Split(' ')[0]);
                Assert.InRange((Field<DateTime>("_lastActive") - DateTime.Now).TotalMinutes, minutes - 0.1, minutes + 0.1);
            }

            // Items 0 to 2 are durations, since the loop parsed them as numbers.
            Assert.Equal("Reset", disableFor.DropDownItems[3].Text);
        }

        [Fact]
        public void Hotkeys_register_with_Windows_modifier_bits_and_Reset_Display_reaches_ResetDisplay()
        {
            // The mark is taken before Start, so the registration lines that Load writes are
            // included.
            int mark = Log().Length;
            Start(s =>
            {
                s.ResetDisplayKey = (int)Keys.F9;
                s.ResetKeyModifier = (int)(KeyModifier.Control | KeyModifier.Alt);
                s.DetectDisplayKey = (int)Keys.F10;
                s.DetectDisplayModifier = (int)(KeyModifier.Shift | KeyModifier.Windows);
            });

            // The reset key is expected to register before the detect key.
            Assert.Equal(new[] { "ResetDisplay", "DetectDisplay" }, HotKeys());
            // Windows' bits: MOD_ALT 1, MOD_CONTROL 2, MOD_SHIFT 4, MOD_WIN 8. Under Mono the call fails and is logged.
            Assert.Contains("RegisterHotKey Key: F9 Modifiers: 0x3 Id: 1 ", Log(mark));
            // Shift 4 plus Windows 8 gives 0xC, just as Control 2 plus Alt 1 gives 0x3 above.
            Assert.Contains("RegisterHotKey Key: F10 Modifiers: 0xC Id: 3 ", Log(mark));

            // The SendMessage lines are logged only at Verbose.
            LogAt(FileLoggerLevel.Verbose);
            // A wParam of 1 is the id the reset hotkey was registered under.
            Deliver(Form, NativeMethods.WM_HOTKEY, 1);
            // The wait gives the handler time to log. Both SC_MONITORPOWER values are expected by
            // then.
            Assert.True(Eventually(() => Log(mark).Contains("SendMessage SYSCOMMAND SC_MONITORPOWER -1")));
            Assert.Contains("SendMessage SYSCOMMAND SC_MONITORPOWER 2", Log(mark));
        }

        [Fact]
        public void Close_closes_the_form_and_releases_each_registered_hotkey()
        {
            int mark = Log().Length;
            Start(s =>
            {
                s.ResetDisplayKey = (int)Keys.F9;
                s.DetectDisplayKey = (int)Keys.F10;
            });
            // Close is expected to dispose the form and empty keyIds.
            Field<ToolStripMenuItem>("closeToolStripMenuItem").PerformClick();

            Assert.True(Form.IsDisposed);
            Assert.Empty(HotKeys());
            // Under Mono each release fails and is logged.
            Assert.Contains("UnregisterHotKey Id: 1 ", Log(mark));
            Assert.Contains("UnregisterHotKey Id: 3 ", Log(mark));
        }

        [Fact]
        public void Each_display_hotkey_is_registered_under_its_own_key()
        {
            // Each Start deletes the settings and saves fresh ones. The second form therefore
            // registers only the reset key.
            Start(s => s.DetectDisplayKey = (int)Keys.F10);
            Assert.Equal(new[] { "DetectDisplay" }, HotKeys());

            Start(s => s.ResetDisplayKey = (int)Keys.F9);
            Assert.Equal(new[] { "ResetDisplay" }, HotKeys());
        }

        [Fact]
        public void The_log_file_takes_messages_at_or_under_the_saved_level()
        {
            // With the level at Normal, the Verbose line must not reach the file. The GUID makes
            // both lines unique to this run.
            LogAt(FileLoggerLevel.Normal);
            int mark = Log().Length;
            string id = Guid.NewGuid().ToString();
            FileLogger.Log(FileLoggerLevel.Normal, "normal {0}", id);
            FileLogger.Log(FileLoggerLevel.Verbose, "verbose {0}", id);

            Assert.Contains("normal " + id, Log(mark));
            Assert.DoesNotContain("verbose " + id, Log(mark));
        }

        [Fact]
        public void A_log_writer_that_cannot_open_its_file_stops_the_queue_and_Flush_returns()
        {
            // The new logger cannot open its file. The sleep lets it try before anything is
            // logged.
            FailingLogger.Restart();
            try
            {
                Thread.Sleep(500);
                FileLogger.Log(FileLoggerLevel.Error, "lost");
                // A stopped queue takes no messages, so the count stays at zero.
                Assert.Equal(0, FailingLogger.Queued);
                // Flush runs on a background thread, so a hang fails the five-second Join instead
                // of blocking the run.
                Thread flush = new Thread(FileLogger.Flush) { IsBackground = true };
                flush.Start();
                Assert.True(flush.Join(5000));
            }
            finally
            {
                // Later tests share the static logger, so a working one at Verbose is installed
                // again.
                LogAt(FileLoggerLevel.Verbose);
            }
        }

        /// <summary>
        /// A FileLogger whose file lies in a folder that does not exist.
        /// </summary>
        private class FailingLogger : FileLogger
        {
            protected override string LogName { get { return Path.Combine("missing", "failing.log"); } }

            /// <summary>
            /// This is only valid while a FailingLogger is the installed instance.
            /// </summary>
            public static int Queued { get { return ((FailingLogger)_instance)._logMe.Count; } }

            public static void Restart()
            {
                _instance = new FailingLogger();
            }
        }
    }
}
