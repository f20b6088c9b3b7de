using System;
using System.Collections.Generic;
using GaltaVan.NetMemProfiler;
using Xunit;

namespace GaltaVan.Tests.ProfilingApi
{
	// MemProfiler and MemAssertion call the native agent (ProfilerCallBack) as soon as they ask
	// whether profiling is active, which this machine can't host: these tests go through the type
	// sets that every assertion is built from and reported with.
	public class MemProfilerApiTests
	{
		[Fact]
		public void TypeSetDescriptionGroupsIncludesAndExcludes()
		{
			TypeSet set = TypeSet.All
				.Subtract(typeof(string))
				.Subtract(typeof(int))
				.Add(typeof(List<int>), true);
			Assert.Equal("All types\r\nExclude:\tSystem.String\r\n\tSystem.Int32\r\nInclude:\tSystem.Collections.Generic.List<System.Int32> (+subtypes)",
				set.Description);
			Assert.False(set.IsSingleType);
			Assert.True(TypeSet.Empty.Add("Foo").IsSingleType);
			Assert.False(TypeSet.Empty.Add("Foo", true).IsSingleType);
		}

		[Fact]
		public void TypeSetIsImmutableAndSkipsEmptyNamespaces()
		{
			TypeSet empty = TypeSet.Empty;
			Assert.Same(empty, empty.AddNamespaces(new[] { null, "" }));
			Assert.NotSame(empty, empty.Add(typeof(int)));
			Assert.Equal("", TypeSet.Empty.Description);
			Assert.Throws<ArgumentNullException>(() => TypeSet.Empty.Add((Type)null));
		}
	}
}
