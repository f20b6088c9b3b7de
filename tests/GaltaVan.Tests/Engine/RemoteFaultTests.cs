using System;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	public class RemoteFaultTests
	{
		[Fact]
		public void AttachFailureOnTheAgentReachesTheClientWithItsError()
		{
			// A profiler exception comes out as a different exception type. The client has to turn
			// it back to get the attach error.
			Exception fault = Assert.ThrowsAny<Exception>(() =>
				ServiceExtensions.ThrowAsFaultException(new ProfilerAttachException("Cannot attach", ApiAttachError.ProfilerAlreadyAttached)));
			Assert.IsNotType<ProfilerAttachException>(fault);

			var error = Assert.Throws<ProfilerAttachException>(() => ServiceExtensions.ThrowAsProfilerException(fault));
			Assert.Equal("Cannot attach", error.Message);
			Assert.Equal(ApiAttachError.ProfilerAlreadyAttached, error.Error);
		}

		[Fact]
		public void OnlyProfilerErrorsBecomeFaultsAndOnlyFaultsBecomeProfilerErrors()
		{
			// Other exceptions are not converted: both methods return false instead of throwing.
			Assert.False(ServiceExtensions.ThrowAsFaultException(new InvalidOperationException()));
			Assert.False(ServiceExtensions.ThrowAsProfilerException(new InvalidOperationException()));

			Exception fault = Assert.ThrowsAny<Exception>(() => ServiceExtensions.ThrowAsFaultException(new ProfilerException("Disk full")));
			var error = Assert.Throws<ProfilerException>(() => ServiceExtensions.ThrowAsProfilerException(fault));
			Assert.Equal("Disk full", error.Message);
		}
	}
}
