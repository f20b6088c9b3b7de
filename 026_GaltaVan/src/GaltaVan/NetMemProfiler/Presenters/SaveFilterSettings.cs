/*
 * Holds the name and target storage item for saving a type-instances filter, raising
 * PropertyChanged when either setter changes a value so bound views refresh.
 */
using System.ComponentModel;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Storage;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class SaveFilterSettings : INotifyPropertyChanged
    {
        private string m_filterName;

        private ProfilerStorageItem<TypeInstancesFilterDefinition> m_destination;

        /// <summary>
        /// Both values are stored as given, without checks.
        /// </summary>
        internal SaveFilterSettings(string filterName, ProfilerStorageItem<TypeInstancesFilterDefinition> destination)
        {
            this.m_filterName = filterName;
            this.m_destination = destination;
        }

        public string FilterName
        {
            get { return this.m_filterName; }
            set
            {
                if (this.m_filterName != value)
                {
                    // A null assignment is stored as an empty string, so the getter returns null
                    // only if the constructor received null.
                    m_filterName = value ?? "";
                    this.NotifyPropertyChanged("FilterName");
                }
            }
        }

        public ProfilerStorageItem<TypeInstancesFilterDefinition> DestinationItem
        {
            get { return m_destination; }
            set
            {
                if (this.m_destination != value)
                {
                    this.m_destination = value;
                    // The name passed must match the property name for bindings to notice.
                    this.NotifyPropertyChanged("DestinationItem");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // The event is null while nobody has subscribed.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
