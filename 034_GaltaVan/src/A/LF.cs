/*
 * Creates an NF over a WCF channel to the IFileTransferService endpoint, resolved relative to the
 * binding's BaseUri and using its stream binding.
 */
using GaltaVan.Profiler.Remote;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace A
{
    internal static class LF
    {
        internal static NF Q(BindingInfo bindingInfo)
        {
            EndpointAddress address = new EndpointAddress(new System.Uri(bindingInfo.BaseUri, "IFileTransferService"));
            ChannelFactory<VF> factory = new ChannelFactory<VF>(bindingInfo.StreamBinding, address);

            IEndpointBehavior[] behaviors = bindingInfo.Behaviors;
            if (behaviors != null)
            {
                // Behaviors are added before CreateChannel because the factory opens on first
                // channel creation, and its endpoint can't be changed after that.
                foreach (IEndpointBehavior behavior in behaviors)
                {
                    factory.Endpoint.Behaviors.Add(behavior);
                }
            }

            return new NF(factory.CreateChannel());
        }
    }
}
