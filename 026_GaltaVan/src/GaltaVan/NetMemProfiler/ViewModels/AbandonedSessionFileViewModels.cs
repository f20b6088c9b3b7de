/*
 * Drives a dialog that lists leftover session files. The constructor builds
 * AbandonedSessionFileItem rows from the given paths and selects the first one. SaveAs writes the
 * selected session to a file the user picks and then drops it from the list, and Close deletes the
 * remaining files when DeleteOnClose is set. The sessionFileNames array is the shared state:
 * SaveAs shrinks it, and UpdateSessionFilesList rebuilds the rows from it and closes the dialog
 * once it is empty. The DevExpress POCO factory Create supplies change notifications for the
 * virtual properties, and DialogResult reports the outcome to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.IO;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Storage;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Presenters;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class AbandonedSessionFileItem : ObservableBase
    {
        public AbandonedSessionFileItem()
        {

        }

        /// <summary>
        /// The format shows the short date, a space, then the short time, for example "3/4/2021
        /// 2:05 PM" in the US culture.
        /// </summary>
        [Display(Name = "Creation time", Order = 1), DisplayFormat(DataFormatString = "{0:d} {0:t}")]
        public DateTime? CreationTime { get; internal set; }

        [Display(Name = "Name", Order = 0)]
        public string Name { get; internal set; }

        [Display(AutoGenerateField = false)]
        public string Path { get; internal set; }
    }

    [POCOViewModel]
    public class AbandonedSessionFilesViewModel : ObservableBase
    {
        /// <summary>
        /// Instances must come from this factory, because the constructor is protected and the
        /// generated subclass is what adds property notifications and the On...Changed calls.
        /// </summary>
        internal static readonly Func<ProfilerApplicationImpl, string[], TemporarySessionFilesManager, AbandonedSessionFilesViewModel> Create
            = ViewModelSource.Factory(
                (ProfilerApplicationImpl application, string[] sessionFileNames, TemporarySessionFilesManager temporarySessionFilesManager) => new AbandonedSessionFilesViewModel(application, sessionFileNames, temporarySessionFilesManager));

        private ProfilerApplicationImpl application;
        private string[] sessionFileNames;
        private TemporarySessionFilesManager temporarySessionFilesManager;
        private AsyncWaiterService m_opWaiter = new AsyncWaiterService();
        /// <summary>
        /// The constructor throws on a null application or an empty file list, so
        /// UpdateSessionFilesList cannot call Close from here.
        /// </summary>
        protected AbandonedSessionFilesViewModel(ProfilerApplicationImpl application, string[] sessionFileNames, TemporarySessionFilesManager temporarySessionFilesManager)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (sessionFileNames == null || sessionFileNames.Length == 0)
            {
                throw new ArgumentException("No session files provided to AbandonedSessionFilesViewModel", "sessionFileNames");
            }

            this.temporarySessionFilesManager = temporarySessionFilesManager;
            this.application = application;
            this.sessionFileNames = sessionFileNames;

            // Assigning through the virtual property lets the generated setter run
            // OnDeleteOnCloseChanged, which sets the initial CloseButtonText.
            this.DeleteOnClose = true;

            UpdateSessionFilesList();
        }

        public virtual IReadOnlyList<AbandonedSessionFileItem> AbandonedFiles { get; set; }

        public virtual AbandonedSessionFileItem SelectedFile { get; set; }

        public virtual bool DeleteOnClose { get; set; }

        public virtual string CloseButtonText { get; protected set; }

        public virtual bool? DialogResult { get; protected set; }

        protected void OnSelectedFileChanged()
        {
            
        }

        protected void OnDeleteOnCloseChanged()
        {
            if (DeleteOnClose)
            {
                CloseButtonText = "Close (delete session files)";
            }
            else
            {
                CloseButtonText = "Close (leave session files)";
            }
        }

        /// <summary>
        /// SaveAs does nothing when nothing is selected. The outer catch reports load failures and
        /// the inner catch reports save failures. success is set only when the save task finishes
        /// without an error.
        /// </summary>
        public void SaveAs()
        {
            string sessionFileName = this.SelectedFile?.Path;
            if (string.IsNullOrEmpty(sessionFileName))
            {
                return;
            }

            bool success = false;
            try
            {
                using (ProfilerSession session = this.application.SessionFileManager.LoadSession(this.application.SessionFileManager.LookupSessionFile(sessionFileName)))
                {
                    FileDialogSettings fileDialog = new FileDialogSettings
                    {
                        Caption = "Save Profiler Session File",
                        Filter = "Profiler session files (*.prfsession)|*.prfsession",
                        DefaultExt = ".prfsession"
                    };

                    // The selected path is passed as the default name for the save dialog. An
                    // empty result means the user cancelled.
                    string fileName = this.application.DialogServices.ShowFileSaveDialog(sessionFileName, true, fileDialog);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // The comparison exists only to provide the EventInvoker the task
                        // scheduler needs, and the finally block disposes it whether or not the
                        // save succeeds.
                        ProfilerComparison comparison = this.application.CreateComparison();
                        try
                        {
                            try
                            {
                                var taskScheduler = new ProfilerTaskScheduler(comparison.EventInvoker, m_opWaiter, false);
                                using (var task = taskScheduler.BeginTask())
                                {
                                    var saveOp = session.SaveAsync(fileName, null, false);

                                    // Errors from the save are shown to the user by the task and
                                    // recorded in task.Error instead of being thrown.
                                    task.WaitForFinished(saveOp, ErrorAction.ShowMessage);

                                    if(task.Error == null)
                                    {
                                        success = true;
                                    }
                                }

                                // Remembering the folder is best effort, and a failure here must
                                // not cancel a save that already succeeded.
                                try
                                {
                                    ProfilerHistories.LastSessionFileFolder = Path.GetDirectoryName(fileName);
                                }
                                catch { }
                            }
                            catch (Exception x)
                            {
                                this.application.DialogServices.ShowMessage(
                                    string.Format("Failed to save session file. {0}\r\n",
                                    x.Message), ".NET Memory Profiler",
                                    MessageButton.OK, MessageIcon.Error);
                            }
                        }
                        finally
                        {
                            comparison.Dispose();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                this.application.DialogServices.ShowMessage(
                   string.Format("Failed to load session file: {0}\r\n", x.Message),
                   ".NET Memory Profiler",
                   MessageButton.OK, MessageIcon.Error);
            }

            // After a successful save the file is unregistered and removed from the list, so Close
            // neither lists nor deletes it. Removing the last file makes UpdateSessionFilesList
            // close the dialog.
            if(success)
            {
                temporarySessionFilesManager.RemoveTemporarySessionFile(sessionFileName);

                ArrayUtilities.Remove(ref sessionFileNames, sessionFileName);
                UpdateSessionFilesList();
            }
        }

        /// <summary>
        /// Each file is unregistered from the temporary manager even when deleting it fails with a
        /// non-fatal error, and fatal exceptions are rethrown. DialogResult is set to true in every
        /// case, whether or not files were deleted.
        /// </summary>
        public void Close()
        {
            if (DeleteOnClose)
            {
                foreach (string s in sessionFileNames)
                {
                    try
                    {
                        File.Delete(s);
                    }
                    catch (Exception x)
                    {
                        if (ExceptionManager.IsFatalException(x))
                        {
                            throw;
                        }
                    }

                    temporarySessionFilesManager.RemoveTemporarySessionFile(s);
                }
            }

            DialogResult = true;
        }

        /// <summary>
        /// A path whose name or creation time cannot be read still gets a row, with an empty name
        /// or a null time. The rows are stored as an array and the first one is selected.
        /// </summary>
        private void UpdateSessionFilesList()
        {
            if(sessionFileNames.Length == 0)
            {
                Close();
                return;
            }

            List<AbandonedSessionFileItem> items = new List<AbandonedSessionFileItem>();
            foreach (var p in sessionFileNames)
            {
                string fileName = "";
                DateTime? creationTime = null;
                try
                {
                    fileName = Path.GetFileName(p);

                    creationTime = File.GetCreationTime(p);
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                    {
                        throw;
                    }
                }

                items.Add(new AbandonedSessionFileItem { Name = fileName, CreationTime = creationTime, Path = p });
            }

            this.AbandonedFiles = items.ToArray();
            this.SelectedFile = this.AbandonedFiles.FirstOrDefault();
        }
    }
}
