namespace GaltaVan.NetMemProfiler.ViewModels
{
    using GaltaVan.ComponentModel;

    /// <summary>
    /// Base of the view models that fill a screen (a page, panel or document of the main window).
    /// </summary>
    public class ScreenViewModel : ObservableBase
    {
        private bool active;
        private bool visible = true;

        public ScreenViewModel()
        {
        }

        /// <summary>
        /// Gets or sets whether this is the shown sub view of its page.
        /// </summary>
        public bool Active
        {
            get { return this.active; }
            set
            {
                if (this.active != value)
                {
                    this.active = value;
                    this.RaisePropertyChanged(nameof(Active));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the sub view is shown at all (it starts visible).
        /// </summary>
        public bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    this.RaisePropertyChanged(nameof(Visible));
                }
            }
        }
    }
}
