// STAND-IN: not the real CoreAudioApi wrapper of Windows' Core Audio (MMDevice) API, which needs
// Windows and a sound device. It offers only what StandbyHelper calls: the default playback
// endpoint and its peak meter. The audio device is a device, so this is a plain stand-in: the peak
// level is whatever a test or a run sets on the default endpoint, and silent (0) until set.

namespace CoreAudioApi
{
    /// <summary>
    /// The direction of an audio endpoint; eRender is playback.
    /// </summary>
    public enum EDataFlow
    {
        eRender = 0
    }

    /// <summary>
    /// The role the endpoint is the default for.
    /// </summary>
    public enum ERole
    {
        eMultimedia = 1
    }

    public class MMDeviceEnumerator
    {
        private static readonly MMDevice _defaultRender = new MMDevice();

        /// <summary>
        /// Every caller gets the same default endpoint, so a level set on it is what the others read.
        /// </summary>
        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            return _defaultRender;
        }
    }

    public class MMDevice
    {
        private AudioMeterInformation _meter = new AudioMeterInformation();

        public AudioMeterInformation AudioMeterInformation
        {
            get { return _meter; }
        }
    }

    public class AudioMeterInformation
    {
        private float _masterPeakValue = 0;

        /// <summary>
        /// The peak level of what the device plays, from 0 (silent) to 1.
        /// </summary>
        public float MasterPeakValue
        {
            get { return _masterPeakValue; }
            set { _masterPeakValue = value; }
        }
    }
}
