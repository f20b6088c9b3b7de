/*
 * Drives a subscription renewal dialog: it reads the current licensing state, decides which
 * purchase option to offer and preselect, and carries out whichever option is selected when the
 * view's Next command runs. The constructor fills the view model and wires its command and
 * property-change handler, and UppdateExpiration chooses between renewal and upgrade from the
 * stored expiration date. Purchase options open a checkout page in the browser. The extension-key
 * option registers the key on a background task, with one prompt-driven retry path that turns off
 * license-count matching. After a key is added or a page is opened, the refreshed state goes
 * through ReportExtension, which tells the user whether the expiration moved later and stores the
 * new date.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Licensing;
using GaltaVan.NetMemProfiler.Licensing.ViewModels;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.Profiler;
using GaltaVan.Threading;
using NetMemProfilerBase.Licensing;
using Debug = System.Diagnostics.Debug;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Presenter bound to one RenewLicenseViewModel; it holds no UI itself and talks to the user
    /// only through the view's MessageBoxService.
    /// </summary>
    class RenewLicensePresenter
    {
        /// <summary>
        /// Age threshold for an expired subscription: one that expired 600 days ago is past it and
        /// gets the upgrade option, while one that expired 100 days ago still gets renewal.
        /// </summary>
        const int UpgradeLimitDays = 585;
        RenewLicenseViewModel m_view;
        IAsyncOpWaiter m_opWaiter;
        /// <summary>
        /// Last known expiration date; null compares false against any date, so a missing date
        /// always lands in the renewal branch of UppdateExpiration.
        /// </summary>
        DateTime? m_currExpiration;

        readonly LicensingHelper licensingHelper;
        /// <summary>
        /// Set by the first non-empty extension key so the auto-selection in View_PropertyChanged
        /// happens only once.
        /// </summary>
        private bool anyExtensionKeyEntered;
        
        internal RenewLicensePresenter(RenewLicenseViewModel view, IAsyncOpWaiter opWaiter, LicensingHelper licensingHelper)
        {
            this.licensingHelper = licensingHelper;
            m_view = view;
            m_opWaiter = opWaiter;

            // m_currExpiration must be filled before UppdateExpiration runs, because that method
            // decides from the field rather than from its argument.
            LicensingState regStatus = NetMemLicensing.GetRegState();
            m_currExpiration = regStatus.ExpirationDate;
            Version currentVersion = LicensingRegistry.DefaultData.CurrentVersion;
            bool evaluationExpired = regStatus.EvaluationVersion < currentVersion;
            // Evaluation is offered when the evaluated version is older than the current one, or
            // when the type is XJ.Q with usage days remaining.
            view.EnableEvaluation = evaluationExpired || (regStatus.EvaluationType == XJ.Q && regStatus.UsageDaysLeft > 0);
            view.EnableEnterExtension = NetMemLicensing.LicenseRenewal;

            UppdateExpiration(regStatus);
            
            // The handler is attached after UppdateExpiration, and it reacts only to ExtensionKey
            // changes, so the initial Selection set above does not trigger it.
            view.NextCommand = new DelegateCommand(Next);
            view.PropertyChanged += this.View_PropertyChanged;
        }

        private void View_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RenewLicenseViewModel.ExtensionKey))
            {
                // Typing a key switches the choice to EnterExtension only the first time; later
                // edits leave any option the user picks afterwards alone.
                if (!anyExtensionKeyEntered)
                {
                    if (!string.IsNullOrEmpty(m_view.ExtensionKey))
                    {
                        anyExtensionKeyEntered = true;
                        m_view.Selection = ViewModels.RenewSelection.EnterExtension;
                    }
                }
            }
        }

        private void UppdateExpiration(LicensingState regStatus )
        {
            m_view.ExpirationDate = regStatus.ExpirationDate;

            // Example: expired 600 days ago → renewal hidden, upgrade shown, and a None or
            // PurchaseRenewal selection becomes PurchaseUpgrade; other selections such as
            // evaluation or key entry are kept.
            if (m_currExpiration < (DateTime.Now - TimeSpan.FromDays(UpgradeLimitDays)))
            {
                m_view.IncludePurchaseRenewal = false;
                m_view.IncludePurchaseUpgrade = true;
                if (m_view.Selection == ViewModels.RenewSelection.None
                    || m_view.Selection == ViewModels.RenewSelection.PurchaseRenewal)
                {
                    m_view.Selection = ViewModels.RenewSelection.PurchaseUpgrade;
                }
            }
            else
            {
                m_view.IncludePurchaseRenewal = true;
                m_view.IncludePurchaseUpgrade = false;
                // Only a None or PurchaseUpgrade selection is replaced, so the two-year flag is
                // not set when the user already chose something else.
                if (m_view.Selection == ViewModels.RenewSelection.None
                    || m_view.Selection == ViewModels.RenewSelection.PurchaseUpgrade)
                {
                    // Auto select two year option if the subscription expired more than three months ago
                    if (m_currExpiration < (DateTime.Now - TimeSpan.FromDays(30 * 3)))
                    {
                        m_view.PurchaseTwoYearRenewal = true;
                    }

                    m_view.Selection = ViewModels.RenewSelection.PurchaseRenewal;
                }
            }
        }

        /// <summary>
        /// Every branch closes the dialog except EnterExtension, which leaves it open when adding
        /// the key fails so the user can correct it.
        /// </summary>
        void Next()
        {
            switch (m_view.Selection)
            {
                case ViewModels.RenewSelection.PurchaseRenewal:
                    OpenRenewalPage(m_view.PurchaseTwoYearRenewal);
                    m_view.DialogResult = true;
                    break;
                case ViewModels.RenewSelection.PurchaseUpgrade:
                    OpenUpgradePage();
                    m_view.DialogResult = true;
                    break;
                case ViewModels.RenewSelection.EnterExtension:
                    if (AddExtensionKey())
                        m_view.DialogResult = true;
                    break;
                // The three evaluation cases differ only in the edition written to the license
                // cookie before re-registering.
                case ViewModels.RenewSelection.EvaluateEnterprise:
                    NetMemLicensing.SetLicenseCookie(ProfilerEdition.Enterprise);
                    NetMemLicensing.ReRegister();
                    m_view.DialogResult = true;
                    break;
                case ViewModels.RenewSelection.EvaluateProfessional:
                    NetMemLicensing.SetLicenseCookie(ProfilerEdition.Professional);
                    NetMemLicensing.ReRegister();
                    m_view.DialogResult = true;
                    break;
                case ViewModels.RenewSelection.EvaluateStandard:
                    NetMemLicensing.SetLicenseCookie(ProfilerEdition.Standard);
                    NetMemLicensing.ReRegister();
                    m_view.DialogResult = true;
                    break;
                case ViewModels.RenewSelection.EnterRegistrationKey:
                    m_view.DialogResult = true;
                    break;
                default:
                    Debug.Fail("Unknown SelectionItem: " + m_view.Selection);
                    m_view.DialogResult = true;
                    break;
            }
        }

        private bool AddExtensionKey()
        {
            // Starts strict; it is cleared only after the user agrees to apply a renewal whose
            // license count differs.
            bool matchLicenses = true;

            while( true)
            {
                // State is read again on each pass so a retry uses the current registration name
                // and key.
                LicensingState regStatus = NetMemLicensing.GetRegState();
                LicensePackInfo newLicenseInfo = null;

                var task = Task.Run(() => newLicenseInfo = NetMemLicensing.RegisterLicenseExtension(
                    regStatus.RegistrationName,
                    regStatus.RegistrationKey,
                    m_view.ExtensionKey,
                    matchLicenses));

                // The registration call runs off the calling thread; the waiter is given the task,
                // and its status is inspected afterwards.
                m_opWaiter.WaitForOperation(new AsyncOp(task));

                // Only RanToCompletion counts as success; faulted, cancelled or unfinished tasks
                // fall through to the error handling below.
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    // The argument true requests fresh state so ReportExtension compares against
                    // the date the extension produced.
                    regStatus = NetMemLicensing.GetRegState(true);
                    return ReportExtension(regStatus);
                }

                Exception ex = ExceptionManager.GetTaskException(task.Exception);

                // A count mismatch is the single recoverable error: the user is asked, and on
                // agreement the loop repeats with matchLicenses false.
                if (ex is LicensingException licenseEx
                    && licenseEx.ErrorCode == LicensingErrorCode.ExtensionLicenseCountMismatch)
                {
                    // Ask to proceed
                    string message = "License count of renewal does not match the number of registered licenses. Do you want to apply the renewal anyway?\r\n\r\nTo split or combine licenses, contact licensing@vendor.example.";
                    // When MessageBoxService is null the result is not No, so the code takes the
                    // retry path without asking.
                    if (m_view.MessageBoxService?.ShowMessage(message, ".NET Memory Profiler Licensing Error",
                            MessageButton.YesNo, MessageIcon.Warning) == MessageResult.No)
                            return false;
                    else
                        matchLicenses = false;

                    // Retry
                    continue;
                }

                // Other failures end the attempt with one error box and false, which keeps the
                // dialog open in Next.
                if (ex != null)
                {
                    this.ShowError(string.Format("Failed to add subscription renewal key. {0}", ex.Message));
                }
                else
                {
                    this.ShowError("Failed to add subscription renewal key.");
                }

                return false;
            }

        }

        /// <summary>
        /// Returns true only when the expiration moved later and the registration is no longer
        /// expired; every other outcome shows a message and returns false.
        /// </summary>
        private bool ReportExtension(LicensingState regStatus )
        {
            // Runs before m_currExpiration is replaced, so the option choice here still uses the
            // previous expiration date.
            UppdateExpiration(regStatus);

            DateTime? oldExpirationDate = this.m_currExpiration;
            this.m_currExpiration = regStatus.ExpirationDate;

            // A lifted comparison: a null new date never counts as renewed, while a null old date
            // with any new date does.
            if (regStatus.ExpirationDate != null && (oldExpirationDate == null || regStatus.ExpirationDate > oldExpirationDate) )
            {
                // Extended but still expired: the user is told another renewal is needed and false
                // is returned.
                if (regStatus.RegistrationExpired)
                {
                    this.ShowMessage(string.Format("Support and upgrades subscription for {0} has been successfully renewed to {1:MMM d, yyyy}, but the subscription has still expired.\r\nTo continue to user .NET Memory Profiler, you will need to purchase an additional renewal.", LicensingHelper.ProductName, regStatus.ExpirationDate));
                }
                else
                {
                    this.ShowMessage(string.Format("Support and upgrades subscription for {0} has been successfully renewed to {1:MMM d, yyyy}", LicensingHelper.ProductName, regStatus.ExpirationDate));
                    return true;
                }
            }
            else
            {
                this.ShowMessage(string.Format("Support and upgrades subscription for {0} has not been renewed. Please wait for the order process to finish and select \"Help->View license information\" to try again.", LicensingHelper.ProductName, regStatus.ExpirationDate));
            }

            return false;
        }

        /// <summary>
        /// Warning box with only an OK button, used for failed key registration.
        /// </summary>
        void ShowError(string error)
        {
            m_view.MessageBoxService.ShowMessage(error, ".NET Memory Profiler Licensing Error",
                MessageButton.OK,
                MessageIcon.Warning);
        }


        /// <summary>
        /// Information box with only an OK button, used for confirmations and status.
        /// </summary>
        void ShowMessage(string msg)
        {
            m_view.MessageBoxService.ShowMessage(msg, ".NET Memory Profiler Licensing",
                MessageButton.OK,
                MessageIcon.Information);
        }


        /// <summary>
        /// Picks a product id from the two-year flag and State; states other than HJ.D, HJ.P and
        /// HJ.K return false without opening anything.
        /// </summary>
        bool OpenRenewalPage(bool twoYear)
        {
            LicensingState regStatus = NetMemLicensing.GetRegState();
            uint productId;
            if( twoYear)
            {
                if( regStatus.State == HJ.D )
                    productId = 4642337;
                else if( regStatus.State == HJ.P )
                    productId = 4642339;
                else if (regStatus.State == HJ.K)
                    productId = 4642340;
                else
                    return false;
            }
            else
            {
                if (regStatus.State == HJ.D)
                    productId = 4641072;
                else if (regStatus.State == HJ.P)
                    productId = 4543407;
                else if( regStatus.State == HJ.K )
                    productId = 4538032;
                else
                    return false;
            }

            // Only single licenses can be ordered this way; other types get a contact message and
            // false.
            if( regStatus.LicenseType != FJ.Single )
            {
                this.ShowMessage("It is not possible to automatically renew site and enterprise licenses, please contact GaltaVan Software AB at sales@vendor.example to renew the subscription.");
                return false;
            }

            // Invariant culture keeps the id and quantity free of culture-specific digit grouping;
            // the registration key is broken into chunks, prefixed with a line break and
            // URL-escaped into the REF parameter.
            ProcessStartInfo info = new ProcessStartInfo(string.Format(CultureInfo.InvariantCulture,
                "https://secure.avangate.com/order/checkout.php?PRODS={0}&QTY={1}&CART=1@LANG=en&REF={2}",
                productId, regStatus.Quantity, Uri.EscapeDataString("\r\n"+RegistrationTextHelper.FormatInChunks(regStatus.RegistrationKey, 10, 2, 0, Environment.NewLine))), "");

            // Needed for a URL to be opened by the shell's default handler rather than run as an
            // executable.
            info.UseShellExecute = true;
            try
            {
                Process.Start(info);
                this.ShowMessage("The online order page has been opened in your Web browser. When the order is finished, the subscription will be automatically renewed.");
            }
            catch (Exception ex)
            {
                // Non-fatal start failures are swallowed, so the confirmation is skipped but the
                // state is still refreshed and reported.
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }

            // Uses the helper's refresh rather than NetMemLicensing.GetRegState, then reports
            // whether the expiration has already moved.
            regStatus = licensingHelper.RefreshRegState(true);
            return ReportExtension(regStatus);
        }

        /// <summary>
        /// Same flow as OpenRenewalPage but with one product id per State and no two-year choice.
        /// </summary>
        bool OpenUpgradePage()
        {
            LicensingState regStatus = NetMemLicensing.GetRegState();
            uint productId;
            if (regStatus.State == HJ.D)
                productId = 4641069;
            else if (regStatus.State == HJ.P)
                productId = 4541264;
            else if (regStatus.State == HJ.K)
                productId = 4543713;
            else
                return false;

            // Site and enterprise license types stop here with the same contact message.
            if (regStatus.LicenseType != FJ.Single)
            {
                this.ShowMessage("It is not possible to automatically renew site and enterprise licenses, please contact GaltaVan Software AB at sales@vendor.example to renew the subscription.");
                return false;
            }

            ProcessStartInfo info = new ProcessStartInfo(string.Format(CultureInfo.InvariantCulture,
                "https://secure.avangate.com/order/checkout.php?PRODS={0}&QTY={1}&CART=1@LANG=en&REF={2}",
                productId, regStatus.Quantity, Uri.EscapeDataString("\r\n" + RegistrationTextHelper.FormatInChunks(regStatus.RegistrationKey, 10, 2, 0, Environment.NewLine))), "");

            info.UseShellExecute = true;
            try
            {
                Process.Start(info);
                this.ShowMessage("The online order page has been opened in your Web browser. When the order is finished, the subscription will be automatically renewed.");
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }

            // As in OpenRenewalPage, the result reflects only the state right after the page is
            // opened.
            regStatus = licensingHelper.RefreshRegState(true);
            return ReportExtension(regStatus);
        }

    }
}
