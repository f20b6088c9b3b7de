using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory.ViewModels;

    /// <summary>
    /// View model for the references view; the presenter fills the commands and settings after
    /// construction.
    /// </summary>
    public class ReferencesViewModel : RefsViewModel<ReferencesNode>
    {
        public ReferencesViewModel()
        {
        }

        public ICommand ExpandingCommand { get; internal set; }
        public ICommand ShowDetailsCommand { get; internal set; }

        public ReferencesPresenterSettings Settings { get; internal set; }
    }
}
