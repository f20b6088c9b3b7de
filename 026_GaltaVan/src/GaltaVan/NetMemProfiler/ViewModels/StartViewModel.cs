using System.Windows.Input;

using GaltaVan.NetMemProfiler.Guides;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The start page: the ways to start profiling, the profiler guides, the recent session files, and
    /// which of the startup and active-session panels is shown. Filled by StartProfilingPresenter.
    /// </summary>
    public class StartViewModel : ProfilerViewModelBase
    {
        /// <summary>
        /// The commands stay null until the presenter assigns them; setting the same instance again
        /// raises nothing.
        /// </summary>
        private ICommand startCommand;
        private ICommand sessionCommand;
        private ICommand guideCommand;
        private ICommand learnMoreNmpCoreCommand;
        private IProfilerGuide[] profilerGuides;
        private StartProfilingItem[] startItems;
        private StartProfilingItem[] productionItems;
        private RecentSessionFile[] sessionFiles;
        private string productionCodeTitle;
        private bool startupPanelVisible;
        private bool activePanelVisible;
        private bool waitingForUnitTest;

        public ICommand StartCommand
        {
            get { return this.startCommand; }
            set
            {
                if (this.startCommand != value)
                {
                    this.startCommand = value;
                    this.RaisePropertyChanged(nameof(this.StartCommand));
                }
            }
        }

        public ICommand SessionCommand
        {
            get { return this.sessionCommand; }
            set
            {
                if (this.sessionCommand != value)
                {
                    this.sessionCommand = value;
                    this.RaisePropertyChanged(nameof(this.SessionCommand));
                }
            }
        }

        public ICommand GuideCommand
        {
            get { return this.guideCommand; }
            set
            {
                if (this.guideCommand != value)
                {
                    this.guideCommand = value;
                    this.RaisePropertyChanged(nameof(this.GuideCommand));
                }
            }
        }

        public ICommand LearnMoreNmpCoreCommand
        {
            get { return this.learnMoreNmpCoreCommand; }
            set
            {
                if (this.learnMoreNmpCoreCommand != value)
                {
                    this.learnMoreNmpCoreCommand = value;
                    this.RaisePropertyChanged(nameof(this.LearnMoreNmpCoreCommand));
                }
            }
        }

        /// <summary>
        /// The array properties compare by reference: assigning a new array notifies even with
        /// equal contents, while changing an element in place notifies nothing. To refresh the
        /// view, assign a new array.
        /// </summary>
        public IProfilerGuide[] ProfilerGuides
        {
            get { return this.profilerGuides; }
            set
            {
                if (this.profilerGuides != value)
                {
                    this.profilerGuides = value;
                    this.RaisePropertyChanged(nameof(this.ProfilerGuides));
                }
            }
        }

        public StartProfilingItem[] StartItems
        {
            get { return this.startItems; }
            set
            {
                if (this.startItems != value)
                {
                    this.startItems = value;
                    this.RaisePropertyChanged(nameof(this.StartItems));
                }
            }
        }

        public StartProfilingItem[] ProductionItems
        {
            get { return this.productionItems; }
            set
            {
                if (this.productionItems != value)
                {
                    this.productionItems = value;
                    this.RaisePropertyChanged(nameof(this.ProductionItems));
                }
            }
        }

        /// <summary>
        /// The recent files list follows the same rule: replace the array rather than editing it.
        /// </summary>
        public RecentSessionFile[] SessionFiles
        {
            get { return this.sessionFiles; }
            set
            {
                if (this.sessionFiles != value)
                {
                    this.sessionFiles = value;
                    this.RaisePropertyChanged(nameof(this.SessionFiles));
                }
            }
        }

        public string ProductionCodeTitle
        {
            get { return this.productionCodeTitle; }
            set
            {
                // Compared by value, so the same title text raises no notification.
                if (this.productionCodeTitle != value)
                {
                    this.productionCodeTitle = value;
                    this.RaisePropertyChanged(nameof(this.ProductionCodeTitle));
                }
            }
        }

        /// <summary>
        /// StartupPanelVisible and ActivePanelVisible are independent flags; nothing here keeps
        /// them exclusive, so whoever shows one panel must set both.
        /// </summary>
        public bool StartupPanelVisible
        {
            get { return this.startupPanelVisible; }
            set
            {
                if (this.startupPanelVisible != value)
                {
                    this.startupPanelVisible = value;
                    this.RaisePropertyChanged(nameof(this.StartupPanelVisible));
                }
            }
        }

        public bool ActivePanelVisible
        {
            get { return this.activePanelVisible; }
            set
            {
                if (this.activePanelVisible != value)
                {
                    this.activePanelVisible = value;
                    this.RaisePropertyChanged(nameof(this.ActivePanelVisible));
                }
            }
        }

        /// <summary>
        /// A plain flag; no other property here changes with it.
        /// </summary>
        public bool WaitingForUnitTest
        {
            get { return this.waitingForUnitTest; }
            set
            {
                if (this.waitingForUnitTest != value)
                {
                    this.waitingForUnitTest = value;
                    this.RaisePropertyChanged(nameof(this.WaitingForUnitTest));
                }
            }
        }
    }
}
