/*
 * Builds a WCF client for the remote file transfer service. A channel factory for KWN uses the
 * binding's stream binding and any extra endpoint behaviors, and the created channel is wrapped in
 * OWN.
 */
using System;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace GaltaVan.Profiler
{
    static class FilesAC_WCF
    {
        internal static OWN CreateFileTransferClient( BindingInfo bindingInfo )
        {
            // The relative Uri constructor resolves against the base, so a base path ending in
            // "/svc/" gives "/svc/IFileTransferService", while "/svc" without the slash replaces
            // that segment.
            var address = new EndpointAddress( new Uri( bindingInfo.BaseUri, "IFileTransferService" ) );

            ChannelFactory<KWN> factory = new ChannelFactory<KWN>(bindingInfo.StreamBinding, address );
            // Behaviors must be added before CreateChannel, because they apply to channels made
            // afterwards.
            if( bindingInfo.Behaviors != null )
            {
                foreach (IEndpointBehavior behavior in bindingInfo.Behaviors)
                    factory.Endpoint.Behaviors.Add(behavior);
            }
            
            return new OWN( factory.CreateChannel() );
        }
    }
}
