using System;
using System.Runtime.InteropServices;

namespace zaltania.StandbyHelper
{
    /// <summary>
    /// Speaker configurations, as DirectSound's DSSPEAKER_ codes.
    /// </summary>
    public enum Speakers
    {
        Headphone = 1,
        Mono = 2,
        Quad = 3,
        Stereo = 4,
        Surround = 5,
        FivePointOne = 6,
        SevenPointOne = 7
    }

    /// <summary>
    /// The speaker configuration of the default DirectSound device.
    /// </summary>
    public class MCCommands : IDisposable
    {
        private IDirectSound _directSound;

        public MCCommands()
        {
            Marshal.ThrowExceptionForHR(DirectSoundCreate(IntPtr.Zero, out _directSound, IntPtr.Zero));
        }

        public Speakers GetNumberOfSpeaker()
        {
            int config;
            _directSound.GetSpeakerConfig(out config);
            // The low byte is the configuration; the rest is the stereo geometry.
            return (Speakers)(config & 0xFF);
        }

        public void SetNumberOfSpeaker(Speakers speakers)
        {
            _directSound.SetSpeakerConfig((int)speakers);
        }

        public void Dispose()
        {
            if (_directSound != null)
            {
                Marshal.ReleaseComObject(_directSound);
                _directSound = null;
            }
        }

        [DllImport("dsound.dll")]
        private static extern int DirectSoundCreate(IntPtr pcGuidDevice, out IDirectSound ppDS, IntPtr pUnkOuter);

        /// <summary>
        /// IDirectSound's methods in vtable order; only the speaker configuration is called.
        /// </summary>
        [ComImport, Guid("279AFA83-4981-11CE-A521-0020AF0BE560"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDirectSound
        {
            void CreateSoundBuffer(IntPtr pcDSBufferDesc, out IntPtr ppDSBuffer, IntPtr pUnkOuter);
            void GetCaps(IntPtr pDSCaps);
            void DuplicateSoundBuffer(IntPtr pDSBufferOriginal, out IntPtr ppDSBufferDuplicate);
            void SetCooperativeLevel(IntPtr hwnd, int dwLevel);
            void Compact();
            void GetSpeakerConfig(out int pdwSpeakerConfig);
            void SetSpeakerConfig(int dwSpeakerConfig);
            void Initialize(IntPtr pcGuidDevice);
        }
    }
}
