using System;
using GaltaVan.Util;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
	public class PrefixedValueTests
	{
		[Fact]
		public void PrefixFollowsTheMagnitudeAndScalesTheValue()
		{
			// 2500 is 2.5 thousand, so the prefix is kilo and the scaled value is 2.5.
			var v = PrefixedValue.Calculate(2500.0);
			Assert.Equal(Prefix.Kilo, v.Prefix);
			Assert.Equal(2.5, v.ScaledValue.Value, 9);
			// The sign is ignored when picking the prefix: 0.000042 is 42 micro.
			Assert.Equal(Prefix.Micro, PrefixedValue.Calculate(-0.000042).Prefix);
		}

		[Fact]
		public void DefaultPrefixIsKeptNearTheComputedOneAndForZero()
		{
			// A default one step from the computed kilo is kept, while micro is too far from it
			// and gives way.
			Assert.Equal(Prefix.None, PrefixedValue.Calculate(2500.0, Prefix.None).Prefix);
			Assert.Equal(Prefix.Kilo, PrefixedValue.Calculate(2500.0, Prefix.Micro).Prefix);
			// Zero has no magnitude to pick a prefix from, so the default stays.
			Assert.Equal(Prefix.Milli, PrefixedValue.Calculate(0.0, Prefix.Milli).Prefix);
			Assert.Null(PrefixedValue.Calculate(null, Prefix.Milli).Value);
		}

		[Fact]
		public void UnprefixedSourceIsReadInTheDestinationPrefix()
		{
			var destination = new PrefixedValue(1000.0, Prefix.Kilo);
			// The source has no prefix, so its 2.5 is read as 2.5 kilo, which is 2500.
			PrefixedValue.Assign(ref destination, new PrefixedValue(2.5, Prefix.Undefined));
			Assert.Equal(2500.0, destination.Value.Value, 9);

			var source = new PrefixedValue(7.0, Prefix.Milli);
			// A source with its own prefix replaces the destination as a whole.
			PrefixedValue.Assign(ref destination, source);
			Assert.Equal(source, destination);
		}

		[Fact]
		public void CharactersMapToPrefixesAndInvalidOnesHaveNoMultiplier()
		{
			Assert.Equal(Prefix.Micro, Prefix.FromChar('u'));
			Assert.Equal("k", Prefix.GetStr(Prefix.FromChar('k')));
			// An unknown character yields a prefix that is not Valid, while '\0' yields Undefined
			// itself.
			Assert.False(Prefix.FromChar('q').Valid);
			Assert.Equal(Prefix.Undefined, Prefix.FromChar('\0'));
			// An undefined prefix has no multiplier, so scaling by it throws.
			Assert.Throws<ArgumentException>(() => new PrefixedValue(1.0, Prefix.Undefined).ScaledValue);
		}
	}
}
