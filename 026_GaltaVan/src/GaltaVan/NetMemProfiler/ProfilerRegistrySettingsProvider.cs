using System;

using Microsoft.Win32;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Keeps the profiler settings of the current user in the registry, under the profiler's key.
    /// Booleans are stored as 0 or 1, and a null value removes the stored value.
    /// </summary>
    public class ProfilerRegistrySettingsProvider : ProfilerSettingsProvider
    {
        private const string SettingsKeyName = @"Software\GaltaVan\MemProfiler4";

        private readonly bool writeSettings;
        private readonly string keyName;

        /// <param name="writeSettings">Whether the default value of a setting that has no stored
        /// value is written to the registry when the setting is registered.</param>
        /// <param name="groupName">The sub key of the profiler's key that holds the settings of
        /// one part of the program; null for the profiler's key itself.</param>
        public ProfilerRegistrySettingsProvider(bool writeSettings, string groupName = null)
        {
            this.writeSettings = writeSettings;
            this.keyName = groupName == null ? SettingsKeyName : SettingsKeyName + @"\" + groupName;
        }

        /// <summary>
        /// Stores a value under the profiler's key; a null value removes the stored value.
        /// </summary>
        public static void SetValue(string name, object value)
        {
            SetValue(SettingsKeyName, name, value);
        }

        private static void SetValue(string keyName, string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else if (value is bool b)
                {
                    key.SetValue(name, b ? 1 : 0, RegistryValueKind.DWord);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        protected override object LoadValue(string name, object defaultValue)
        {
            object value;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(this.keyName))
            {
                value = key?.GetValue(name);
            }

            if (value == null)
            {
                if (this.writeSettings && defaultValue != null)
                {
                    SetValue(this.keyName, name, defaultValue);
                }
                return defaultValue;
            }

            // Values are read back as the type of the default value, when there is one.
            if (defaultValue is bool)
            {
                return Convert.ToInt32(value) != 0;
            }
            if (defaultValue != null && !(defaultValue is string) && value.GetType() != defaultValue.GetType())
            {
                return Convert.ChangeType(value, defaultValue.GetType());
            }
            return value;
        }

        protected override void StoreValue(string name, object value)
        {
            SetValue(this.keyName, name, value);
        }
    }
}
