/*
 * Shows a view's license registration state and registers upgrade keys the user types in. The
 * constructor hooks three view events and sets the first state. Register and refresh both call
 * Fns.J on a background task that opWaiter waits on. UpdateState then turns the returned status
 * code into the view's status text and two flags. The upgradeKeys list is shared by all of these:
 * each check sends it along with the stored name and key.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Xpf.Core;
using GaltaVan;
using GaltaVan.Charts;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;

namespace NetMemProfilerBase
{
    internal sealed partial class Fhc
    {
        private FnK view;
        private readonly IAsyncOpWaiter opWaiter;
        /// <summary>
        /// Extra keys sent with the stored key on every Fns.J call; Register adds to it and may
        /// rebuild it, and refresh clears it.
        /// </summary>
        private readonly List<FullRegistrationKey> upgradeKeys = new List<FullRegistrationKey>();

        internal Fhc(FnK view, IAsyncOpWaiter opWaiter)
        {
            this.view = view;
            this.opWaiter = opWaiter;

		view.h += (OnRefreshRequested);

		// The first state is set with interactive false, so statuses v, U and W get their
		// non-interactive texts.
		UpdateRegistration(false);

		view.Q += (OnRegisterRequested);
	 view.j += (P);
        }

        private void OnRegisterRequested(object sender, EventArgs e)
        {
             Register(true);
        }

        /// <summary>
        /// Returns true only when the result's c is zero, the count that UpdateState treats as
        /// pending upgrades; it returns false at once if the name or key field is empty.
        /// </summary>
        private bool Register(bool interactive)
        {
		RegisterClosure closure = new RegisterClosure();
		closure.Owner = this;

		string name = this.view.y;
		string key = this.view.E;
		
            // Empty input shows an error and leaves upgradeKeys untouched.
            if ((name.Length == 0) || (key.Length == 0))
            {
                ShowError(EdgeAppearance.R(null, 696939198, 6));
                return false;
            }

            // The closure sends view.p and view.S, not the typed fields, so the new key reaches
            // Fns.J only through this list entry.
            this.upgradeKeys.Add(new FullRegistrationKey() { Name = name, Key = key });

	closure.Result = null;
        Task task = TaskEx.Run(new Action(closure.Run));
        // closure.Result is read straight after this call, so the code relies on the task having
        // finished by then.
        opWaiter.WaitForOperation(
            new AsyncOp(task, null), null);

	if (closure.Result.g != Fhg.G)
        {
	// The list is rebuilt from matched keys that report Success only, so keys that were turned
	// down are not sent on later checks.
	this.upgradeKeys.Clear();

        string errorMessage = null;
        int usedLicensesCount = 0;
        	MatchedUpgradeKey[] matchedKeys = closure.Result.u;
        // Only the last failing key's message survives the loop, and usedLicensesCount comes from
        // the last Success; keys [Success with 3, InvalidKey] show only the InvalidKey error.
        for (int index = 0; index < matchedKeys.Length; index++)
        {
             MatchedUpgradeKey matchedKey = matchedKeys[index];

		switch (matchedKey.Result)
                {
                case UpgradeResult.Success:
                    usedLicensesCount = matchedKey.UsedLicensesCount;
                    this.upgradeKeys.Add(new FullRegistrationKey() { Name = matchedKey.RegistrationName, Key = matchedKey.RegistrationKey });
                    break;
                case UpgradeResult.InvalidKey:
                    errorMessage = string.Format(ReferrersNode.NodeKey.o(600316405, 20, null, 6), matchedKey.RegistrationName, matchedKey.RegistrationKey);
                    break;
                case UpgradeResult.MismatchedProduct:
                    errorMessage = string.Format(SortableProfilerBrowserViewModel.f(2, 3, 'Í', 976198336), matchedKey.RegistrationName, matchedKey.RegistrationKey);
                    break;
                case UpgradeResult.MismatchedLicenseCount:
                    errorMessage = string.Format(ReferrersNode.NodeKey.o(600316322, 19, null, 7), matchedKey.RegistrationName, matchedKey.RegistrationKey);
                    break;
                case UpgradeResult.AlreadyUpgraded:
                    errorMessage = string.Format(ReferrersNode.NodeKey.o(600316201, 23, null, 0), matchedKey.RegistrationName, matchedKey.RegistrationKey);
                    break;
                case UpgradeResult.Unused:
                    // Unused upgrade keys are ignored.
                    break;
                case UpgradeResult.InvalidVersion:
                    errorMessage = string.Format(EdgeAppearance.R(null, 696939382, 8), matchedKey.RegistrationName, matchedKey.RegistrationKey);
                    break;
                default:
                    break;
                }
        }
	
        // Any error skips the summary dialog and leaves the typed name and key in place.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            ShowError(errorMessage);
        }
        else
        {
        // One of four texts is picked by whether c and usedLicensesCount equal one; c=2 with one
        // used license picks the Fnd.Q text. Each is formatted with {0} as the used count and {1}
        // as c.
        int upgradeCount = closure.Result.c;
        
        if (upgradeCount > 0)
        {
            string message;
            if (upgradeCount == 1)
            {
                if (usedLicensesCount == 1)
                    message = EdgeAppearance.R(null, 696939270, 1);
                else
                    message = IgnoreAnalysisIssuePresenter.H(null, 1, 1002962964);
            }
            else
            {
                if (usedLicensesCount == 1)
                    message = Fnd.Q(9L, 15, 5, 1407774218);
                else
                    message = AbandonedSessionFilesForm.C(1655563173, 2, 'Ä');
            }

            ShowInformation(string.Format(ProfilerCultureInfo.CurrentCulture, message, usedLicensesCount, upgradeCount));
        }
        else if (interactive)
        {
            string message;
            if (usedLicensesCount == 1)
                message = IgnoreAnalysisIssuePresenter.H(null, 7, 1002963390);
            else
                message = SortableProfilerBrowserViewModel.f(15, 0, 'Ø', 976198274);

            ShowInformation(string.Format(ProfilerCultureInfo.CurrentCulture, message, usedLicensesCount));
        }

        // The input fields are cleared only on this path, after a check with no errors.
        this.view.y = TypeGcPlotter.M(1142506327, 1, 0);
        this.view.E = TypeGcPlotter.M(1142506323, 0, 4);
        }
		}

        // This runs on every path past the background check, including status G, with interactive
        // true.
        UpdateState(closure.Result, true);

        return (closure.Result.c == 0);
    }

        /// <summary>
        /// The first check runs at once with the stored key passed through Fpz.m and interactive
        /// false. The slower interactive run on the raw key follows only if upgrades are pending
        /// and Fns.a_ is set.
        /// </summary>
        private void OnRefreshRequested(object sender, EventArgs e)
        {
		RefreshClosure closure = new RefreshClosure();
		closure.Owner = this;
		
            // Clearing first means refresh checks only the stored key, with no typed upgrade keys.
            this.upgradeKeys.Clear();

            closure.Result = Fns.J(new FullRegistrationKey() { Name = this.view.p, Key = Fpz.m(this.view.S) }, this.upgradeKeys.ToArray(), false);

            if ((closure.Result.c > 0) && Fns.a_)
            {
                Task task = TaskEx.Run(new Action(closure.Run));
                opWaiter.WaitForOperation(
                   new AsyncOp(task, null), null);
            }

            // Status G becomes p here, so a refresh shows the p/d text and both flags end false
            // instead of showing the upgrade count.
            if (closure.Result.g == Fhg.G)
            {
                closure.Result.g = Fhg.p;
            }

     UpdateState(closure.Result, false);

        }

	private void ShowInformation(string message)
        {
            // Information dialog with the asterisk icon and one OK button.
            MessageBox.Show(message, Fnd.Q(10L, 3, 5, 1407774455), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

	private void ShowError(string message)
        {
            // Error dialog with the exclamation icon.
            MessageBox.Show(message, AbandonedSessionFilesForm.C(1655563032, 7, '\u0090'), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Called only from the constructor, with false.
        /// </summary>
        private void UpdateRegistration(bool interactive)
        {
            FullRegistrationKey registrationKey = new FullRegistrationKey();
            registrationKey.Name = this.view.p;
            registrationKey.Key = this.view.S;

            FhF result = Fns.J(registrationKey, this.upgradeKeys.ToArray(), interactive);
            UpdateState(result, interactive);
        }

        /// <summary>
        /// Both flags start false. Only statuses j, f and G can set registered, and only G with c
        /// above zero sets upgradePending. Both flags are written to the view on every call.
        /// </summary>
        private void UpdateState(FhF result, bool interactive)
        {
            bool upgradePending = false;
            bool registered = false;

            switch (result.g)
            {
                case Fhg.j:
                    registered = true;
                    this.view.c = TypeGcPlotter.M(1142506322, 0, 5);
                    break;
                case Fhg.v:
                case Fhg.U:
                    if (interactive)
                        this.view.c = VerticalLineRenderableSeries.a(null, 3, 1608754930, 1);
                    else
                        this.view.c = TypeGcPlotter.M(1142506325, 5, 2);
                    break;
                case Fhg.f:
                    registered = true;
                    this.view.c = TypeGcPlotter.M(1142506325, 8, 2);
                    break;
                case Fhg.G:
                    if (result.c > 0)
                    {
                        this.view.c = GaltaVan.WinInterop.AdvApi.Constants.K('²', 5, 1107787511);
                        upgradePending = true;
                        // While upgrades are pending, registered holds only if the stored name and
                        // key are both non-empty.
                        registered = !string.IsNullOrEmpty(this.view.p) && !string.IsNullOrEmpty(this.view.S);
                    }
                    else
                    {
                        this.view.c = TypeGcPlotter.M(1142506327, 14, 0);
                        registered = true;
                    }

                    // Shows done versus total upgrades: with I=5 and c=2 it formats 3 and 5.
                    this.view.m = string.Format(ProfilerCultureInfo.CurrentCulture, VerticalLineRenderableSeries.a(null, 2, 1608754655, 22), result.I - result.c, result.I);
                    break;
                case Fhg.R:
                    this.view.c = VerticalLineRenderableSeries.a(null, 3, 1608754674, 8);
                    break;
                case Fhg.W:
                    if (interactive)
                        this.view.c = TypeGcPlotter.M(1142505567, 10, 8);
                    else
                        this.view.c = TypeGcPlotter.M(1142506325, 5, 2);
                    break;
                case Fhg.p:
                case Fhg.d:
                    this.view.c = AbandonedSessionFilesForm.C(1655563045, 0, 'Ì');
                    break;
                default:
                    this.view.c = Fnd.Q(6L, 14, 2, 1407774356);
                    break;
            }

            this.view.t = upgradePending;
            this.view.R = registered;
        }

        private sealed class VerifyClosure
        {
            public Fhg Status;
            public Fhc Owner;

            public void Run()
            {
                Status = Fns.s(new FullRegistrationKey() { Name = Owner.view.p, Key = Owner.view.S }, Owner.upgradeKeys.ToArray());
            }
        }

        /// <summary>
        /// Runs on the worker task; it reads the view's stored name and key when it runs, not when
        /// it is created.
        /// </summary>
        private sealed class RegisterClosure
        {
            public FhF Result;
            public Fhc Owner;

            public void Run()
            {
                Result = Fns.J(new FullRegistrationKey() { Name = Owner.view.p, Key = Owner.view.S }, Owner.upgradeKeys.ToArray(), true);
            }
        }

        /// <summary>
        /// Does the same as RegisterClosure; refresh starts it only after the synchronous check
        /// reports pending upgrades.
        /// </summary>
        private sealed class RefreshClosure
        {
            public FhF Result;
            public Fhc Owner;

            public void Run()
            {
                Result = Fns.J(new FullRegistrationKey() { Name = Owner.view.p, Key = Owner.view.S }, Owner.upgradeKeys.ToArray(), true);
            }
        }
    }
}
