/*
 * Holds the binding and relay settings for a profiler service connection and raises ConnectionLost
 * when a monitored WCF channel faults. Subclasses create the service clients and pass their
 * channels to MonitorChannel, whose fault handler routes into NotifyConnectionLost. A
 * lock-protected flag lets the event fire at most once per instance, and never when no relay
 * settings were supplied.
 */
using System;
using System.ServiceModel;
using GaltaVan.Profiler.Remote.Services;


namespace GaltaVan.Profiler.Remote.Client {
    internal abstract class ProfilerServiceConnection {
        private readonly BindingInfo bindingInfo;
        private readonly RelayServerConnectionSettings relaySettings;
        private bool canRaiseConnectionLost;

        public abstract IProfilerSessionServiceClient CreateSessionServiceClient(IProfilerSessionCallback callback);

        public abstract UBS CreateServicesClient();

        public abstract IClientFileBrowserService CreateFileBrowserService();

        public abstract IClientProcessRetrieverService CreateProcessRetrieverService();
        private readonly object syncLock = new object();

        protected ProfilerServiceConnection(BindingInfo bindingInfo, RelayServerConnectionSettings relaySettings) {
            this.bindingInfo = bindingInfo;
            this.relaySettings = relaySettings;
            // With null relay settings the flag starts false, so NotifyConnectionLost never raises
            // the event.
            this.canRaiseConnectionLost = this.relaySettings != null;
        }

        public BindingInfo BindingInfo {
            get { return this.bindingInfo; }
        }

        public RelayServerConnectionSettings RelaySettings {
            get { return this.relaySettings; }
        }

        public event EventHandler ConnectionLost;

        /// <summary>
        /// Both handlers are declared as null first so that each lambda can detach the other; after
        /// a fault or close the channel holds no reference to this connection. Abort exceptions are
        /// ignored because the channel is already faulted.
        /// </summary>
        protected void MonitorChannel(IClientChannel channel) {
            EventHandler faultedHandler = null;
            EventHandler closedHandler = null;
            faultedHandler = (sender, e) => {
                var faultedChannel = (IClientChannel)sender;
                faultedChannel.Faulted -= faultedHandler;
                faultedChannel.Closed -= closedHandler;
                this.NotifyConnectionLost();
                try {
                    faultedChannel.Abort();
                }
                catch (Exception) {
                }
            };
            closedHandler = (sender, e) => {
                var closedChannel = (IClientChannel)sender;
                closedChannel.Faulted -= faultedHandler;
                closedChannel.Closed -= closedHandler;
            };
            channel.Faulted += faultedHandler;
            channel.Closed += closedHandler;
        }

        protected virtual void OnConnectionLost(EventArgs e) {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation.
            EventHandler handler = this.ConnectionLost;
            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// The flag is tested and cleared under the lock, but the event is raised outside it, so
        /// handlers never run while holding syncLock and concurrent faults produce one
        /// notification.
        /// </summary>
        internal void NotifyConnectionLost() {
            var flag = false;
            lock (this.syncLock) {
                if (this.canRaiseConnectionLost) {
                    this.canRaiseConnectionLost = false;
                    flag = true;
                }
            }

            if (flag) {
                this.OnConnectionLost(EventArgs.Empty);
            }
        }
    }
}
