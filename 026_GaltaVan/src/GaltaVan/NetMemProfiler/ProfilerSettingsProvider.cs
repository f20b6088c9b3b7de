using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Named settings of the profiler that are kept between runs. The settings are registered with
    /// their default values through <see cref="InitSettings"/> and then read and written by name;
    /// where they are kept is up to the derived provider.
    /// </summary>
    public abstract class ProfilerSettingsProvider
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// A setting to register: its name and the value used when nothing is stored for it.
        /// </summary>
        public sealed class SettingsEntry
        {
            public SettingsEntry(string name, object defaultValue)
            {
                this.Name = name;
                this.DefaultValue = defaultValue;
            }

            public string Name { get; }

            public object DefaultValue { get; }
        }

        /// <summary>
        /// Registers the settings and loads their stored values. A setting already registered keeps
        /// its current value.
        /// </summary>
        public void InitSettings(params SettingsEntry[] entries)
        {
            lock (this.values)
            {
                foreach (SettingsEntry entry in entries)
                {
                    if (!this.values.ContainsKey(entry.Name))
                    {
                        this.values[entry.Name] = this.LoadValue(entry.Name, entry.DefaultValue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of a registered setting. A value set is stored at once.
        /// </summary>
        public object this[string name]
        {
            get
            {
                lock (this.values)
                {
                    return this.values[name];
                }
            }
            set
            {
                lock (this.values)
                {
                    if (!this.values.ContainsKey(name))
                    {
                        throw new KeyNotFoundException("The setting '" + name + "' is not registered.");
                    }
                    this.values[name] = value;
                    this.StoreValue(name, value);
                }
            }
        }

        /// <summary>
        /// Returns the stored value of the setting, or the default value when none is stored.
        /// </summary>
        protected abstract object LoadValue(string name, object defaultValue);

        protected abstract void StoreValue(string name, object value);
    }
}
