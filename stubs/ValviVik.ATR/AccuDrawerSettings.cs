// Stand-in for the host program's hardware settings: the one setting the plug-in reads.
using System.Configuration;

namespace AccuDrawerCAHardware.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AllowMassIssue
        {
            get { return (bool)this["AllowMassIssue"]; }
            set { this["AllowMassIssue"] = value; }
        }
    }
}
