namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// View model of a profiler browser: the navigator that steps through the browser's entries.
    /// </summary>
    public class ProfilerBrowserViewModel : ProfilerViewModelBase
    {
        private bool visible = true;

        public ProfilerBrowserViewModel()
        {
            this.Navigator = new NavigatorViewModel();
        }

        public NavigatorViewModel Navigator { get; private set; }

        public bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    this.RaisePropertyChanged(nameof(this.Visible));
                }
            }
        }
    }
}
