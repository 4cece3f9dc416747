using System;
using System.Windows.Forms;

namespace zaltania.StandbyHelper
{
    public enum PowerStateNotification
    {
        EnterStandby,
        Resume,
        ResumeAutomatic
    }

    public delegate void StandbyEventHandler(object sender, StandbyEventArgs e);

    public class StandbyEventArgs : EventArgs
    {
        private PowerStateNotification _state;

        public StandbyEventArgs(PowerStateNotification state)
        {
            _state = state;
        }

        public PowerStateNotification State
        {
            get { return _state; }
        }
    }

    /// <summary>
    /// A hidden top-level window that hears Windows' power broadcasts and raises the handler when the
    /// machine suspends or resumes. Dispose destroys the window.
    /// </summary>
    public class Standby : HiddenWindow
    {
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;

        /// <summary>
        /// Called directly on each suspend or resume, so it must not be null.
        /// </summary>
        private StandbyEventHandler _handler;

        public Standby(StandbyEventHandler handler)
        {
            _handler = handler;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)WM.POWERBROADCAST)
            {
                // Windows sends ResumeAutomatic on every wake and Resume only when a user is
                // present, so one wake can raise both. Other codes are ignored.
                switch ((int)m.WParam)
                {
                    case PBT_APMSUSPEND:
                        _handler(this, new StandbyEventArgs(PowerStateNotification.EnterStandby));
                        break;
                    case PBT_APMRESUMESUSPEND:
                        _handler(this, new StandbyEventArgs(PowerStateNotification.Resume));
                        break;
                    case PBT_APMRESUMEAUTOMATIC:
                        _handler(this, new StandbyEventArgs(PowerStateNotification.ResumeAutomatic));
                        break;
                }
            }

            // Every message, power or not, still reaches the default handling.
            base.WndProc(ref m);
        }
    }
}
