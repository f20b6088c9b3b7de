using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace GaltaVan.Profiler.Remote
{
	/// <summary>
	/// The base address and bindings of a profiler's services on one transport. Creates the client
	/// proxies of those services and the hosts that serve them.
	/// </summary>
	public abstract class BindingInfo
	{
		protected BindingInfo(Uri baseUri, RemoteProfilingCredentials credentials, ICollection<IEndpointBehavior> behaviors)
		{
			this.BaseUri = baseUri;
			this.Credentials = credentials;
			this.Behaviors = behaviors;
		}

		public Uri BaseUri { get; }

		public RemoteProfilingCredentials Credentials { get; }

		/// <summary>
		/// Behaviors added to each client endpoint; null when there are none.
		/// </summary>
		public ICollection<IEndpointBehavior> Behaviors { get; }

		public abstract Binding Binding { get; }

		public abstract Binding DuplexBinding { get; }

		public abstract Binding StreamBinding { get; }

		public TService CreateService<TService>(string serviceName)
		{
			return this.CreateFactory<TService>(serviceName, address => new ChannelFactory<TService>(this.Binding, address)).CreateChannel();
		}

		public TService CreateStreamingService<TService>(string serviceName)
		{
			return this.CreateFactory<TService>(serviceName, address => new ChannelFactory<TService>(this.StreamBinding, address)).CreateChannel();
		}

		/// <summary>
		/// A proxy of a duplex service, whose calls back go to callbackInstance.
		/// </summary>
		public TService CreateCallbackService<TService>(string serviceName, object callbackInstance)
		{
			return this.CreateFactory<TService>(serviceName,
				address => new DuplexChannelFactory<TService>(new InstanceContext(callbackInstance), this.DuplexBinding, address)).CreateChannel();
		}

		/// <summary>
		/// A host that creates a TService for the TContract endpoint serviceName.
		/// </summary>
		public ServiceHost CreateHost<TService, TContract>(string serviceName)
		{
			return this.CreateHost<TService, TContract>(serviceName, this.Binding);
		}

		/// <summary>
		/// A host that serves the single instance service at the TContract endpoint serviceName.
		/// </summary>
		public ServiceHost CreateHost<TContract>(object service, string serviceName)
		{
			return this.CreateHost<TContract>(service, serviceName, this.Binding);
		}

		protected abstract ChannelFactory<TService> CreateFactory<TService>(string serviceName, CreateFactoryDelegate<ChannelFactory<TService>> createDelegate);

		protected abstract ServiceHost CreateHost<TService, TContract>(string serviceName, Binding binding);

		protected abstract ServiceHost CreateHost<TContract>(object service, string serviceName, Binding binding);
	}
}
