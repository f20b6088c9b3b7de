/*
 * Builds an activation-key request from the licensing state, the name and e-mail the user enters,
 * and this machine's hardware id, and drives a RequestKeyViewModel with it. The constructor wires
 * three commands and subscribes to the form data's PropertyChanged, so every edit reruns
 * UpdateMessage, which refreshes the preview text and whether requesting is enabled. Dispose
 * removes that subscription. A request goes out either as a mailto message whose body holds the
 * escaped fields, or by opening a web page with the same fields as query parameters. Both launch
 * through the shell and ignore a Win32Exception, while Navigate ignores every exception.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using DevExpress.Mvvm;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.Licensing.ViewModels;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Holds a subscription on the form data, so Dispose must be called once the dialog no longer
    /// needs it.
    /// </summary>
    class RequestKeyPresenter : IDisposable
    {
        /// <summary>
        /// Supplies the registration name and key, read again on every message refresh and every
        /// request.
        /// </summary>
        private GaltaVan.Licensing.LicensingState m_regStatus;

        /// <summary>
        /// Read once at construction, so it stays fixed for this presenter's lifetime.
        /// </summary>
        private int m_hardwareId;

        /// <summary>
        /// The same object handed to the view model; its changes are what trigger UpdateMessage.
        /// </summary>
        private ActivationFormData m_activationData;

        internal RequestKeyPresenter(GaltaVan.Licensing.LicensingState regStatus, ActivationFormData activationData)
        {
            // The view model must exist before the lines below set its data and commands.
            this.ViewModel = RequestKeyViewModel.Create();
            this.m_regStatus = regStatus;
            this.m_hardwareId = LicensingUtils.GetHardwareId16();
            this.m_activationData = activationData;

            this.ViewModel.ActivationData = activationData;
            // Any property change on the form data triggers a refresh, not only name or e-mail.
            this.m_activationData.PropertyChanged += activationData_PropertyChanged;
            this.ViewModel.ManagerRequestCommand = new DelegateCommand(this.ManagerRequest);
            this.ViewModel.EMailRequestCommand = new DelegateCommand(this.EMailRequest);
            this.ViewModel.NavigateCommand = new DelegateCommand<Uri>(this.Navigate);
            
            // Runs last because UpdateMessage reads the registration state, the form data and the
            // hardware id, and it gives the view its first text before any edit.
            this.UpdateMessage();
        }

        public RequestKeyViewModel ViewModel { get; }

        /// <summary>
        /// Opens the link's absolute URI through Process.Start and drops every exception, so a link
        /// that cannot be opened does nothing.
        /// </summary>
        private void Navigate(Uri uri)
        {
            try
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
            catch (Exception )
            {
            }
        }

        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "No locale for registration data")]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Specified by requirements")]
        private void EMailRequest()
        {
            // Each value is percent-escaped, but the %0a line feed is appended after escaping;
            // passed through EscapeDataString it would become %250a and show literally.
            var sb = new StringBuilder();
            sb.Append("Registration name: " + Uri.EscapeDataString(this.m_regStatus.RegistrationName) + "%0a");
            // The key goes through FormatRegistrationKey(10) here, whereas ManagerRequest sends
            // the raw key.
            sb.Append("Registration key: " + Uri.EscapeDataString(this.m_regStatus.RegistrationKey.FormatRegistrationKey(10)) + "%0a");
            sb.Append("Full name: " + Uri.EscapeDataString(this.m_activationData.UserName) + "%0a");
            sb.Append("E-mail address: " + Uri.EscapeDataString(this.m_activationData.UserEMail) + "%0a");
            // Lowercase eight-digit hex in invariant culture, so an id of 0x1A2B becomes 00001a2b.
            sb.Append("Hardware id: " + Uri.EscapeDataString(this.m_hardwareId.ToString("x8", CultureInfo.InvariantCulture)) + "%0a");

            var si = new ProcessStartInfo("mailto:licensing@vendor.example?subject=Request .NET Memory Profiler activation key&body=" + sb.ToString(), "");
            // Shell execution lets the operating system pass the mailto URI to the registered mail
            // handler instead of treating it as a program path.
            si.UseShellExecute = true;

            try
            {
                // Only a Win32Exception, such as when no handler is registered, is swallowed;
                // other exceptions propagate.
                System.Diagnostics.Process.Start(si);
            }
            catch (System.ComponentModel.Win32Exception )
            {
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types")]
        private void ManagerRequest()
        {
            var sb = new StringBuilder();
            // Each value is escaped, so an & or = inside a name cannot split the query;
            // EscapeDataString throws on a null value.
            sb.Append("RegName=" + Uri.EscapeDataString(this.m_regStatus.RegistrationName));
            sb.Append("&RegKey=" + Uri.EscapeDataString(this.m_regStatus.RegistrationKey));
            sb.Append("&UserName=" + Uri.EscapeDataString(this.m_activationData.UserName));
            sb.Append("&UserEMail=" + Uri.EscapeDataString(this.m_activationData.UserEMail));
            sb.Append("&HardwareId=" + Uri.EscapeDataString(this.m_hardwareId.ToString("x8", CultureInfo.InvariantCulture)));

            var si = new ProcessStartInfo("https://secure.vendor.example/LicenseManager/ActivationKey?" + sb.ToString(), "");
            si.UseShellExecute = true;
            try
            {
                System.Diagnostics.Process.Start(si);
            }
            catch (System.ComponentModel.Win32Exception )
            {
            }
        }

        private void activationData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateMessage();
        }

        private void UpdateMessage()
        {
            string message = this.GetRegistrationMessage();
            this.ViewModel.RegistrationMessage = message;
            // Requesting is enabled only when both name and e-mail are non-empty; null and empty
            // count alike.
            this.ViewModel.EnableRequest = !string.IsNullOrEmpty(this.m_activationData.UserName) &&
                !string.IsNullOrEmpty(this.m_activationData.UserEMail);
        }

        /// <summary>
        /// Builds the preview text, with placeholders standing in for an empty name or e-mail so
        /// every line is still shown.
        /// </summary>
        private string GetRegistrationMessage()
        {
            var regKey = this.m_regStatus.RegistrationKey;
            var userName = this.m_activationData.UserName;
            if (string.IsNullOrEmpty(userName))
                userName = "<Enter user name>";
            var userEMail = this.m_activationData.UserEMail;
            if (string.IsNullOrEmpty(userEMail))
                userEMail = "<Enter user e-mail>";

            // The key is laid out by FormatRegistrationKey with Environment.NewLine passed in, and
            // {4:X8} writes the id as uppercase hex, so 0x1A2B shows as 00001A2B.
            return string.Format(ProfilerCultureInfo.CurrentCulture,
                ".NET Memory Profiler activation key request\r\n\r\nRegistration name: {0}\r\nRegistration key: \r\n{1}\r\n\r\nUser name: {2}\r\nUser e-mail: {3}\r\nHardware id: {4:X8}",
                this.m_regStatus.RegistrationName, regKey.FormatRegistrationKey(10, 2, 0, Environment.NewLine), userName, userEMail, this.m_hardwareId);
        }

        /// <summary>
        /// Detaches from the form data, so a form object that outlives this presenter stops calling
        /// UpdateMessage on it.
        /// </summary>
        public void Dispose()
        {
            this.m_activationData.PropertyChanged -= activationData_PropertyChanged;
        }
    }
}
