using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Base of the presenters that drive a whole screen (the main session window, the projects
    /// window). The host activates and deactivates the screen as its window gains or loses focus.
    /// </summary>
    public abstract class ScreenPresenter
    {
        protected ScreenPresenter(ScreenPresenter parent, ScreenViewModel viewModel)
        {
            Parent = parent;
            ViewModel = viewModel;
        }

        /// <summary>
        /// Gets the screen that holds this one; null for a top-level screen.
        /// </summary>
        public ScreenPresenter Parent { get; }

        public ScreenViewModel ViewModel { get; }

        /// <summary>
        /// Called when the window of the screen is activated. Does nothing here.
        /// </summary>
        public virtual void Activate()
        {
        }

        /// <summary>
        /// Called when the window of the screen is deactivated. Does nothing here.
        /// </summary>
        public virtual void Deactivate()
        {
        }
    }
}
