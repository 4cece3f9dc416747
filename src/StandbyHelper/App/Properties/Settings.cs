using System.Collections.Specialized;
using System.Configuration;

namespace zaltania.StandbyHelper.App.Properties
{
    /// <summary>
    /// The user's saved settings. Applications holds "standby;resume;args" entries, SafeApplications
    /// program paths; both are null until first saved. Keys are Keys values, -1 when not set, and
    /// modifiers are KeyModifier bits.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Each value is set again before saving: Mono writes a value left at its default as empty,
        /// which reads back as "" for a string.
        /// </summary>
        public override void Save()
        {
            // Properties holds every setting declared below, so a new setting is rewritten here
            // with no change to this loop.
            foreach (SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];

            base.Save();
        }

        /// <summary>
        /// Each DefaultSettingValue string is parsed into the property's type: "True" to bool, "3"
        /// to int.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool NeedsUpdate
        {
            // The name in this[...] must equal the property name. A mismatch is only found at run
            // time, when the indexer throws.
            get { return (bool)this["NeedsUpdate"]; }
            set { this["NeedsUpdate"] = value; }
        }

        /// <summary>
        /// Holds a FileLoggerLevel as int. The default 3 shows as "Normal" in the log-level list.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3")]
        public int FileLoggerLevel
        {
            get { return (int)this["FileLoggerLevel"]; }
            set { this["FileLoggerLevel"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableStandby
        {
            get { return (bool)this["EnableStandby"]; }
            set { this["EnableStandby"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ForceStandby
        {
            get { return (bool)this["ForceStandby"]; }
            set { this["ForceStandby"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int SleepMode
        {
            get { return (int)this["SleepMode"]; }
            set { this["SleepMode"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int IdleMin
        {
            get { return (int)this["IdleMin"]; }
            set { this["IdleMin"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int IdleProc
        {
            get { return (int)this["IdleProc"]; }
            set { this["IdleProc"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("500")]
        public int IdleDisk
        {
            get { return (int)this["IdleDisk"]; }
            set { this["IdleDisk"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public int IdleNetwork
        {
            get { return (int)this["IdleNetwork"]; }
            set { this["IdleNetwork"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int IdleCount
        {
            get { return (int)this["IdleCount"]; }
            set { this["IdleCount"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MonitorSage
        {
            get { return (bool)this["MonitorSage"]; }
            set { this["MonitorSage"] = value; }
        }

        /// <summary>
        /// Kept through Save even when never changed, which the override above ensures.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("http://localhost:8080")]
        public string SageServer
        {
            get { return (string)this["SageServer"]; }
            set { this["SageServer"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SageUser
        {
            get { return (string)this["SageUser"]; }
            set { this["SageUser"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SagePassword
        {
            get { return (string)this["SagePassword"]; }
            set { this["SagePassword"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MonitorAudioLevel
        {
            get { return (bool)this["MonitorAudioLevel"]; }
            set { this["MonitorAudioLevel"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool WHSAware
        {
            get { return (bool)this["WHSAware"]; }
            set { this["WHSAware"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SleepSage
        {
            get { return (bool)this["SleepSage"]; }
            set { this["SleepSage"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool HandleResolutionChanges
        {
            get { return (bool)this["HandleResolutionChanges"]; }
            set { this["HandleResolutionChanges"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int OffWidth
        {
            get { return (int)this["OffWidth"]; }
            set { this["OffWidth"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int OffHeight
        {
            get { return (int)this["OffHeight"]; }
            set { this["OffHeight"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SetDefaultRes
        {
            get { return (bool)this["SetDefaultRes"]; }
            set { this["SetDefaultRes"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool HandleDisplayOnOff
        {
            get { return (bool)this["HandleDisplayOnOff"]; }
            set { this["HandleDisplayOnOff"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int ResumeDelay
        {
            get { return (int)this["ResumeDelay"]; }
            set { this["ResumeDelay"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SetSpeakers
        {
            get { return (bool)this["SetSpeakers"]; }
            set { this["SetSpeakers"] = value; }
        }

        /// <summary>
        /// Holds a Speakers value stored as int.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("4")]
        public int SpeakerCount
        {
            get { return (int)this["SpeakerCount"]; }
            set { this["SpeakerCount"] = value; }
        }

        /// <summary>
        /// -1 means no key. The list then shows "Not Set" and no hotkey is registered for it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("-1")]
        public int ResetDisplayKey
        {
            get { return (int)this["ResetDisplayKey"]; }
            set { this["ResetDisplayKey"] = value; }
        }

        /// <summary>
        /// 0 sets no KeyModifier bit, so the key is used with no modifier.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int ResetKeyModifier
        {
            get { return (int)this["ResetKeyModifier"]; }
            set { this["ResetKeyModifier"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("-1")]
        public int DetectDisplayKey
        {
            get { return (int)this["DetectDisplayKey"]; }
            set { this["DetectDisplayKey"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int DetectDisplayModifier
        {
            get { return (int)this["DetectDisplayModifier"]; }
            set { this["DetectDisplayModifier"] = value; }
        }

        /// <summary>
        /// No default, so it reads null until first saved. Readers must allow for null.
        /// </summary>
        [UserScopedSetting]
        public StringCollection Applications
        {
            get { return (StringCollection)this["Applications"]; }
            set { this["Applications"] = value; }
        }

        [UserScopedSetting]
        public StringCollection SafeApplications
        {
            get { return (StringCollection)this["SafeApplications"]; }
            set { this["SafeApplications"] = value; }
        }
    }
}
