using System.ComponentModel;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Base of the settings classes whose values are kept by a <see cref="ProfilerSettingsProvider"/>.
    /// A derived class registers its settings in <see cref="InitCore"/> and reads and writes them by
    /// name; a changed value raises <see cref="PropertyChanged"/> with the setting's name.
    /// </summary>
    public abstract class PreferencesBase : INotifyPropertyChanged
    {
        private readonly ProfilerSettingsProvider settingsProvider;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="settingsProvider">The provider that keeps the values; without one they are
        /// kept in memory only.</param>
        protected PreferencesBase(ProfilerSettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider ?? new MemorySettingsProvider();
            this.InitCore(this.settingsProvider);
        }

        private sealed class MemorySettingsProvider : ProfilerSettingsProvider
        {
            protected override object LoadValue(string name, object defaultValue) => defaultValue;

            protected override void StoreValue(string name, object value) { }
        }

        /// <summary>
        /// Registers the settings of the derived class, with their default values.
        /// </summary>
        protected abstract void InitCore(ProfilerSettingsProvider settingsProvider);

        protected object Get(string name)
        {
            return this.settingsProvider[name];
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged, unless the value is unchanged.
        /// </summary>
        protected void Set(string name, object value)
        {
            if (!object.Equals(this.settingsProvider[name], value))
            {
                this.settingsProvider[name] = value;
                this.RaisePropertyChanged(name);
            }
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
