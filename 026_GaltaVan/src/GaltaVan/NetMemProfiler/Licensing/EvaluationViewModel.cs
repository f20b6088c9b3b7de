/*
 * Builds the state of an evaluation dialog from the registration state that
 * NetMemLicensing.GetRegState returns. The constructor picks the explanatory text, the days-left
 * text, whether evaluation is enabled and the starting Selection, then keeps FinishLabel in step
 * with Selection through its own PropertyChanged event. Create builds the instance through
 * ViewModelSource, which generates a subclass whose virtual properties raise change notifications.
 * Finish sets DialogResult, and Purchase opens an order page through the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Bars;
using System.ComponentModel;
using DevExpress.Mvvm;
using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.Licensing
{
    [POCOViewModel]
    public class EvaluationViewModel : ObservableBase
    {
        public static EvaluationViewModel Create()
        {
            return ViewModelSource.Create<EvaluationViewModel>(() => new EvaluationViewModel());
        }

        public EvaluationViewModel()
        {
            GaltaVan.Licensing.LicensingState licenseManager = NetMemLicensing.GetRegState();

            string evaluationTextLabel = "You are running a time limited evaluation version of .NET Memory Profiler. To activate the full version you need to purchase a license. A license comes with a registration key that can be entered by pressing the Enter registration key button.";

            // A revoked registration overrides State entirely: evaluation is disabled and the
            // dialog starts on entering a registration key.
            if (licenseManager.RegistrationRevoked)
            {
                evaluationTextLabel = "The registration key for the current license is not valid, please contact Example Software at licensing@vendor.example for more information.";

                DaysLeftLabel = "";
                EnableEvaluation = false;
                Selection = EvaluationSelection.EnterRegistrationKey;
            }
            else
            {
                // A State value outside the listed cases leaves DaysLeftLabel null,
                // EnableEvaluation false and Selection at its default value.
                switch (licenseManager.State)
                {
                    case HJ.J:
                        // License expired.
                        EnableEvaluation = false;
                        DaysLeftLabel = "Evaluation period has expired. A registration key has to be entered in order to run .NET Memory Profiler.";
                        Selection = EvaluationSelection.EnterRegistrationKey;

                        break;

                    case HJ.Q:
                    case HJ.R:
                    case HJ.W:
                        EnableEvaluation = true;

                        // For the XJ.Q evaluation type the count comes straight from
                        // UsageDaysLeft, while other types compute it from the expiration date.
                        if (licenseManager.EvaluationType == XJ.Q)
                        {
                            DaysLeftLabel = String.Format("Usage days left: {0}", licenseManager.UsageDaysLeft);
                        }
                        else
                        {
                            // Floor rounds toward the past, so 2.9 days remaining shows "Days
                            // left: 2", and a date passed half a day ago gives -0.5, which shows
                            // -1. This branch needs EvaluationExpirationDate to hold a value, or
                            // Value throws.
                            int daysLeft = (int) Math.Floor((licenseManager.EvaluationExpirationDate.Value - DateTime.UtcNow).TotalDays);
                            DaysLeftLabel = String.Format("Days left: {0}", daysLeft);
                        }

                        // Each of the three evaluation states preselects its matching edition
                        // choice.
                        switch (licenseManager.State)
                        {
                            case HJ.Q:
                                Selection = EvaluationSelection.EvaluateProfessional;
                                break;
                            case HJ.R:
                                Selection = EvaluationSelection.EvaluateStandard;
                                break;
                            case HJ.W:
                                Selection = EvaluationSelection.EvaluateEnterprise;
                                break;
                        }
                        break;
                }
            }

            EvaluationText = evaluationTextLabel;

            // The handler is attached only after the initial values are set, so UpdateFinishLabel
            // is called directly once to cover them.
            PropertyChanged += view_PropertyChanged;

            UpdateFinishLabel();
        }

        public virtual bool EnableEvaluation { get; protected set; }

        public virtual String FinishLabel { get; protected set; }

        public virtual String DaysLeftLabel { get; protected set; }

        public virtual String EvaluationText { get; protected set; }

        public virtual EvaluationSelection Selection { get; set; }

        public virtual GaltaVan.Profiler.ProfilerEdition EvaluationEdition { get; set; }

        public virtual bool? DialogResult { get; protected set; }

        public void Finish()
        {
            DialogResult = true;
        }

        public void Purchase()
        {
            ProcessStartInfo info = new ProcessStartInfo("http://shop.example/order.aspx", "");
            info.UseShellExecute = true;

            // If no program can open the address, the Win32Exception is swallowed and Purchase
            // does nothing visible.
            try
            {
                Process.Start(info);
            }
            catch (System.ComponentModel.Win32Exception )
            {
            }
        }

        /// <summary>
        /// FinishLabel becomes "Next &gt;" only when the selection is entering a registration key,
        /// and "OK" for every other selection.
        /// </summary>
        private void UpdateFinishLabel()
        {
            if (this.Selection == EvaluationSelection.EnterRegistrationKey)
            {
                this.FinishLabel = "Next >";
            }
            else
            {
                this.FinishLabel = "OK";
            }
        }

        /// <summary>
        /// This runs on every property change, not only on changes to Selection.
        /// </summary>
        private void view_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateFinishLabel();
        }
    }
}
