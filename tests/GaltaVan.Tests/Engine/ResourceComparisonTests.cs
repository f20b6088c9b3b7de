using System;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	public class ResourceComparisonTests
	{
		private const ComparedDataFlag AllSizes = ComparedDataFlag.LiveBytes | ComparedDataFlag.NewLiveBytes
			| ComparedDataFlag.RemovedLiveBytes | ComparedDataFlag.DeltaLiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize;

		[Fact]
		public void ComparedResourceCountsNewAndRemovedInstancesIntoTheDelta()
		{
			// The name joins the two resource names with a hyphen.
			var info = new ComparedResourceInfo(new UnmanagedResource(Guid.NewGuid(), "Kernel", "Handle", false), AllSizes);
			Assert.Equal("Kernel-Handle", info.Name);

			info.AddInstance(true, 64);
			info.AddInstance(false, 16);
			info.AddInstance(true, 32);
			// The removal counts 1 instance and 24 bytes into the associated removed data. The
			// leading 2 shows up only in DeltaLiveInstancesCount, as -2.
			info.RemoveResourceInstances(2, 40, 1, 24);

			Assert.Equal(3, info.AssociatedLiveInstancesCount);
			Assert.Equal(2, info.AssociatedNewLiveInstancesCount);
			Assert.Equal(1, info.AssociatedRemovedLiveInstancesCount);
			Assert.Equal(1, info.AssociatedDeltaLiveInstancesCount);
			// 64 + 16 + 32 = 112, from the three added instances.
			Assert.Equal(112, info.AssociatedLiveBytesCount);
			// The new bytes are those added with true, 64 + 32 = 96, less the 24 removed bytes.
			Assert.Equal(96 - 24, info.AssociatedDeltaLiveBytesCount);
			Assert.Equal(16, info.AssociatedMinSize);
			Assert.Equal(64, info.AssociatedMaxSize);
			Assert.Equal(-2, info.DeltaLiveInstancesCount);
		}

		[Fact]
		public void SizesOfAResourceWithoutMemoryAreUnknownUntilASizedInstanceIsAdded()
		{
			var info = new ComparedResourceInfo(new UnmanagedResource(Guid.NewGuid(), "Kernel", "Event", false), AllSizes);

			// An instance added without a size leaves the sizes unknown (null), not zero.
			info.AddInstance(true);
			Assert.False(info.HasAssociatedSize);
			Assert.Null(info.AssociatedLiveBytesCount);

			info.AddResourceInstances(1, 0, 1, 8);
			Assert.True(info.HasAssociatedSize);
			Assert.Equal(1, info.AssociatedAllocatedInstancesCount);
			Assert.Equal(8, info.AssociatedAllocatedBytesCount);
		}

		[Fact]
		public void ByteCountsNotCollectedForTheComparisonAreUnknown()
		{
			// Only LiveBytes is collected, so the delta bytes and the min and max sizes stay null
			// even after a sized instance.
			var info = new ComparedResourceInfo(new UnmanagedResource(Guid.NewGuid(), "Heap", "Block", true), ComparedDataFlag.LiveBytes);

			info.AddInstance(true, 100);

			Assert.Equal(100, info.AssociatedLiveBytesCount);
			Assert.Null(info.AssociatedDeltaLiveBytesCount);
			Assert.Null(info.AssociatedMaxSize);
		}
	}
}
