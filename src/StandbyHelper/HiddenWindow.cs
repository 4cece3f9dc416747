using System;
using System.Windows.Forms;

namespace zaltania.StandbyHelper
{
    /// <summary>
    /// A hidden top-level window, so that it hears Windows' broadcasts. Dispose destroys it.
    /// </summary>
    public abstract class HiddenWindow : NativeWindow, IDisposable
    {
        protected HiddenWindow()
        {
            // Mono's WinForms needs a caption for every window it creates.
            CreateParams window = new CreateParams();
            window.Caption = GetType().Name;
            CreateHandle(window);
        }

        public virtual void Dispose()
        {
            try
            {
                DestroyHandle();
            }
            catch (InvalidCastException)
            {
                // Mono's WinForms destroys only the windows of controls: this one is let go, and
                // ends with the process.
                ReleaseHandle();
            }
        }
    }
}
