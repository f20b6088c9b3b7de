using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace GaltaVan.Util
{
    /// <summary>
    /// Implements a remote object with a keep-alive sponsor mechanism,
    /// keeping the object alive while a sponsor is added to it.
    /// </summary>
    public class ServerSponsoredMbrObject : MarshalByRefObject
    {
        /// <summary>
        /// One sponsor instance is shared by every object of this type.
        /// </summary>
        static LeaseSponsor sponsor = new LeaseSponsor();
        static object staticSponsorSyncRoot = new object();

        /// <summary>
        /// The number of AddSponsor calls not yet matched by RemoveSponsor. It is read and written
        /// only under staticSponsorSyncRoot.
        /// </summary>
        int sponsorRefCount = 0;

        /// <summary>
        /// Initializes the object with an initial lease time.
        /// </summary>
        /// <returns>An MBR lease object, with an initial lease time.</returns>
        public override object InitializeLifetimeService()
        {
            ILease lease = base.InitializeLifetimeService() as ILease;
            // Registering here covers a count raised before the lease existed. In the Initial
            // state the lease can still be configured.
            if (lease.CurrentState == LeaseState.Initial)
            {
                lock (staticSponsorSyncRoot)
                {
                    if (sponsorRefCount > 0)
                        lease.Register(sponsor);
                }
            }
            return lease;
        }

        /// <summary>
        /// Keeps a server MBR object, which implements a remote method, 
        /// alive for the life time of the object. A call to RemoveSponsor 
        ///on the same object as invoked this method must be made to remove 
        ///the sponsor from the server MBR object.
        /// </summary>
        /// <param name="server"></param>
        static public void AddSponsor(ServerSponsoredMbrObject server)
        {
            // The lease lives with the real object, so the sponsor can only be attached on the
            // side that owns it.
            if (RemotingServices.IsTransparentProxy(server))
                throw new InvalidOperationException("Cannot add a sponsor to a remoted object.");


            lock (staticSponsorSyncRoot)
            {
                server.sponsorRefCount++;

                // The sponsor is registered only on the 0 to 1 transition and unregistered only on
                // 1 to 0, so nested Add and Remove pairs share one registration.
                if (server.sponsorRefCount == 1)
                {
                    ILease lease = server.GetLifetimeService() as ILease;
                    if (lease != null)
                        lease.Register(sponsor);
                }
            }
        }

        /// <summary>
        /// Removes the sponsor from a server MBR object.
        /// </summary>
        /// <param name="server"></param>
        static public void RemoveSponsor(ServerSponsoredMbrObject server)
        {
            if (RemotingServices.IsTransparentProxy(server))
                throw new InvalidOperationException("Cannot remove a sponsor from a remoted object.");

            lock (staticSponsorSyncRoot)
            {
                // An unmatched RemoveSponsor throws instead of letting the count go negative.
                if (server.sponsorRefCount <= 0)
                    throw new InvalidOperationException("Cannot remove sponsor.");

                server.sponsorRefCount--;
                if (server.sponsorRefCount == 0)
                {
                    ILease lease = server.GetLifetimeService() as ILease;
                    if (lease != null)
                        lease.Unregister(sponsor);
                }
            }
        }

        /// <summary>
        /// Server side implementation of the sponsor.
        /// </summary>
        private sealed class LeaseSponsor : ISponsor
        {
            public LeaseSponsor()
            {
            }

            public TimeSpan Renewal(ILease lease)
            {
                // Each renewal extends the lease by its call-renewal time.
                return lease.RenewOnCallTime;
            }
        }
    }


}
