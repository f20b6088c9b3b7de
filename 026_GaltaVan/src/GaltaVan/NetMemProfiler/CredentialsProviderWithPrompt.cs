/*
 * Supplies credentials for connecting to a remote profiler and, when the current ones are missing
 * or have just failed, asks the user for new ones in a dialog run through a synchronization
 * context. The current credentials and a retrieving flag are shared state, both guarded by one
 * lock object. The first caller that needs new credentials clears the current value, sets the flag
 * and shows the dialog outside the lock. Callers arriving meanwhile wait on the monitor and then
 * take whatever the dialog produced, which is null if the user cancelled.
 */
namespace GaltaVan.NetMemProfiler {
    using GaltaVan.Mvvm;
    using GaltaVan.Profiler.Remote;
    using GaltaVan.NetMemProfiler.ViewModels;
    using GaltaVan.Profiler.Remote.Client;
    using GaltaVan.Threading;
    using System;

    class CredentialsProviderWithPrompt : IRemoteProfilingCredentialsProvider {
        private const string InvalidCredentialsMessage = "Invalid or missing credentials.";
        private const string InvalidAccessMessage = "Access denied when connecting to remote profiler.";
        private readonly object syncRoot = new object();
        /// <summary>
        /// Null while a prompt is open and after a cancelled prompt, so the next caller prompts
        /// again.
        /// </summary>
        private RemoteProfilingCredentials currentCredentials;
        private readonly IDialogServices dialogService;
        private readonly ISyncContextEx syncContext;
        private bool retrievingCredentials;

        internal CredentialsProviderWithPrompt(RemoteProfilingCredentials initialCredentials, IDialogServices dialogService, ISyncContextEx syncContext = null) {
            this.syncContext = syncContext ?? SyncContextEx.Current;
            this.currentCredentials = initialCredentials ?? new RemoteProfilingCredentials(RemoteCredentialsType.Windows);
            this.dialogService = dialogService;
        }

        public bool HasCredentials {
            get {
                var cred = this.currentCredentials;
                // Windows credentials, the constructor default, count as none; only a user name
                // and password pair does.
                return cred != null && cred.Type == RemoteCredentialsType.UserName;
            }
        }

        public RemoteProfilingCredentials GetCredentials(RemoteProfilingCredentials failedCredentials, RemoteConnectionErrorType failedCredentialsError) {
            RemoteProfilingCredentials credentials = null;

            lock (this.syncRoot) {
                // The stored value is returned only when it is not the one that just failed, so a
                // retry gets fresh credentials without a prompt if another thread already replaced
                // them.
                if (this.currentCredentials != null && this.currentCredentials != failedCredentials) {
                    return this.currentCredentials;
                }

                // Another thread is prompting, so this one waits instead of opening a second
                // dialog; Wait releases the lock while blocked, and the loop re-checks the flag
                // after each pulse.
                if (this.retrievingCredentials) {
                    do {
                        System.Threading.Monitor.Wait(syncRoot);
                    }
                    while (this.retrievingCredentials);

                    return this.currentCredentials;
                }

                // The old value only pre-fills the dialog; clearing it makes callers that arrive
                // during the prompt fail the first check and wait instead of receiving stale
                // credentials.
                credentials = this.currentCredentials;
                this.currentCredentials = null;

                this.retrievingCredentials = true;
            }

            RemoteProfilingCredentials newCredentials = null;
            syncContext.Invoke(
                () => {
                    var remoteProfilingViewModel = RemoteCredentialsViewModel.Create();
                    if (credentials != null) {
                        remoteProfilingViewModel.CredentialsType = credentials.Type;
                        if (credentials.Type == RemoteCredentialsType.UserName) {
                            remoteProfilingViewModel.UserName = credentials.UserName;
                            remoteProfilingViewModel.Password = credentials.Password;
                        }
                    }
                    remoteProfilingViewModel.IsInvalidCredentials = failedCredentials != null;
                    if (failedCredentialsError == RemoteConnectionErrorType.AccessDenied) {
                        remoteProfilingViewModel.InvalidCredentialsMessage = InvalidAccessMessage;
                    } else {
                        remoteProfilingViewModel.InvalidCredentialsMessage = InvalidCredentialsMessage;
                    }

                    remoteProfilingViewModel.MachineName = "";

                    // A null or false dialog result counts as a cancel and leaves newCredentials
                    // null.
                    bool result = this.dialogService.ShowDialog(remoteProfilingViewModel) == true;

                    if(result) {
                        newCredentials = remoteProfilingViewModel.CreateCredentials();
                        return;
                    }
                });

            lock (this.syncRoot) {
                this.currentCredentials = newCredentials;
                this.retrievingCredentials = false;

                // Notify any threads that are waiting for the credentials.
                System.Threading.Monitor.PulseAll(this.syncRoot);
            }

            return newCredentials;
        }
    }
}
