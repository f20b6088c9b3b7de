using System;
using System.Runtime.Serialization;
using System.Timers;
using GaltaVan.NetMemProfiler.Core.Serialization;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics.Eventing;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	/// <summary>
	/// Serializable data struct send from profiler out-of-process service proxy
	/// to in-process service proxy.
	/// </summary>
	[DataContract]
	public class SessionStatus
	{
		[DataMember]
		public String Message;

		/// <summary>
		/// Both flags default to false for a status that sets only Message.
		/// </summary>
		[DataMember]
		public bool WantAnimation;

		[DataMember]
		public bool AllowCancel;
	}
}
