/*
 * WCF contracts and a binding abstraction for finding profiler agents, all internal except the
 * delegate and IBindingProvider. The discovery service returns active sessions and processes and
 * can initialize a session service. The callback and multicast operations are one-way, so whoever
 * sends a service description or a discovery request gets no reply. IBindingProvider gathers
 * endpoint, streaming endpoint, channel factory and multicast binding setup behind one interface,
 * and discovery is started by InitDiscoveryService and requested by SendDiscoveryRequest.
 */
using GaltaVan.Diagnostics;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace GaltaVan.Profiler.Remote
{
    [ServiceContract]
    internal interface IProfilerDiscoveryService
    {
        [OperationContract]
        SessionInfo[] GetActiveSessions();

        [OperationContract]
        ProcessInfo[] GetProcesses();

        [OperationContract]
        void InitSessionService();
    }

    [ServiceContract]
    internal interface IProfilerDiscoveryCallback
    {
        [OperationContract(IsOneWay = true)]
        void NotifyAvailableService(ProfilerServiceDescription serviceDescription);
    }

    [ServiceContract]
    internal interface IProfilerDiscoveryMulticast
    {
        [OperationContract(IsOneWay = true)]
        void RequestDiscoveryCallback(string clientUri);
    }

    public delegate void DiscoveryCallback(string clientId);

    public interface IBindingProvider
    {
        void InitDiscoveryService(string serviceId, DiscoveryCallback callback);
        void SendDiscoveryRequest(string clientId);

        ServiceEndpoint AddServiceEndPoint(ServiceHost host, Type serviceType, string serviceName);

        ServiceEndpoint AddStreamingServiceEndPoint(ServiceHost host, Type serviceType, string serviceName);

        Binding GetMulticastBinding();

        BindingInfo GetBindingInfo();

        ChannelFactory<TChannel> CreateChannelFactory<TChannel>();

        EndpointAddress GetServiceEndpoint(string serviceName);
    }

 
}
