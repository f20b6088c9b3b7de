/*
 * Connects an ActivationFormData to an IActivationView. It hands the data to the view and
 * subscribes to its changes and to the view's button events. After each data change it recomputes
 * the licensing text and whether activation is allowed. Dispose detaches only the data
 * subscription.
 */
using System;
using System.ComponentModel;
using GaltaVan.NetMemProfiler.Licensing;

namespace GaltaVan.NetMemProfiler.Activation
{
    internal sealed partial class ActivationPresenter : IDisposable
    {
        private ActivationLog formLogger;
        private IActivationView view;
        private int activationId;
        private ActivationFormData data;

        internal ActivationPresenter(ActivationLog formLogger, ActivationFormData data, IActivationView view)
        {
            this.view = view;
            this.formLogger = formLogger;
            // The activation id is read once, when the presenter is constructed.
            this.activationId = LicenseEnvironment.GetActivationId();
            this.data = data;

            // Assigning the data before subscribing lets the view's bindings target this instance.
            view.Data = data;

            this.data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);

            view.OkClick += new EventHandler(view_OkClickedEvent);
            view.RepeatActivationClick += new EventHandler(view_RepeatActivationClicked);

            // This initial call makes the view reflect the data before any change event arrives.
            updateVisual();
        }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            updateVisual();
        }

        private void updateVisual()
        {
            string content = getActivationText();

            view.LicensingText = content;
            
            // Both fields must be non-empty; for example, name "A" with email "" disables the
            // buttons.
            view.ActivationEnabled = !string.IsNullOrEmpty(this.data.UserName) && !string.IsNullOrEmpty(this.data.UserEMail);
        }

        public void Dispose()
        {
            // A new delegate still unsubscribes because delegate equality compares target and
            // method.
            this.data.PropertyChanged -= new PropertyChangedEventHandler(data_PropertyChanged);
        }
    }
}
