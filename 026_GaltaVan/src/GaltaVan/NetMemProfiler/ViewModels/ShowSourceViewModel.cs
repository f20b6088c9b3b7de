/*
 * Loads source code from an ISourceCodeProvider without blocking and shows either the text or a
 * status message. Init starts a retrieval. A newer retrieval or Cleanup cancels the one already
 * running through a shared CancellationTokenSource. On success the status message is hidden and
 * the text goes to the text box service, scrolled to the provider's line. An empty result shows
 * the provider's error instead. Whether source can be opened in an editor is read once at
 * construction and drives both the toolbar and the editor command.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using GaltaVan.Collections;
using GaltaVan.Mvvm;

using GaltaVan.Profiler;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Services;
using GaltaVan.NetMemProfiler.Mvvm;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    [POCOViewModel]
    public class ShowSourceViewModel : ObservableBase, IDynamicToolTip
    {
        /// <summary>
        /// The static constructor assigns this to a ViewModelSource factory, so instances get POCO
        /// change notification.
        /// </summary>
        public static Func<ISourceCodeProvider, ISnapshotNavigator, ShowSourceViewModel> Create;
        private ISourceCodeProvider sourceCodeProvider;
        private bool canShowSource;

        private CancellationTokenSource activeCancellationTokenSource;

        protected ShowSourceViewModel(ISourceCodeProvider sourceCodeProvider)
        {
            this.sourceCodeProvider = sourceCodeProvider;

            // The value is cached once, so IncludeToolBar and CanShowInEditor do not change later
            // even if the provider's answer would.
            this.canShowSource = sourceCodeProvider.CanShowSource();

            this.SourceCode = "";
            this.StatusMessage = this.sourceCodeProvider.GetSourceCodeStatusMessage;
            // The status message stays visible until a retrieval returns text.
            this.StatusMessageVisible = true;
        }

        static ShowSourceViewModel()
        {
            Create = ViewModelSource.Factory((ISourceCodeProvider sourceCodeProvider, ISnapshotNavigator snapshotNavigator) => new ShowSourceViewModel(sourceCodeProvider));
        }

        public virtual GaltaVan.Mvvm.ITextBoxService TextBoxService { get; }

        private async void BeginRetrieveSource()
        {
            // Any earlier retrieval is cancelled so that its result cannot overwrite the text of
            // this newer one.
            if (activeCancellationTokenSource != null)
            {
                activeCancellationTokenSource.Cancel();
                activeCancellationTokenSource = null;
            }

            activeCancellationTokenSource = new CancellationTokenSource();

            try
            {
                try
                {
                    string sourceCode = await this.sourceCodeProvider.GetSourceCodeAsync(activeCancellationTokenSource.Token);

                    if (!string.IsNullOrEmpty(sourceCode))
                    {
                        this.StatusMessageVisible = false;
                        // With no text box service, only the SourceCode property carries the text.
                        if (this.TextBoxService != null)
                            this.TextBoxService.ShowText(sourceCode, this.sourceCodeProvider.LineNumber);
                        this.SourceCode = sourceCode;
                    }
                    else
                    {
                        // An empty or null result is treated as a failure and shows the provider's
                        // Error text.
                        this.SourceCode = "";
                        this.StatusMessage = this.sourceCodeProvider.Error;
                        this.StatusMessageVisible = true;
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Any other exception goes to the exception manager; it is not rethrown,
                    // because an async void method has no caller to observe it.
                    ExceptionManager.UnexpectedException(ex);
                }
            }
            finally
            {
                this.activeCancellationTokenSource = null;
            }
        }

        public void Init(object parameter, bool isTrimmed)
        {
            this.BeginRetrieveSource();
        }

        public void Cleanup()
        {
            // Only an active retrieval is cancelled; a cancelled retrieval ends in the silent
            // OperationCanceledException branch.
            activeCancellationTokenSource?.Cancel();
        }

        public virtual string SourceCode { get; protected set; }

        public virtual string StatusMessage { get; protected set; }

        public virtual bool StatusMessageVisible { get; protected set; }

        public bool IncludeToolBar
        {
            get
            {
                return this.canShowSource;
            }
        }

        public void ShowInEditor()
        {
            this.sourceCodeProvider.ShowSource();
        }

        public bool CanShowInEditor()
        {
            return this.canShowSource;
        }
    }
}
