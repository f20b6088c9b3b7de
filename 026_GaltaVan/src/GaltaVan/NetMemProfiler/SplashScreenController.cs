/*
 * Turns the startup option chosen on the splash form into a licensing action when the form raises
 * its cancelling event. Evaluation options start an evaluation, and edition options select and
 * apply that edition. The license option loads license info on a background task and waits for it
 * through asyncOpWaiter. Failures are shown in message boxes owned by the form. An extension-count
 * mismatch lets the user retry without extensions, while any other failure, or declining that
 * retry, sets Cancel.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.Profiler;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
	internal sealed partial class SplashScreenController
	{
		private SplashScreenForm form;

		private IAsyncOpWaiter asyncOpWaiter;

		private DateTime? lastLicenseCheck;

		/// <summary>
		/// Null whenever form is not an IWin32Window.
		/// </summary>
		private IWin32Window OwnerWindow
		{
			get
			{
				object owner = form;
				return owner as IWin32Window;
			}
		}

		private void OnCancelling(object sender, CancelEventArgs e)
		{
			switch (form.SelectedOption)
			{
				case StartupOption.Evaluation:
				case StartupOption.EnterpriseEvaluation:
					// Both evaluation options share one call, and the flag is true only for
					// EnterpriseEvaluation.
					StartEvaluation(form.SelectedOption == StartupOption.EnterpriseEvaluation);
					break;
				case StartupOption.Standard:
					ProductLicensing.SelectEdition(ProfilerEdition.Standard);
					ProductLicensing.ApplyEdition();
					break;
				case StartupOption.Professional:
					ProductLicensing.SelectEdition(ProfilerEdition.Professional);
					ProductLicensing.ApplyEdition();
					break;
				case StartupOption.Enterprise:
					ProductLicensing.SelectEdition(ProfilerEdition.Enterprise);
					ProductLicensing.ApplyEdition();
					break;
				case StartupOption.License:
					if (!HandleProductAppStartupError())
					{
						// Reached only when the license path returned false, after a failure or
						// after the user declined to drop extensions.
						e.Cancel = true;
					}
					break;
			}
		}

		private bool HandleProductAppStartupError()
		{
			Tab currentTab = new Tab();
			currentTab.owner = this;
			currentTab.includeExtensions = true;

			// Each pass builds a fresh Tag holding the current license, and only the
			// extension-mismatch branch loops again.
			while (true)
			{
				Tag tag = new Tag();
				tag.state = currentTab;
				tag.license = ProductLicensing.GetCurrentLicense();
				tag.licensePack = null;

				Task task = TaskEx.Run(new Action(tag.LoadLicensePack));
				AsyncOpWaiterExtensions.WaitForOperation(asyncOpWaiter, new AsyncOp(task, default(OpInfo)), default(ManualResetEvent));

				if (task.Status == TaskStatus.RanToCompletion)
				{
					tag.license = ProductLicensing.RefreshLicense(true);
					return ApplyLicense();
				}

				// A null result here gets the generic message below instead of a detailed one.
				Exception error = ExceptionManager.GetTaskException(task.Exception);
				LicensingServiceException licError = error as LicensingServiceException;
				if (licError != null && licError.ErrorCode == LicensingErrorCode.ExtensionLicenseCountMismatch)
				{
					string message = "The number of extension licenses does not match. Do you want to continue without the extensions?";
					DialogResult result = MessageBox.Show(OwnerWindow, message, "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
					if (result == DialogResult.No)
					{
						return false;
					}

					// Every pass's Tag points at this same Tab, so the next attempt runs with
					// includeExtensions false.
					currentTab.includeExtensions = false;
					continue;
				}

				if (error == null)
				{
					sZ("Unable to load Profiler license information.");
					return false;
				}

				sZ(string.Format("An error occurred when loading the Profiler license info." + Environment.NewLine + Environment.NewLine + "{0}", error.Message));
				return false;
			}
		}

		/// <summary>
		/// Warning box titled "Invalid license info", used for both license-load failures above.
		/// </summary>
		private void sZ(string message)
		{
			MessageBox.Show(OwnerWindow, message, "Invalid license info", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		/// <summary>
		/// Information-icon box titled "Error", owned by the form like sZ.
		/// </summary>
		private void nM(string message)
		{
			MessageBox.Show(OwnerWindow, message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private sealed class Tab
		{
			public bool includeExtensions;
			public SplashScreenController owner;
		}

		private sealed partial class Tag
		{
			public Tab state;
			public ProductLicense license;
			public LicensePackInfo licensePack;
		}
	}
}
