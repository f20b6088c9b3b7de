/*
 * View model for a referrers tree of ReferrersNode items built on RefsViewModel. Its commands and
 * settings have internal setters, so only code in this assembly can assign them.
 */
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    using DevExpress.Mvvm;

    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory.ViewModels;
    using GaltaVan.Profiler.Presenters;

    public class ReferrersViewModel : RefsViewModel<ReferrersNode>
    {
        public ReferrersViewModel()
        {
        }

        public ICommand ExpandingCommand { get; internal set; }
        public ICommand ShowDetailsCommand { get; internal set; }

        public ICommand ExpandToRootCommand { get; internal set; }
        public ReferrersPresenterSettings Settings { get; internal set; }
    }
}
