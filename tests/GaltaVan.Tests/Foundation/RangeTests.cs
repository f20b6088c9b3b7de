using System;
using GaltaVan.Util;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
	public class RangeTests
	{
		[Fact]
		public void ReversedEndsGiveOrderedMinMaxAndPositiveLength()
		{
			// The ends are given reversed, yet Min and Max come out ordered and Length is 5 - 2 =
			// 3.
			var range = new Range(5, 2);
			Assert.Equal(2, range.Min);
			Assert.Equal(5, range.Max);
			Assert.Equal(3, range.Length);
		}

		[Fact]
		public void RangeWithOneEndSetIsNotValidAndRefusesItsLength()
		{
			var range = new Range();
			range.From = 1;
			// With only From set the range is not valid and refuses a Length. A default range
			// equals Undefined.
			Assert.False(range.IsValid);
			Assert.Throws<InvalidOperationException>(() => range.Length);
			Assert.True(Range.Undefined == new Range());
			Assert.False(range == Range.Undefined);
		}
	}
}
