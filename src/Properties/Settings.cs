/*
 * Typed settings with one user-scoped value, cacheType, reached through a shared,
 * thread-synchronized Default instance. On each load, a cacheType still at its default is taken
 * from App.config's userSettings section when that section lists it.
 */
using System.Configuration;

namespace GarraRex.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public Settings()
        {
            // Mono takes user-scoped values from user.config only, not from App.config's userSettings.
            SettingsLoaded += (s, e) =>
            {
                ClientSettingsSection section = ConfigurationManager.GetSection("userSettings/" + GetType().FullName) as ClientSettingsSection;
                SettingElement one = section == null ? null : section.Settings.Get("cacheType");
                // A user.config value of "Memory" equals the default, so it also yields to
                // App.config; any other loaded value is kept.
                if (one != null && Equals(this["cacheType"], Properties["cacheType"].DefaultValue)) this["cacheType"] = one.Value.ValueXml.InnerText;
            };
        }

        public static Settings Default
        {
            get { return s_default; }
        }

        /// <summary>
        /// "File" caches mails in files, anything else in memory
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Memory")]
        public string cacheType
        {
            get { return (string)this["cacheType"]; }
            set { this["cacheType"] = value; }
        }
    }
}
