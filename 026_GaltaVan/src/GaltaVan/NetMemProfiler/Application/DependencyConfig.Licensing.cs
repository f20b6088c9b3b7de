/*
 * Decides whether the profiler may run under the current license and walks the user through the
 * licensing dialogs when it may not. EnsureLicenseValid picks one of three refresh modes: none, a
 * blocking refresh behind a progress dialog, or a background refresh whose result is handled later
 * on the UI thread. HandleLicenseState then chooses the first dialog, and ShowSubscriptionDialog
 * runs the evaluation, key entry, activation and expiry windows as a loop of tasks until one of
 * them ends it. The constructor must run first, since it gives the shared progress waiter its
 * window template and dialog services. A timestamp kept in the settings limits
 * expired-subscription prompts to one per seven days.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using GaltaVan.Profiler;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.Threading;
using GaltaVan.Util;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.NetMemProfiler.Licensing.ViewModels;
using GaltaVan.NetMemProfiler.Licensing.Views;
using Debug = System.Diagnostics.Debug;
using RenewSelection = GaltaVan.NetMemProfiler.Licensing.ViewModels.RenewSelection;

namespace GaltaVan.NetMemProfiler.Application
{
    /// <summary>
    /// Builds on LicensingHelper and overrides RefreshRegState, so code holding the base type also
    /// refreshes through this class's progress dialog.
    /// </summary>
    public class DependencyConfig : LicensingHelper
    {
        /// <summary>
        /// Used by the background continuation and by most windows of the dialog loop, even when a
        /// method is passed its own dialog services argument.
        /// </summary>
        private IDialogServices dialogServices;
        /// <summary>
        /// Holds only the last-subscription-check entry registered in the constructor.
        /// </summary>
        private readonly ProfilerSettingsProvider appSettings = new ProfilerRegistrySettingsProvider(false);
        /// <summary>
        /// Shows a modal progress window while a licensing task runs. It is shared with the key,
        /// activation and renew presenters so they use the same wait UI.
        /// </summary>
        private readonly AsyncWaiterService updateCheckWaiter = new AsyncWaiterService();

        public DependencyConfig(IDialogServices dialogServices)
        {
            this.dialogServices = dialogServices;
            // The template maps ProgressViewModel to a LicensingWaitWindow. Seal makes it
            // read-only before the waiter receives it.
            DataTemplate progressDialogTemplate = new DataTemplate(typeof(ProgressViewModel));
            var tree = new FrameworkElementFactory(typeof(LicensingWaitWindow));
            progressDialogTemplate.VisualTree = tree;
            progressDialogTemplate.Seal();
            updateCheckWaiter.DialogWindowTemplate = progressDialogTemplate;
            updateCheckWaiter.DialogServices = dialogServices;

            // The entry starts as null, so the property below reads null until the first check
            // stores a time.
            appSettings.InitSettings(new[] {
                new ProfilerSettingsProvider.SettingsEntry("LastSubscriptionExpirationCheck", null)   // UTC time of last check for subscription ending or time left
                });
        }

        /// <summary>
        /// An expired subscription causes a background refresh and a prompt only when at least this
        /// long has passed since the last stored check.
        /// </summary>
        private static readonly TimeSpan CheckSubscriptionExpiringTimeSpan = TimeSpan.FromDays(7);

        /// <summary>
        /// A trial, unregistered, expired or revoked license falls to the default case and gets the
        /// plain product name without an edition.
        /// </summary>
        public static string MainWindowTitle
        {
            get
            {
                LicenseInfo license = LicenseService.GetCurrentLicense();

                switch (license.State)
                {
                    case NetMemProfilerState.EnterpriseLicensed:
                        return ".NET Memory Profiler Enterprise";
                    case NetMemProfilerState.ProfessionalLicensed:
                        return ".NET Memory Profiler Professional";
                    case NetMemProfilerState.StandardLicensed:
                        return ".NET Memory Profiler Standard";
                    default:
                        return ".NET Memory Profiler";
                }
            }
        }

        /// <summary>
        /// The value is stored as text in the universal sortable "u" format with the invariant
        /// culture and parsed back with the same culture. Null, empty or unparseable text reads as
        /// never checked.
        /// </summary>
        private DateTime? LastSubscriptionExpirationCheck
        {
            get
            {
                if (this.appSettings["LastSubscriptionExpirationCheck"] is string val && !string.IsNullOrEmpty(val))
                {
                    try
                    {
                        return DateTime.Parse(val, CultureInfo.InvariantCulture);
                    }
                    catch (Exception x)
                    {
                        // Fatal exceptions are rethrown. Any other parse error falls through to
                        // the null return.
                        if (ExceptionManager.IsFatalException(x))
                            throw;
                    }
                }
                return null;
            }
            set
            {
                // Assigning null stores null, which clears the timestamp.
                if (value != null)
                    this.appSettings["LastSubscriptionExpirationCheck"] = value.Value.ToString("u", CultureInfo.InvariantCulture);
                else
                    this.appSettings["LastSubscriptionExpirationCheck"] = null;
            }
        }

        /// <summary>
        /// Returns true at once when a background refresh is started, even though the outcome is
        /// not known yet. Otherwise it returns the result of HandleLicenseState. An expired
        /// registration forces a blocking refresh. Only for a registered client with checks enabled
        /// can an unknown activation state, or an expired subscription past the seven-day throttle,
        /// start a background refresh.
        /// </summary>
        public bool EnsureLicenseValid(bool noTrial, bool noSubscriptionCheck, UpdateCheckFinishedCallback updateCheckFinished)
        {
            bool hadSubscriptionError = false;
            LicenseInfo licenseInfo = LicenseService.GetCachedLicense();
            LicenseUpdate update = licenseInfo.RegistrationExpired ? LicenseUpdate.Wait : LicenseUpdate.None;

            // Seeds the timestamp on the first run. The expiry check below then sees a gap of
            // about zero, which is less than seven days, so a first run never prompts about an
            // expired subscription.
            if (LastSubscriptionExpirationCheck == null)
                this.LastSubscriptionExpirationCheck = DateTime.UtcNow;

            if (!noSubscriptionCheck && licenseInfo.ClientRegistered)
            {
                if (licenseInfo.ActivationState == ActivationState.Unknown)
                {
                    if (update == LicenseUpdate.None)
                        update = LicenseUpdate.Background;
                }
                else
                {
                    if (licenseInfo.SubscriptionExpired)
                    {
                        var lastChecked = this.LastSubscriptionExpirationCheck;
                        // For example, a check eight days ago gives 8 ≥ 7, so a refresh starts,
                        // the error flag is set and the timestamp resets. A check three days ago
                        // does nothing.
                        if (lastChecked == null || (DateTime.UtcNow - lastChecked) >= CheckSubscriptionExpiringTimeSpan)
                        {
                            // A Wait already chosen for an expired registration is never
                            // downgraded to Background.
                            if (update == LicenseUpdate.None)
                                update = LicenseUpdate.Background;
                            hadSubscriptionError = true;

                            // Stamping the time here starts the next seven-day window, whatever
                            // the refresh later finds.
                            this.LastSubscriptionExpirationCheck = DateTime.UtcNow;
                        }
                    }
                }
            }

            // The refresh runs on the thread pool. The continuation is scheduled on the caller's
            // synchronization context so its dialogs open on the UI thread. The captured
            // updatedLicense is written by the task before the continuation reads it. The bool
            // returned by HandleLicenseState on this path is discarded.
            if (update == LicenseUpdate.Background)
            {
                LicenseInfo? updatedLicense = null;
                Task.Run(() => { updatedLicense = LicenseService.UpdateLicenseInfo(true); })
                    .ContinueWith(t =>
                    {
                        if (t.IsCompleted)
                            this.HandleLicenseState(this.dialogServices, noTrial, noSubscriptionCheck, updatedLicense!, hadSubscriptionError, updateCheckFinished);
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                return true;
            }

            // A blocking refresh: UpdateLicenseInfo shows the progress window until the new
            // license info is ready.
            if (update == LicenseUpdate.Wait)
                licenseInfo = this.UpdateLicenseInfo(true);

            return this.HandleLicenseState(this.dialogServices, noTrial, noSubscriptionCheck, licenseInfo, hadSubscriptionError, updateCheckFinished);
        }

        /// <summary>
        /// Refreshes the license first and then opens the loop at the step that fits the state.
        /// Edition-change listeners are notified afterwards whatever the user chose, and also for
        /// states that open no dialog.
        /// </summary>
        public void OpenRenewWindow(IDialogServices dialogServices)
        {
            LicenseInfo licenseInfo = this.UpdateLicenseInfo(true);

            switch (licenseInfo.State)
            {
                case NetMemProfilerState.TrialLicense:
                case NetMemProfilerState.UnregisteredLicense:
                case NetMemProfilerState.ExpiredLicense:
                case NetMemProfilerState.RevokedLicense:
                    this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowEvaluationInfo, false);
                    break;
                case NetMemProfilerState.ProfessionalLicensed:
                case NetMemProfilerState.StandardLicensed:
                case NetMemProfilerState.EnterpriseLicensed:
                    if (licenseInfo.ActivationState != ActivationState.Activated)
                        this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowActivation, false);
                    else
                        this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowActivationInfo, false);
                    break;
            }

            ProfilerSettings.NotifyEditionChanged();
        }

        /// <summary>
        /// Example: Site with 3 gives "Site license for 3 sites", and exactly 1 uses the singular
        /// wording. Server returns only the count formatted as text. Any other type gives
        /// "(unknown)".
        /// </summary>
        internal static string GetLicenseTypeString(LicenseType type, int expectedActivations)
        {
            switch (type)
            {
                case LicenseType.Enterprise:
                    return "Enterprise license";
                case LicenseType.Site:
                    if (expectedActivations == 1)
                        return "Site license for 1 site";
                    else
                        return string.Format(ProfilerCultureInfo.CurrentCulture, "Site license for {0} sites", expectedActivations);
                case LicenseType.Training:
                    return "Training license";
                case LicenseType.Server:
                    return expectedActivations.ToString(ProfilerCultureInfo.CurrentCulture);
                default:
                    return "(unknown)";
            }
        }

        /// <summary>
        /// Training keys are never shown. A fixed masked text in two rows is returned instead.
        /// Other keys are split into chunks with Environment.NewLine breaks.
        /// </summary>
        internal static string FormatRegKey(LicenseType licenseType, string regKey)
        {
            if (licenseType == LicenseType.Training)
            {
                return "xxxxxxxx-xxxxxxxx-xxxxxxxx-xxxxxxxx-xxxxxxxx-\r\nxxxxxxxx-xxxxxxxx-xxxxxxxx-xxxxxxxx-xxxxxxxx";
            }
            else
            {
                return GaltaVan.Licensing.RegistrationTextHelper.FormatInChunks(regKey, 10, 2, 0, Environment.NewLine);
            }
        }

        /// <summary>
        /// UseShellExecute opens the address with the system's default handler. A Win32Exception,
        /// for example when no handler exists, is swallowed, so the call then does nothing.
        /// </summary>
        internal static void ShowLicenseManager()
        {
            ProcessStartInfo psi = new ProcessStartInfo(@"https://licenses.example/LicenseManager", "");
            psi.UseShellExecute = true;
            try
            {
                Process.Start(psi);
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        /// The refresh runs on the thread pool while WaitForOperation shows the progress window
        /// built in the constructor. The value returned is whatever the task wrote into the
        /// captured local.
        /// </summary>
        internal LicenseInfo UpdateLicenseInfo(bool noTrial)
        {
            LicenseInfo licenseInfo = null!;
            var task = Task.Run(() => { licenseInfo = LicenseService.UpdateLicenseInfo(noTrial); });
            this.updateCheckWaiter.WaitForOperation(new AsyncOp(task));
            return licenseInfo;
        }

        /// <summary>
        /// Refreshes the licence behind the progress dialog, then reads the registration state.
        /// </summary>
        internal override GaltaVan.Licensing.LicensingState RefreshRegState(bool noTrial)
        {
            // The refreshed LicenseInfo is discarded. Only the registration state read afterwards
            // is returned.
            this.UpdateLicenseInfo(noTrial);
            return NetMemLicensing.GetRegState(true);
        }

        /// <summary>
        /// Returns true only when the expiry dialog was shown. The caller uses that to hold back
        /// its update-finished callback. A subscription whose expiry message is suppressed returns
        /// false without a dialog.
        /// </summary>
        private bool ShowDialogForRegisteredClient(IDialogServices dialogServices, LicenseInfo licenseInfo, bool showInTaskbar)
        {
            if (licenseInfo.SubscriptionExpired && !licenseInfo.SuppressSubscriptionExpiryMessage)
            {
                this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowExpirationInfo, showInTaskbar);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs dialogs as a small state machine starting from the given task. lastWindowPos lets
        /// each window open where the previous one closed. The return value comes from the final
        /// license: true if the client is registered, or if evaluation time is left and the
        /// evaluation dialog was never cancelled.
        /// </summary>
        private bool ShowSubscriptionDialog(IDialogServices dialogServices, ActivationTask task, bool showInTaskbar)
        {
            Point? lastWindowPos = null;

            bool evaluationDeclined = false;
            while (task != ActivationTask.Exit)
            {
                ActivationTask current = task;
                // Resetting to Exit before each step means any branch that sets no next task ends
                // the loop.
                task = ActivationTask.Exit;
                switch (current)
                {
                    case ActivationTask.ShowEvaluationInfo:
                        {
                            EvaluationViewModel evalModel = EvaluationViewModel.Create();

                            // Cancelling sets evaluationDeclined, which makes the method return
                            // false unless the client is registered. Choosing an edition to
                            // evaluate sets it and ends the loop.
                            if (dialogServices.ShowDialog(evalModel) == true)
                            {
                                switch (evalModel.Selection)
                                {
                                    case EvaluationSelection.EnterRegistrationKey:
                                        task = ActivationTask.ActivateLicense;
                                        break;
                                    case EvaluationSelection.EvaluateEnterprise:
                                        LicenseService.SetEvaluationEdition(ProfilerEdition.Enterprise);
                                        break;
                                    case EvaluationSelection.EvaluateProfessional:
                                        LicenseService.SetEvaluationEdition(ProfilerEdition.Professional);
                                        break;
                                    case EvaluationSelection.EvaluateStandard:
                                        LicenseService.SetEvaluationEdition(ProfilerEdition.Standard);
                                        break;
                                }
                            }
                            else
                            {
                                evaluationDeclined = true;
                            }
                        }
                        break;
                    case ActivationTask.ActivateLicense:
                        {
                            RegKeyViewModel regKeyModel = RegKeyViewModel.Create();
                            // This window is shown through this.dialogServices, not the parameter.
                            // The presenter is created before the dialog opens and is not
                            // referenced again here.
                            Window window = new EnterRegKeyWindow() { DataContext = regKeyModel };
                            if (lastWindowPos != null)
                            {
                                window.WindowStartupLocation = WindowStartupLocation.Manual;
                                window.Left = lastWindowPos.Value.X;
                                window.Top = lastWindowPos.Value.Y;
                            }
                            window.ShowInTaskbar = showInTaskbar;
                            RegKeyPresenter regKeyPresenter = new RegKeyPresenter(regKeyModel, this.updateCheckWaiter);

                            if (this.dialogServices.ShowDialog(window) == true)
                            {
                                LicenseInfo licenseInfo = LicenseService.GetCurrentLicense();
                                // After an accepted key, a licensed edition moves to expiry info
                                // if its registration expired, or to activation if not yet
                                // activated. Otherwise the loop ends.
                                if (licenseInfo.State == NetMemProfilerState.EnterpriseLicensed ||
                                    licenseInfo.State == NetMemProfilerState.ProfessionalLicensed ||
                                    licenseInfo.State == NetMemProfilerState.StandardLicensed)
                                {
                                    if (licenseInfo.RegistrationExpired)
                                    {
                                        task = ActivationTask.ShowExpirationInfo;
                                    }
                                    else if (licenseInfo.ActivationState != ActivationState.Activated)
                                    {
                                        task = ActivationTask.ShowActivation;
                                    }
                                }
                            }

                            // The position is saved whether the dialog was accepted or cancelled.
                            lastWindowPos = new Point(window.Left, window.Top);
                        }
                        break;
                    case ActivationTask.ShowActivation:
                    case ActivationTask.ShowActivationInfo:
                        {
                            Window activationWindow;
                            ActivationBaseViewModel activationVM;
                            if (current == ActivationTask.ShowActivation)
                            {
                                activationWindow = new ActivationWindow();
                                activationVM = ActivationViewModel.Create();
                            }
                            else
                            {
                                activationVM = ActivationInfoViewModel.Create();
                                activationWindow = new ActivationInfoWindow();
                            }
                            if (lastWindowPos != null)
                            {
                                activationWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                                activationWindow.Left = lastWindowPos.Value.X;
                                activationWindow.Top = lastWindowPos.Value.Y;
                            }
                            activationWindow.ShowInTaskbar = showInTaskbar;
                            activationWindow.DataContext = activationVM;

                            // Init may settle Result without any UI. The window is shown, and its
                            // position saved, only while Result is still InProgress.
                            ActivationPresenter activationPresenter = new ActivationPresenter(activationVM, this.updateCheckWaiter, this, this.dialogServices);
                            activationPresenter.Init();

                            if (activationPresenter.Result == ActivationResult.InProgress)
                            {
                                this.dialogServices.ShowDialog(activationWindow);

                                lastWindowPos = new Point(activationWindow.Left, activationWindow.Top);
                            }
                            // Maps each presenter result to the next task. Results not listed end
                            // the loop.
                            switch (activationPresenter.Result)
                            {
                                case ActivationResult.ChangeKeyRequested:
                                    task = ActivationTask.ActivateLicense;
                                    break;
                                case ActivationResult.ChangeUserRequested:
                                    task = ActivationTask.ShowActivation;
                                    break;
                                case ActivationResult.UnregisterUserRequested:
                                    LicenseService.UnregisterUser();
                                    task = ActivationTask.ShowEvaluationInfo;
                                    break;
                                case ActivationResult.RenewRequested:
                                    task = ActivationTask.ShowExpirationInfo;
                                    break;
                                case ActivationResult.InvalidRegistrationKey:
                                    task = ActivationTask.ActivateLicense;
                                    // Refreshes the license behind the progress window before
                                    // returning to key entry.
                                    this.UpdateLicenseInfo(true);
                                    break;
                            }
                        }
                        break;
                    case ActivationTask.ShowExpirationInfo:
                        {
                            LicenseInfo licenseInfo = LicenseService.GetCurrentLicense();
                            Window? window = null;

                            // Window priority: an expired registration first, then an expired
                            // subscription, then a registered client who may renew. A client who
                            // is not registered goes straight to key entry.
                            if (licenseInfo.RegistrationExpired)
                            {
                                window = new LicenseExpiredWindow();
                            }
                            else if (licenseInfo.SubscriptionExpired)
                            {
                                window = new SubscriptionExpiredWindow();
                            }
                            else if (licenseInfo.ClientRegistered)
                            {
                                window = new RenewLicenseWindow();
                            }
                            else
                            {
                                task = ActivationTask.ActivateLicense;
                                // This break leaves only the switch, so the loop goes on with
                                // ActivateLicense and no window is shown.
                                break;
                            }

                            if (lastWindowPos != null)
                            {
                                window.WindowStartupLocation = WindowStartupLocation.Manual;
                                window.Left = lastWindowPos.Value.X;
                                window.Top = lastWindowPos.Value.Y;
                            }
                            window.ShowInTaskbar = showInTaskbar;
                            RenewLicenseViewModel renewModel = RenewLicenseViewModel.Create();
                            window.DataContext = renewModel;
                            RenewLicensePresenter renewPresenter = new RenewLicensePresenter(renewModel, this.updateCheckWaiter, this);

                            // The selection is acted on only when the window returns true. A
                            // cancelled window ends the loop with its position saved.
                            if (this.dialogServices.ShowDialog(window) == true)
                            {
                                switch (renewModel.Selection)
                                {
                                    // These three selections end the loop with no further step.
                                    case RenewSelection.NeedExtensionLetter:
                                    case RenewSelection.PendingPurchase:
                                    case RenewSelection.EnterConfirmationId:
                                        break;
                                    case RenewSelection.EnterRegistrationKey:
                                        task = ActivationTask.ActivateLicense;
                                        break;
                                    default:
                                        // Re-reads the license, because the renew presenter may
                                        // have changed it.
                                        licenseInfo = LicenseService.GetCurrentLicense();
                                        if (licenseInfo.ClientRegistered)
                                        {
                                            // Choosing no renewal without asking to be reminded
                                            // later turns off future expired-subscription
                                            // messages.
                                            if (licenseInfo.SubscriptionExpired && renewModel.Selection == RenewSelection.NoRenewal && !renewModel.RemindLater)
                                            {
                                                LicenseService.DisableSubscriptionExpiryMessage();
                                            }
                                            if (licenseInfo.ActivationState != ActivationState.Activated)
                                            {
                                                task = ActivationTask.ShowActivation;
                                            }
                                        }
                                        else
                                        {
                                            // A client still not registered loops back to this
                                            // same step, which then goes on to key entry.
                                            task = ActivationTask.ShowExpirationInfo;
                                        }

                                        break;
                                }
                            }
                            lastWindowPos = new Point(window.Left, window.Top);
                        }
                        break;
                    // Reached only for a task value with no case above. It ends the loop.
                    default:
                        Debug.Assert(false);
                        task = ActivationTask.Exit;
                        break;
                }
            }

            // Reads the license after the loop so the result reflects every change made in the
            // dialogs.
            LicenseInfo currentLicenseInfo = LicenseService.GetCurrentLicense();
            return currentLicenseInfo.ClientRegistered || (currentLicenseInfo.EvalTimeLeft && !evaluationDeclined);
        }

        /// <summary>
        /// Chooses the first dialog from the license. noTrial is passed on as showInTaskbar.
        /// initialActivationFeedback marks cases that opened or may have opened a dialog.
        /// updateCheckFinished is called only when the outcome is a success and no such dialog was
        /// involved.
        /// </summary>
        private bool HandleLicenseState(IDialogServices dialogServices, bool noTrial, bool noSubscriptionCheck, LicenseInfo licenseInfo,
            bool hadSubscriptionError, UpdateCheckFinishedCallback updateCheckFinished)
        {
            bool initialActivationFeedback = false;

            bool success;
            // Expired and revoked registrations are checked before the edition state, so either
            // one opens a dialog whatever the State says.
            if (licenseInfo.RegistrationExpired)
            {
                success = this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowExpirationInfo, noTrial);
                initialActivationFeedback = true;
            }
            else if (licenseInfo.RegistrationRevoked)
            {
                success = this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowEvaluationInfo, noTrial);
                initialActivationFeedback = true;
            }
            else
            {
                switch (licenseInfo.State)
                {
                    case NetMemProfilerState.TrialLicense:
                    case NetMemProfilerState.UnregisteredLicense:
                    case NetMemProfilerState.ExpiredLicense:
                    case NetMemProfilerState.RevokedLicense:
                        success = this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowEvaluationInfo, noTrial);
                        // An expired license counts as feedback, but a trial or unregistered
                        // license does not, so a successful trial can still trigger the callback.
                        initialActivationFeedback = licenseInfo.State == NetMemProfilerState.ExpiredLicense;
                        break;
                    case NetMemProfilerState.ProfessionalLicensed:
                    case NetMemProfilerState.StandardLicensed:
                    case NetMemProfilerState.EnterpriseLicensed:
                        // With noSubscriptionCheck set, an unactivated licensed edition is treated
                        // as valid and gets no activation dialog.
                        if (licenseInfo.ActivationState != ActivationState.Activated && !noSubscriptionCheck)
                        {
                            success = this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowActivation, noTrial);
                            initialActivationFeedback = true;
                        }
                        else
                        {
                            // Shows the expiry notice only when EnsureLicenseValid flagged it
                            // under the seven-day throttle.
                            if (licenseInfo.SubscriptionExpired && hadSubscriptionError)
                                initialActivationFeedback = this.ShowDialogForRegisteredClient(dialogServices, licenseInfo, noTrial);
                            success = true;
                        }
                        break;
                    default:
                        success = this.ShowSubscriptionDialog(dialogServices, ActivationTask.ShowEvaluationInfo, noTrial);
                        initialActivationFeedback = true;
                        break;
                }
            }

            // Listeners are told the edition may have changed on every path, before the callback
            // runs.
            ProfilerSettings.NotifyEditionChanged();
            
            if (success && !initialActivationFeedback)
                updateCheckFinished();

            return success;
        }

        /// <summary>
        /// Steps of the dialog loop. Exit ends it, and each other value names the window shown
        /// next.
        /// </summary>
        private enum ActivationTask
        {
            Exit = 0,
            ShowEvaluationInfo = 1,
            ActivateLicense = 2,
            ShowActivation = 3,
            ShowActivationInfo = 4,
            ShowExpirationInfo = 5,
        }

        /// <summary>
        /// None means no refresh. Wait means a blocking refresh behind the progress window.
        /// Background means a refresh whose result is handled later on the UI thread.
        /// </summary>
        private enum LicenseUpdate
        {
            None = 0,
            Wait = 1,
            Background = 2,
        }
    }
}
