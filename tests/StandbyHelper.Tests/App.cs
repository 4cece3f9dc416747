using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using zaltania.StandbyHelper.App;
using zaltania.StandbyHelper.App.Properties;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StandbyHelper.Tests
{
    /// <summary>
    /// Starts Form1 as Program does, on settings of the test's own, and reaches into it as Windows
    /// would: its fields, handlers and window procedures.
    /// </summary>
    public abstract class App : IDisposable
    {
        protected Form1 Form;

        static App()
        {
            // Mono keeps user settings under XDG_DATA_HOME: the tests keep theirs apart from the user's.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "StandbyHelper.Tests"));
        }

        /// <summary>
        /// Saves the default settings with the test's changes, then shows a new Form1, so its Load runs.
        /// </summary>
        protected Form1 Start(Action<Settings> change = null)
        {
            Settings settings = new Settings();
            settings.Reset();
            settings.NeedsUpdate = false;
            if (change != null)
                change(settings);
            settings.Save();

            Form = new Form1();
            Form.Show();
            return Form;
        }

        public void Dispose()
        {
            if (Form != null)
                Form.Dispose();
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

        protected object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>
        /// A window message to a window's procedure, as Windows delivers it.
        /// </summary>
        protected static void Deliver(object window, int msg, IntPtr wParam, IntPtr lParam)
        {
            Message m = Message.Create(IntPtr.Zero, msg, wParam, lParam);
            window.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { m });
        }

        /// <summary>
        /// What this process has logged so far.
        /// </summary>
        protected static string Log()
        {
            FileLogger.Flush();
            Thread.Sleep(300);
            string name;
            using (Process p = Process.GetCurrentProcess())
                name = string.Format("{0}_{1}.log", p.ProcessName, p.Id);
            using (FileStream file = new FileStream(Path.Combine(FileLogger.DataPath, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(file))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Waits up to ten seconds for a condition that another thread brings about.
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
    }
}
