/*
 * Finds remote profiler services by hosting a WCF callback endpoint and sending a discovery
 * request; each service that answers is stored and announced through the ProfilerServiceFound
 * event. Start opens the host on a thread-pool worker, which sends a request and then waits on
 * lockObject until Stop pulses it. Stop clears running and blocks until the worker has closed the
 * host and set profServiceHost back to null, after which Start may run again. The running flag,
 * the host field and the found list are all guarded by lockObject.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Remote.Client
{
    public class RemoteProfilingDiscoverer
    {
        private readonly List<ProfilerServiceDescription> foundServices = new List<ProfilerServiceDescription>();

        readonly RemoteProfilingConnection connection;

        readonly IBindingProvider bindingProvider;

        /// <summary>The service host.</summary>
        ServiceHost profServiceHost;

        private bool running;

        private object lockObject = new object();
        /// <summary>
        /// Captured from the constructing thread; event handlers are posted through it rather than
        /// run on the WCF thread that delivered the reply.
        /// </summary>
        public SyncContextEx syncContext;

        public RemoteProfilingDiscoverer(RemoteProfilingConnection connection)
        {
            this.connection = connection;
            this.bindingProvider = connection.CreateBindingProvider();
            this.syncContext = SyncContextEx.Current;
        }

        internal void NotifyAvailableService(ProfilerServiceDescription serviceDescription)
        {
            lock (lockObject)
            {

                // Entries are never removed, so services found during an earlier Start stay
                // listed.
                this.foundServices.Add(serviceDescription);
                if (this.ProfilerServiceFound != null)
                {
                    ProfilerServiceFoundEventArgs args = new ProfilerServiceFoundEventArgs(serviceDescription);
                    // The handler runs later through BeginInvokeAlways, so NotifyAvailableService
                    // returns without waiting for it.
                    this.syncContext.BeginInvokeAlways(() => ProfilerServiceFound(this, args));
                }
            }
        }

        public event EventHandler<ProfilerServiceFoundEventArgs> ProfilerServiceFound;

        public IList<ProfilerServiceDescription> GetFoundServices()
        {
            lock (lockObject)
            {
                // Returns an array copied under the lock, so the caller's list is not changed by
                // services found later.
                return this.foundServices.ToArray();
            }
        }

        public void Start()
        {
            if (this.profServiceHost != null)
            {
                throw new InvalidOperationException("Discoverer already started.");
            }

            this.profServiceHost = new ServiceHost(new ProfilerDiscoveryCallback(this));
            // A fresh GUID per Start gives the callback endpoint a unique name, and the same
            // string is passed into the discovery request.
            string guid = Guid.NewGuid().ToString();
            bindingProvider.AddServiceEndPoint(
                this.profServiceHost,
                typeof(IProfilerDiscoveryCallback),
                "IProfilerDiscoveryCallback_" + guid);
            running = true;

            // The service host has to be opened in a separate thread, since the Open method may block...
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    this.profServiceHost.Open();
                    while (this.running)
                    {
                        this.bindingProvider.SendDiscoveryRequest(guid);
                        lock (this.lockObject)
                        {
                            // Running is checked again under the lock before Wait, so a Stop that
                            // has already pulsed is not missed and the worker can't wait forever.
                            if (this.running)
                            {
                                Monitor.Wait(this.lockObject);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore any exceptions.
                }
                finally
                {
                    // Errors from Close are ignored, so the host field is always cleared and a
                    // waiting Stop is always released.
                    try
                    {
                        this.profServiceHost.Close();
                    }
                    catch (Exception)
                    { }
                    lock (this.lockObject)
                    {
                        this.profServiceHost = null;
                        Monitor.PulseAll(this.lockObject);
                    }
                }
            });
        }

        public void Stop()
        {
            lock (this.lockObject)
            {
                this.running = false;
                Monitor.PulseAll(this.lockObject);
            }

            lock (this.lockObject)
            {
                // If Start never ran, the host is null and Stop returns at once.
                while (this.profServiceHost != null)
                {
                    Monitor.Wait(this.lockObject);
                }
            }
        }

        /// <summary>
        /// A ServiceHost built from an object instance needs InstanceContextMode.Single. Multiple
        /// lets replies call in concurrently, and NotifyAvailableService serializes them with its
        /// lock.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class ProfilerDiscoveryCallback : IProfilerDiscoveryCallback
        {
            RemoteProfilingDiscoverer parent;

            public void NotifyAvailableService(ProfilerServiceDescription serviceDescription)
            {
                parent.NotifyAvailableService(serviceDescription);
            }

            internal ProfilerDiscoveryCallback(RemoteProfilingDiscoverer parent)
            {
                this.parent = parent;
            }
        }
    }

    /// <summary>
    /// Event payload carrying the description of the service that answered discovery.
    /// </summary>
    public class ProfilerServiceFoundEventArgs : EventArgs
    {
        ProfilerServiceDescription service;

        public ProfilerServiceDescription Service
        {
            get { return service; }
            private set { service = value; }
        }

        internal ProfilerServiceFoundEventArgs(ProfilerServiceDescription service)
        {
            Service = service;
        }

    }
}
