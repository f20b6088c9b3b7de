using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The settings of the references view. The presenter rebuilds the references of the selected
    /// instance when a setting changes.
    /// </summary>
    public class ReferencesPresenterSettings : INotifyPropertyChanged
    {
        private bool onlyIncludeHeldInstances;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether only the instances held by the selected instance are included.
        /// </summary>
        public bool OnlyIncludeHeldInstances
        {
            get { return this.onlyIncludeHeldInstances; }
            set
            {
                if (value != this.onlyIncludeHeldInstances)
                {
                    this.onlyIncludeHeldInstances = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OnlyIncludeHeldInstances)));
                }
            }
        }
    }
}
