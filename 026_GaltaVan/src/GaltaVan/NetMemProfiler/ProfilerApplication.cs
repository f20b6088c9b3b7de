using System;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using GaltaVan.Metadata;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Services;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The profiler application as the presenters see it: the host (standalone window, console or
    /// Visual Studio), its views and its services. There is one application per process; it is
    /// reached through <see cref="Current"/>.
    /// </summary>
    public abstract class ProfilerApplication
    {
        private static ProfilerApplication current;

        protected ProfilerApplication()
        {
            // The last application created is the current one.
            current = this;
        }

        /// <summary>
        /// The application of this process, or null before one is created.
        /// </summary>
        public static ProfilerApplication Current => current;

        public abstract event EventHandler CurrentViewChanged;

        public abstract bool CanCreateView { get; }

        public abstract bool CanShowSource { get; }

        public abstract bool IsConsole { get; }

        public abstract bool IsVisualStudio { get; }

        /// <summary>
        /// The view that is the target of commands, or null when there is none.
        /// </summary>
        public abstract IProfilerMainPresenter CurrentView { get; set; }

        public abstract IProfilerMainPresenter PrimaryView { get; }

        public abstract IDecompilerService DecompilerService { get; }

        public abstract IDialogServices DialogServices { get; }

        public abstract IMessageBoxService MessageBoxService { get; }

        public abstract UserPreferences Preferences { get; }

        public abstract ProfilerApplicationViewModel ViewModel { get; }

        public abstract IProfilerMainPresenter CreateView();

        /// <summary>
        /// The open session views, in the order they were created.
        /// </summary>
        public abstract IProfilerMainPresenter[] GetAllPresenters();

        public abstract Task<IProfilerMainPresenter> CreateSessionPresenterAsync(CancellationToken cancellationToken);

        public abstract void ResetLayout();

        public abstract void ShowSourceDocument(string documentName, int sourceLine);

        public abstract void ShowSource(string sourceCode, SyntaxLanguage language);

        public abstract void StartProfilerUI();

        public abstract void UpdateUI();
    }
}
