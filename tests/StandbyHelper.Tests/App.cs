using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using zaltania.StandbyHelper.App;
using zaltania.StandbyHelper.App.Properties;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StandbyHelper.Tests
{
    /// <summary>
    /// Starts Form1 as Program does, on settings of the tests' own, and reaches into it as Windows
    /// would: its controls, fields, timer and window procedures.
    /// </summary>
    public abstract class App : IDisposable
    {
        protected const int WM_POWERBROADCAST = 0x0218;
        protected static readonly string Temp = Path.Combine(Path.GetTempPath(), "StandbyHelper.Tests");
        private static readonly string SettingsFolder = Path.Combine(Temp, "settings");
        private readonly List<Process> _processes = new List<Process>();
        protected Form1 Form;

        static App()
        {
            // Mono keeps user settings under XDG_DATA_HOME: the tests keep theirs apart from the user's.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SettingsFolder);
        }

        /// <summary>
        /// Saves the default settings with the test's changes, then shows a new Form1, so its Load runs.
        /// </summary>
        protected Form1 Start(Action<Settings> change = null)
        {
            if (Form != null)
                Form.Dispose();
            if (Directory.Exists(SettingsFolder))
                Directory.Delete(SettingsFolder, true);

            Settings settings = new Settings();
            settings.NeedsUpdate = false;
            if (change != null)
                change(settings);
            settings.Save();

            Form = new Form1();
            Form.Show();
            return Form;
        }

        public virtual void Dispose()
        {
            if (Form != null)
                Form.Dispose();
            foreach (Process p in _processes)
            {
                if (!p.HasExited)
                    p.Kill();
                p.Dispose();
            }
        }

        protected Control Find(string name)
        {
            return Form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Clicks a button of the settings window, on its tab.
        /// </summary>
        protected void Click(string name)
        {
            Control button = Find(name);
            for (Control c = button; c.Parent != null; c = c.Parent)
            {
                if (c is TabPage)
                    ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            }

            ((Button)button).PerformClick();
        }

        protected T Field<T>(string name)
        {
            return (T)Member(name).GetValue(Form);
        }

        protected void SetField(string name, object value)
        {
            Member(name).SetValue(Form, value);
        }

        private static FieldInfo Member(string name)
        {
            return typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        protected static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>
        /// A window message to a window's procedure, as Windows delivers it.
        /// </summary>
        protected static void Deliver(object window, int msg, int wParam, IntPtr lParam = default(IntPtr))
        {
            Call(window, "WndProc", Message.Create(IntPtr.Zero, msg, (IntPtr)wParam, lParam));
        }

        /// <summary>
        /// The monitor's power setting turning the display off (0) or on (1), as Windows reports it.
        /// </summary>
        protected static void DisplayPower(object window, int on, string setting = "02731015-4510-4526-99E6-E5A17EBD1AEA")
        {
            IntPtr data = Marshal.AllocHGlobal(24);
            try
            {
                Marshal.Copy(new Guid(setting).ToByteArray(), 0, data, 16);
                Marshal.WriteInt32(data, 16, 4);
                Marshal.WriteInt32(data, 20, on);
                Deliver(window, WM_POWERBROADCAST, 0x8013, data);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// The timer's Tick, as the message loop raises it.
        /// </summary>
        protected void Tick(int times = 1)
        {
            for (int i = 0; i < times; i++)
                Call(Field<System.Windows.Forms.Timer>("timerStandby"), "OnTick", EventArgs.Empty);
        }

        /// <summary>
        /// What this process has logged so far; a mark taken from it gives what came later.
        /// </summary>
        protected static string Log(int mark = 0)
        {
            FileLogger.Flush();
            Thread.Sleep(300);
            string name;
            using (Process p = Process.GetCurrentProcess())
                name = string.Format("{0}_{1}.log", p.ProcessName, p.Id);
            using (FileStream file = new FileStream(Path.Combine(FileLogger.DataPath, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(file))
                return reader.ReadToEnd().Substring(mark);
        }

        private class Logger : FileLogger
        {
            public static void Restart()
            {
                _instance = new Logger();
            }
        }

        /// <summary>
        /// Saves the log level and starts a new FileLogger, which reads it as the program's does.
        /// </summary>
        protected static void LogAt(FileLoggerLevel level)
        {
            Settings settings = new Settings();
            settings.FileLoggerLevel = (int)level;
            settings.Save();
            Logger.Restart();
        }

        protected static int SleepRequests(int mark)
        {
            return Regex.Matches(Log(mark), ": Forcing Standby$", RegexOptions.Multiline).Count;
        }

        /// <summary>
        /// Waits up to ten seconds for what another thread or process brings about.
        /// </summary>
        protected static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }

            return condition();
        }

        /// <summary>
        /// Runs a copy of a system program under a name of the test's, as an application to close.
        /// </summary>
        protected Process Run(string name, string program = "/bin/sleep", string args = "60")
        {
            Directory.CreateDirectory(Temp);
            string path = Path.Combine(Temp, name);
            if (!File.Exists(path))
                File.Copy(program, path);

            Process p = Process.Start(path, args);
            _processes.Add(p);
            Assert.True(Eventually(() => Process.GetProcessesByName(name).Length > 0));
            return p;
        }

        /// <summary>
        /// A resume command: a script that appends its name and arguments to the file Resumed reads.
        /// </summary>
        protected static string ResumeScript(string name)
        {
            Directory.CreateDirectory(Temp);
            string path = Path.Combine(Temp, name);
            File.WriteAllText(path, "#!/bin/sh\necho " + name + " \"$@\" >> " + Path.Combine(Temp, "resumed") + "\n");
            using (Process chmod = Process.Start("chmod", "+x " + path))
                chmod.WaitForExit();
            File.Delete(Path.Combine(Temp, "resumed"));
            return path;
        }

        protected static string[] Resumed()
        {
            Thread.Sleep(500);
            string path = Path.Combine(Temp, "resumed");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }
    }
}
