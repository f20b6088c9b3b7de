/*
 * Base for a profiler session connection: subclasses build the session proxy and the client-side
 * services, while this class holds the binding and relay settings. AddClosedHandler watches a
 * channel, so a fault aborts the channel and reports the session lost, while a normal close only
 * unhooks the handlers. OnClientChannelClosedOnce checks a flag under a lock, so Closed fires at
 * most once, and only for sessions created with relay settings.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Services;
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler
{
    abstract class ProfilerSession
    {
        private readonly object sync = new object();
        private readonly BindingInfo bindingInfo;
        private readonly RelayServerConnectionSettings relayServerConnection;
        /// <summary>
        /// Starts true only when relay settings were given, so without them Closed is never raised.
        /// </summary>
        private bool inService;

        public event EventHandler Closed;

        public BindingInfo BindingInfo
        {
            get { return bindingInfo; }
        }

        public RelayServerConnectionSettings RelayServerConnection
        {
            get { return relayServerConnection; }
        }

        public abstract GaltaVan.Profiler.Remote.Services.IProfilerSessionServiceClient CreateSessionProxy(IProfilerSessionCallback callback);

        public abstract VSPackageWrapper VSPackage();

        public abstract Remote.Client.IClientFileBrowserService FileBrowser();

        public abstract Remote.Client.IClientProcessRetrieverService ProcessRetriever();

        protected ProfilerSession(BindingInfo bindingInfo, RelayServerConnectionSettings relayServerConnection)
        {
            this.bindingInfo = bindingInfo;
            this.relayServerConnection = relayServerConnection;
            this.inService = this.relayServerConnection != null;
        }

        protected void AddClosedHandler(System.ServiceModel.IClientChannel proxy)
        {
            EventHandler faultEvent = null;
            EventHandler closeEvent = null;

            // Each handler removes itself and the other one, so after the first fault or close the
            // channel keeps no reference to this session. Both variables are declared first so
            // each delegate can name the other.
            faultEvent = delegate (object sender, EventArgs e)
            {
                ICommunicationObject obj = (ICommunicationObject)sender;
                obj.Faulted -= faultEvent;
                obj.Closed -= closeEvent;
                OnClientChannelClosedOnce();
                try
                {
                    // Any exception from Abort is ignored, because the session has already been
                    // reported closed.
                    obj.Abort();
                }
                catch (Exception)
                {
                }
            };

            closeEvent = delegate (object sender, EventArgs e)
            {
                ICommunicationObject obj = (ICommunicationObject)sender;
                obj.Faulted -= faultEvent;
                obj.Closed -= closeEvent;
            };

            proxy.Faulted += faultEvent;
            proxy.Closed += closeEvent;
        }

        protected virtual void OnClosed(EventArgs e)
        {
            EventHandler eh = Closed;
            if (eh != null)
                eh(this, e);
        }

        internal void OnClientChannelClosedOnce()
        {
            bool abort = false;
            lock (sync)
            {
                if (inService)
                {
                    inService = false;
                    abort = true;
                }
            }

            if (abort)
                OnClosed(EventArgs.Empty);
        }
    }
}
