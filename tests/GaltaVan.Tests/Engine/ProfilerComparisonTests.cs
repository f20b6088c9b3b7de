using System;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	public class ProfilerComparisonTests
	{
		private sealed class LoadedSession : ProfilerSession
		{
		}

		[Fact]
		public void AReaderThatStartedOnAnEarlierSessionIsRefusedAndHoldsNoLock()
		{
			var comparison = new ProfilerComparison(new EventInvoker());
			object version = comparison.Version;
			// The version reads successfully while the session is unchanged.
			comparison.EnterRead(version);
			comparison.LeaveRead();

			// Replacing the session gives a new version, so a reader holding the old one is
			// refused.
			comparison.PrimarySession = new LoadedSession();

			Assert.NotSame(version, comparison.Version);
			Assert.Throws<InvalidOperationException>(() => comparison.EnterRead(version));
			// Replacing the session again takes the write lock, which a leaked read lock would refuse.
			comparison.Dispose();
			Assert.Null(comparison.PrimarySession);
			Assert.True(comparison.IsDisposed);
		}
	}
}
