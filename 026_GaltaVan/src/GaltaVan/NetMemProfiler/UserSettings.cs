/*
 * Reads and writes per-user settings as values under a named subkey of the current user's registry
 * hive. One UserSettings object per subkey name is handed out from a static table. Reads check a
 * per-object cache first, then the registry, then the caller's default; writes go to the registry
 * and, once the key is opened, to the cache. Booleans are stored as the integers 1 and 0.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace GaltaVan.NetMemProfiler
{
    public class UserSettings
    {
        string settingsKeyName;
        Hashtable cachedValues = new Hashtable();

        public UserSettings(string settingsKeyName)
        {
            this.settingsKeyName = settingsKeyName;
        }

        /// <summary>
        /// Keyed by subkey name, so repeated GetUserSettings calls with the same name share one
        /// cache.
        /// </summary>
        static Hashtable userSettingCollections = new Hashtable();

        public static UserSettings GetUserSettings(string settingsName)
        {
            UserSettings settings = userSettingCollections[settingsName] as UserSettings;

            if (settings == null)
            {
                settings = new UserSettings(settingsName);
                userSettingCollections[settingsName] = settings;
            }

            return settings;
        }

        object GetSetting(string key, object defaultValue)
        {
            object value = cachedValues[key];

            // A cached value is returned without touching the registry, and a default is cached
            // too. After one read with default 5, later reads return 5 even with another default
            // or after the registry value changes elsewhere.
            if (value == null)
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(settingsKeyName))
                {
                    if (rk != null)
                        value = rk.GetValue(key);
                }

                if (value == null)
                    value = defaultValue;

                if (value != null)
                    cachedValues[key] = value;
            }

            return value;
        }

        public string Get(string key, string defaultValue)
        {
            return (string)GetSetting(key, defaultValue);
        }

        /// <summary>
        /// The cast needs the stored value to be an int, so a registry string value makes this
        /// throw InvalidCastException.
        /// </summary>
        public int Get(string key, int defaultValue)
        {
            return (int)GetSetting(key, defaultValue);
        }

        public string[] Get(string key, string[] defaultValue)
        {
            return (string[])GetSetting(key, defaultValue);
        }

        public bool Get(string key, bool defaultValue)
        {
            // Reads an int and treats any non-zero value as true, matching Set(bool), which writes
            // 1 or 0.
            return (int)GetSetting(key, defaultValue ? 1 : 0) != 0;
        }

        void SetSetting(string key, object value)
        {
            // CreateSubKey opens the key or creates it; SetValue stores an int as a DWORD, a
            // string as a string value and a string[] as a multi-string value.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(settingsKeyName))
            {
                if (rk != null)
                {
                    rk.SetValue(key, value);
                    cachedValues[key] = value;
                }
            }
        }

        public void Set(string key, string value)
        {
            if (key == null || value == null)
                throw new ArgumentNullException("Both key and value must be non-null when calling SetUserSetting");

            SetSetting(key, value);
        }

        public void Set(string key, int value)
        {
            if (key == null)
                throw new ArgumentNullException("key must be non-null when calling SetUserSetting");

            SetSetting(key, value);
        }


        public void Set(string key, string[] value)
        {
            if (key == null || value == null)
                throw new ArgumentNullException("Both key and value must be non-null when calling SetUserSetting");

            SetSetting(key, value);
        }

        public void Set(string key, bool value)
        {
            if (key == null)
                throw new ArgumentNullException("Key must be non-null when calling SetUserSetting");

            SetSetting(key, value ? 1 : 0);
        }
    }
}
