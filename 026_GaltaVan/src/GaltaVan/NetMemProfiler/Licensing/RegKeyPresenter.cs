/*
 * Runs a registration-key dialog. It listens to property changes on the view model, asks
 * RegistrationUtil to judge the entered name and key together with any collected upgrade keys, and
 * turns the answer into error text and enabled or visible flags on the view. Previous-version keys
 * the user adds build up in m_upgradeKeys, which is cleared whenever the main name or key changes
 * and rebuilt from the service's answer in AddUpgradeKey. Calls that may reach the online license
 * service run on a worker task while m_opWaiter waits, and their results are read only after that
 * wait returns.
 */
using DevExpress.Mvvm;
using GaltaVan.Licensing;
using GaltaVan.NetMemProfiler.Licensing.ViewModels;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Owns no UI of its own; it reads inputs from and writes state to the RegKeyViewModel it is
    /// given, and wires that model's commands in the constructor.
    /// </summary>
    class RegKeyPresenter
    {
        private readonly RegKeyViewModel m_view;
        private readonly IAsyncOpWaiter m_opWaiter;
        /// <summary>
        /// Previous-version keys that are sent along with every key query and with the final
        /// submission; the order of entries is the order they were accepted.
        /// </summary>
        private List<FullRegistrationKey> m_upgradeKeys = new List<FullRegistrationKey>();

        internal RegKeyPresenter(RegKeyViewModel view, IAsyncOpWaiter opWaiter)
        {
            m_view = view;
            m_opWaiter = opWaiter;

            // After subscribing, an offline evaluation (false) sets the initial flags and error
            // text from whatever the view already holds, without contacting the license service.
            view.PropertyChanged += ViewModel_PropertyChanged;

            UpdateRegistrationUI(false);

            // The Add command passes true so a message confirms when all required upgrade licenses
            // are present; Next calls AddUpgradeKey with false and stays silent in that case.
            view.AddUpgradeKeyCommand = new DelegateCommand(() => AddUpgradeKey(true));

            view.NextCommand = new DelegateCommand(Next);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Edits to the main name or key reset the upgrade keys and re-evaluate, while edits to
            // the upgrade fields only refresh offline, which keeps EnableAddUpgradeKey and
            // EnableNext in step with whether both upgrade fields are filled.
            switch (e.PropertyName)
            {
                case nameof(RegKeyViewModel.RegName):
                case nameof(RegKeyViewModel.RegKey):
                    OnKeyChanged();
                    break;
                case nameof(RegKeyViewModel.UpgradeRegName):
                case nameof(RegKeyViewModel.UpgradeRegKey):
                    UpdateRegistrationUI(false);
                    break;
            }
        }

        private void Next()
        {
            // An upgrade key that was typed but not yet added is added first; if AddUpgradeKey
            // reports that licenses are still missing or a key was rejected, nothing is submitted
            // and the dialog stays open.
            if (!string.IsNullOrEmpty(m_view.UpgradeRegName) && !string.IsNullOrEmpty(m_view.UpgradeRegKey))
            {
                if (!AddUpgradeKey(false))
                    return;
            }

            RegistrationKeyResult status = RegistrationKeyResult.Other;
            // status is assigned on the worker task and read only after WaitForOperation returns;
            // if it is never assigned, Other falls through to the default branch.
            var task = Task.Run(() =>
                { status = RegistrationUtil.SubmitRegistrationKey(new FullRegistrationKey { Name = m_view.RegName, Key = m_view.RegKey }, m_upgradeKeys.ToArray()); });
            m_opWaiter.WaitForOperation(new AsyncOp(task));

            // Read after the submission so that an extended evaluation's new expiration date is
            // the one shown in the message.
            LicensingState regInfo = RegistrationUtil.GetRegistrationService();

            switch (status)
            {
                case RegistrationKeyResult.Success:
                    m_view.DialogResult = true;
                    break;
                case RegistrationKeyResult.EvaluationExtended:
                    ShowMessage($".NET Memory Profiler evaluation has been extended until {regInfo.EvaluationExpirationDate:MMM d, yyyy}.");
                    m_view.DialogResult = true;
                    break;
                case RegistrationKeyResult.EvaluationExtensionIgnored:
                    // Chooses between two explanations: one for an evaluation still running or
                    // state HJ.J, one for a registered license.
                    if (regInfo.IsEvaluating || regInfo.State == HJ.J)
                    {
                        ShowMessage($".NET Memory Profiler evaluation extension ignored, since the extension is shorter than the current evaluation.");
                    }
                    else
                    {
                        ShowMessage(".NET Memory Profiler evaluation extension ignored, since you are already using a registered license of .NET Memory Profiler Enterprise.");
                    }
                    m_view.DialogResult = true;
                    break;
                // Both keep the dialog open and refresh in service mode so the upgrade fields and
                // the matching error become visible.
                case RegistrationKeyResult.RequiresUpgrade:
                case RegistrationKeyResult.UpgradeServiceUnavailable:
                    ShowMessage("You must enter registration name and registration key for the previous version/edition to finish the upgrade.");
                    UpdateRegistrationUI(true);
                    break;
                default:
                    // Update UI with error 
                    UpdateRegistrationUI(true);
                    break;
            }
        }

        private bool AddUpgradeKey(bool showSuccess)
        {
            var regName = m_view.UpgradeRegName;
            string regKey = m_view.UpgradeRegKey;

            // Both upgrade fields are required; on failure m_upgradeKeys is left untouched and
            // false is returned.
            if (regName.Length == 0 || regKey.Length == 0)
            {
                ShowUpgradeKeyError("You must enter both a registration name and a registration key.");
                return false;
            }

            // The new key is appended to those already accepted, so the service judges all
            // candidates together in one query.
            m_upgradeKeys.Add(new FullRegistrationKey { Name = regName, Key = regKey });

            RegistrationKeyInfo keyInfo = null;
            var task = Task.Run(() =>
                keyInfo = RegistrationUtil.GetRegistrationKeyInfo(
                    new FullRegistrationKey { Name = m_view.RegName, Key = m_view.RegKey },
                    m_upgradeKeys.ToArray(), true));
            m_opWaiter.WaitForOperation(new AsyncOp(task));

            // On RequiresUpgrade the list is rebuilt from the service's verdict on each key: only
            // Success entries are kept, so rejected keys drop out, and error ends up holding the
            // message for the last rejected key in UpdateKeys order.
            if (keyInfo.Result == RegistrationKeyResult.RequiresUpgrade)
            {
                m_upgradeKeys.Clear();
                string error = null;
                int addedKeys = 0;
                foreach (var key in keyInfo.UpdateKeys)
                {
                    switch (key.Result)
                    {
                        case UpgradeResult.Success:
                            m_upgradeKeys.Add(new FullRegistrationKey
                            {
                                Name = key.RegistrationName,
                                Key = key.RegistrationKey 
                            });

                            // addedKeys holds the UsedLicensesCount of the last Success entry seen
                            // in UpdateKeys.
                            addedKeys = key.UsedLicensesCount;
                            break;
                        case UpgradeResult.AlreadyUpgraded:
                            error = string.Format("The licenses for registration name '{0}' has already been upgraded.",
                                key.RegistrationName, key.RegistrationKey);
                            break;
                        case UpgradeResult.InvalidKey:
                            error = string.Format("Registration name and key '{0}' ({1}) is not valid.",
                                key.RegistrationName, key.RegistrationKey);
                            break;
                        case UpgradeResult.MismatchedLicenseCount:
                            error = string.Format("License count for '{0}' does not match the required number of licenses. Please use the online license manager at https://licensing.example/LicenseManager, or contact GaltaVan Software AB at licensing@licensing.example for more information.",
                                key.RegistrationName, key.RegistrationKey);
                            break;
                        case UpgradeResult.MismatchedProduct:
                            error = string.Format("The registration key for '{0}' is not for the correct product.",
                                key.RegistrationName, key.RegistrationKey);
                            break;
                        case UpgradeResult.InvalidVersion:
                            error = string.Format("The upgrades subscription for the licenses with registration name '{0}' has expired.",
                                key.RegistrationName, key.RegistrationKey);
                            break;
                    }
                }

                // When any key was rejected the upgrade fields keep their text so the user can
                // correct it.
                if (!string.IsNullOrEmpty(error))
                {
                    ShowUpgradeKeyError(error);
                }
                else
                {
                    var requiredKeys = keyInfo.RequiredUpdateLicensesCount;
                    if (requiredKeys > 0)
                    {
                        string msg;
                        // Picks singular or plural wording; placeholder {0} is addedKeys and {1}
                        // is requiredKeys. For example, addedKeys 2 and requiredKeys 3 give "You
                        // have added 2 licenses to upgrade. 3 more licenses are needed for the
                        // upgrade."
                        if (requiredKeys == 1 && addedKeys == 1)
                            msg = "You have added 1 license to upgrade. 1 more license is needed for the upgrade.";
                        else if (requiredKeys == 1)
                            msg = "You have added {0} licenses to upgrade. 1 more license is needed for the upgrade.";
                        else if (addedKeys == 1)
                            msg = "You have added 1 license to upgrade. {1} more licenses are needed for the upgrade.";
                        else
                            msg = "You have added {0} licenses to upgrade. {1} more licenses are needed for the upgrade.";

                        ShowMessage(string.Format(
                            ProfilerCultureInfo.CurrentCulture,
                            msg, addedKeys, requiredKeys));
                    }
                    else
                    {
                        if (showSuccess)
                        {

                            string msg;
                            if (addedKeys == 1)
                                msg = "You have added 1 license to upgrade. All required upgrade licenses have been added.";
                            else
                                msg = "You have added {0} licenses to upgrade. All required upgrade licenses have been added.";

                            ShowMessage(string.Format(
                                ProfilerCultureInfo.CurrentCulture,
                                msg, addedKeys));
                        }
                    }

                    // Clearing the fields raises PropertyChanged, so the handler also runs an
                    // offline refresh before the service-mode refresh below.
                    m_view.UpgradeRegName = "";
                    m_view.UpgradeRegKey = "";
                }
            }

            // Refreshes in service mode with the answer already fetched; the return value is true
            // only when no further upgrade licenses are required, which is what Next checks.
            UpdateRegistrationUI(keyInfo, true);
            return keyInfo.RequiredUpdateLicensesCount == 0;
        }

        private void OnKeyChanged()
        {
            // A new main key makes previously collected upgrade keys meaningless, so they are
            // dropped before evaluating.
            m_upgradeKeys.Clear();
            // The first check is offline and uses the normalized key text, so no service call
            // happens unless the key looks like an upgrade key.
            RegistrationKeyInfo keyInfo =
                RegistrationUtil.GetRegistrationKeyInfo(
                    new FullRegistrationKey { Name = m_view.RegName, Key = RegistrationTextHelper.Normalize(m_view.RegKey) },
                    m_upgradeKeys.ToArray(), false);

            if (keyInfo.RequiredUpdateLicensesCount > 0)
            {
                // We can't yet be sure that an upgrade key is needed, since the
                // volume of the upgrade key cannot be determined until the license service
                // has been queried. 
                if (RegistrationUtil.LicenseServiceAvailablilityKnown)
                {
                    // Repeats the check against the license service, blocking on m_opWaiter until
                    // the answer arrives.
                    var task = Task.Run(
                        () => keyInfo = RegistrationUtil.GetRegistrationKeyInfo(
                            new FullRegistrationKey { Name = m_view.RegName, Key = m_view.RegKey },
                            m_upgradeKeys.ToArray(), true));
                    m_opWaiter.WaitForOperation(new AsyncOp(task));
                }
                else
                {
                    // Assume that the online service is unavailable to be able to show the upgrade key UI.
                    if (keyInfo.Result == RegistrationKeyResult.RequiresUpgrade)
                        keyInfo.Result = RegistrationKeyResult.UpgradeServiceUnavailable;
                }
            }

            // Refreshed with useLicenseService false, so errors that appear only in service mode
            // are not shown while the user is still typing.
            UpdateRegistrationUI(keyInfo, false);
        }

        private void ShowUpgradeKeyError(string error)
        {
            // If the view has no MessageBoxService, the error is dropped and the caller continues
            // as if it had been shown.
            var dialogService = m_view.MessageBoxService;

            if (dialogService == null)
                return;

            dialogService.ShowMessage(error, ".NET Memory Profiler Registration Error", MessageButton.OK, MessageIcon.Warning);
        }

        private void ShowMessage(string msg)
        {
            var dialogService = m_view.MessageBoxService;

            if (dialogService == null)
                return;

            dialogService.ShowMessage(msg, ".NET Memory Profiler Registration", MessageButton.OK, MessageIcon.Information);
        }

        /// <summary>
        /// Evaluates the current name, key and collected upgrade keys, then applies the result
        /// through the overload below.
        /// </summary>
        private void UpdateRegistrationUI(bool useLicenseService)
        {
            RegistrationKeyInfo keyInfo =
                RegistrationUtil.GetRegistrationKeyInfo(
                    new FullRegistrationKey { Name = m_view.RegName, Key = m_view.RegKey },
                    m_upgradeKeys.ToArray(), useLicenseService);

            UpdateRegistrationUI(keyInfo, useLicenseService);
        }

        /// <summary>
        /// All three flags start false on each call and are written together at the end, so a
        /// branch that does not set a flag leaves that control hidden or disabled.
        /// </summary>
        private void UpdateRegistrationUI(RegistrationKeyInfo keyInfo, bool useLicenseService)
        {
            bool upgradeVisible = false;
            bool enableNext = false;
            bool enableAddUpgradeKey = false;

            switch (keyInfo.Result)
            {
                case RegistrationKeyResult.Success:
                    enableNext = true;
                    m_view.RegKeyError = "";
                    break;
                case RegistrationKeyResult.RequiresUpgrade:
                    // A zero or negative remaining count means enough upgrade licenses have been
                    // collected, so Next is allowed.
                    if (keyInfo.RequiredUpdateLicensesCount <= 0)
                    {
                        m_view.RegKeyError = "";
                        enableNext = true;
                    }
                    else
                    {
                        m_view.RegKeyError = "The entered registration key is an upgrade key, please enter registration information for the previous version below:";
                        upgradeVisible = true;
                        enableAddUpgradeKey = !string.IsNullOrEmpty(m_view.UpgradeRegName) && !string.IsNullOrEmpty(m_view.UpgradeRegKey);
                        // Next is enabled only when both upgrade fields are filled, because Next
                        // then adds that key before submitting.
                        enableNext = enableAddUpgradeKey;
                    }
                    // Shows licenses already covered out of the total; with LicensesCount 5 and
                    // RequiredUpdateLicensesCount 2 the label reads "3 (of 5)".
                    m_view.UpdatedLicensesLabel = string.Format(
                        ProfilerCultureInfo.CurrentCulture,
                        "{0} (of {1})", keyInfo.LicensesCount - keyInfo.RequiredUpdateLicensesCount, keyInfo.LicensesCount);
                    break;
                case RegistrationKeyResult.ServiceUnavailable:
                    // An offline evaluation cannot validate the short code, so Next stays
                    // available; only a service-mode check reports the failure.
                    if (useLicenseService)
                    {
                        m_view.RegKeyError = "Failed to validate short license code since the online license manager cannot be reached.";
                    }
                    else
                    {
                        enableNext = true;
                        m_view.RegKeyError = "";
                    }
                    break;
                case RegistrationKeyResult.UpgradeServiceUnavailable:
                    m_view.RegKeyError = "The entered registration key is an upgrade key, but the license manager cannot be reached. To upgrade the license, please use the online license manager at https://licensing.example/LicenseManager, or contact GaltaVan Software AB at licensing@licensing.example.";
                    break;
                case RegistrationKeyResult.LicenseRevoked:
                    m_view.RegKeyError = "The registration key is not valid, please contact GaltaVan Software at licensing@licensing.example for more information.";
                    break;
                case RegistrationKeyResult.RegistrationNameMismatch:
                    // Without the service the existing RegKeyError text is left unchanged and Next
                    // stays disabled.
                    if (useLicenseService)
                    {
                        m_view.RegKeyError = "The registration name does not match the registration key. Make sure that you have entered the name exactly as it appears on the license information.";
                    }
                    break;
                default:
                    // In offline mode the error is cleared, but Next stays disabled for any result
                    // not handled above.
                    if (useLicenseService)
                    {
                        m_view.RegKeyError = "The registration name or key is not valid. Make sure that you have entered the name exactly as it appears on the license information.";
                    }
                    else
                    {
                        m_view.RegKeyError = "";
                    }
                    break;
            }

            m_view.UpgradesVisible = upgradeVisible;
            m_view.EnableNext = enableNext;
            m_view.EnableAddUpgradeKey = enableAddUpgradeKey;
        }
    }
}
