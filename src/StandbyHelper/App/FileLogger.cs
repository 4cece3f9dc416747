/*
 * Writes log messages on a background thread to a per-process file in the common application data
 * folder. The static Log methods push level-tagged messages onto a synchronized queue and set a
 * manual-reset event. The writer thread drains the queue, writes each message whose level passes
 * the configured limit, and waits on the event when the queue is empty. One static instance holds
 * the queue, event, level and thread. Flush polls until the queue drains, and Stop clears the run
 * flag and wakes the writer so it exits.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace zaltania.StandbyHelper.App
{
    public class FileLogger
    {
        /// <summary>
        /// The plain queue, used only through the synchronized wrapper _logMe, whose SyncRoot
        /// guards every check-and-change that spans more than one call.
        /// </summary>
        Queue _wrappedQueue;
        protected Queue _logMe;
        Thread _logWriter;
        /// <summary>
        /// Set by Log and Stop, and reset by the writer when it finds the queue empty; the writer
        /// blocks on it between bursts of messages.
        /// </summary>
        protected ManualResetEvent _mrLogWait;
        protected string _logName;
        protected virtual string LogName { get { return _logName; } }

        public static string DataPath
        {
            get
            {
                // Created on first read, with the permissions set by CreateDirectory.
                string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "StandbyHelper");
                if (!Directory.Exists(dataPath)) CreateDirectory(dataPath);
                return dataPath;
            }
        }

        public static void CreateDirectory(string DirectoryPath)
        {
            if (!Directory.Exists(DirectoryPath))
            {
                InheritanceFlags subfoldersAndFiles = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
                DirectorySecurity directorySecurity = new DirectorySecurity();
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                SecurityIdentifier creatorOwner = new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null);
                // The first rule lets everyone list the folder and add files to it; the second is
                // inherit-only, so each file or subfolder created later gives full control to its
                // creator alone.
                directorySecurity.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.ReadAndExecute | FileSystemRights.CreateFiles, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                directorySecurity.AddAccessRule(new FileSystemAccessRule(creatorOwner, FileSystemRights.FullControl, subfoldersAndFiles, PropagationFlags.InheritOnly, AccessControlType.Allow));
                // Permissions are applied only when the folder is created here; a folder that
                // already exists keeps its own.
                Directory.CreateDirectory(DirectoryPath, directorySecurity);
            }
        }

        protected bool _processMessages = true;
        protected FileLoggerLevel _logLevel = FileLoggerLevel.Error | FileLoggerLevel.Important;
        protected FileLogger()
        {
            _wrappedQueue = new Queue();
            _logMe = Queue.Synchronized(_wrappedQueue);
            _mrLogWait = new ManualResetEvent(true);
            Properties.Settings s = new Properties.Settings();
            // If the setting is None, no file name is set and no writer thread starts, and Log
            // then queues nothing.
            _logLevel = (FileLoggerLevel)s.FileLoggerLevel;

            if (_logLevel != FileLoggerLevel.None)
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    // One file per process: a process named app with id 1234 writes app_1234.log.
                    _logName = string.Format("{0}_{1}.log", process.ProcessName, process.Id);
                }
                _logWriter = new Thread(ProcessQueue);
                // A background thread does not keep the process alive, so messages still queued at
                // exit are lost unless Flush runs first.
                _logWriter.IsBackground = true;
                _logWriter.Start();
            }
        }

        public static void Log(FileLoggerLevel level, string format, params object[] args)
        {
            // The format and arguments follow string.Format rules, and the text is built even when
            // its level will later be filtered out.
            Log(level, string.Format(format, args));
        }

        public static void Log(FileLoggerLevel level, string message)
        {
            // Nothing is queued once the writer thread has ended, so the queue cannot grow unread.
            if (_instance._logLevel != FileLoggerLevel.None && _instance._logWriter.IsAlive)
            {
                lock (_instance._logMe.SyncRoot)
                {
                    _instance._logMe.Enqueue(new LogMessage(level, message));
                    _instance._mrLogWait.Set();
                }
            }
        }

        /// <summary>
        /// Polls every 100 ms until the queue is empty or the writer thread has ended; the last
        /// dequeued message may still be being written when this returns.
        /// </summary>
        public static void Flush()
        {
            while (true)
            {
                Thread.Sleep(100);
                lock (_instance._logMe.SyncRoot)
                {
                    if (_instance._logMe.Count == 0 || !_instance._logWriter.IsAlive)
                        break;
                }
            }
        }
        /// <summary>
        /// The writer ends at its next check of the flag without draining the queue, so messages
        /// still queued stay unwritten unless Flush runs before this.
        /// </summary>
        public static void Stop()
        {
            _instance._processMessages = false;
            _instance._mrLogWait.Set();
        }
        private void ProcessQueue()
        {
            StreamWriter fout = null;
            try
            {
                string fileName = Path.Combine(DataPath, LogName);
                fout = File.AppendText(fileName);
                fout.WriteLine("------------------------------------------------------------------------");
                while (_processMessages)
                {
                    LogMessage s = null;
                    lock (_logMe.SyncRoot)
                    {
                        if (_logMe.Count > 0)
                        {
                           s = _logMe.Dequeue() as LogMessage;
                        }
                        else
                        {
                            // Reset happens under the same lock in which Log enqueues and sets, so
                            // a message added after this check sets the event again and WaitOne
                            // below returns at once instead of sleeping with work queued.
                            _mrLogWait.Reset();
                        }

                    }
                    if (s != null)
                    {
                        // The file is closed whenever the queue drains and is reopened in append
                        // mode for the next message.
                        if (fout == null)
                            fout = File.AppendText(fileName);
                        // Filtering happens here, not in Log: with the level at Important (2),
                        // Error (1) and Important are written, while Normal (3) is queued and then
                        // dropped.
                        if (s.level <= _logLevel)
                            fout.WriteLine("{0} : {1}", DateTime.Now, s);
                    }
                    else
                    {
                        if (fout != null)
                        {
                            fout.Flush();
                            fout.Dispose();
                            fout = null;
                        }
                        _mrLogWait.WaitOne();
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the writer thread; nothing restarts it, and Log stops queueing.
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (fout != null)
                {
                    fout.Flush();
                    fout.Dispose();
                }
            }
        }

        /// <summary>
        /// Created when the class is initialized; the static Log, Flush and Stop all act on this
        /// one instance.
        /// </summary>
        protected static FileLogger _instance = new FileLogger();

        /// <summary>
        /// Pairs a message with its level; ToString returns only the text, which the writer prints
        /// after the timestamp.
        /// </summary>
        private class LogMessage
        {
            public string message;
            public FileLoggerLevel level;
            public LogMessage(FileLoggerLevel level, string message)
            {
                this.message = message;
                this.level = level;
            }

            public override string ToString()
            {
                return this.message;
            }
        }

    }
}
