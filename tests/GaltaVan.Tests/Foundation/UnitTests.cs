/*
 * Checks the unit model: choosing a prefix for a value, conversion multipliers between parsed
 * units, derivation checks against SI expressions, parse errors and symbol strings. Multiplier is
 * the factor that turns a value in the source unit into the wanted unit, so 1 second gives 1000
 * ms.
 */
using System;
using GaltaVan.Util;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
	public class UnitTests
	{
		[Fact]
		public void PrefixedUnitConvertsFromItsBaseUnit()
		{
			// The axis path: pick a prefix for the range, set it, and take the multiplier.
			Unit second = Unit.Create("s");
			// 0.005 s falls in the milli range, so milli is chosen.
			Prefix prefix = second.CalcPrefix(0.005);
			Assert.Equal(Prefix.Milli, prefix);
			Unit ms = second.SetPrefix(prefix);
			Assert.Equal("ms", ms.GetSymbolString(true));
			Assert.Equal(1000, second.WantUnit(ms, false).Multiplier, 9);
		}

		[Fact]
		public void ParsedUnitsConvertByTheirSiFactors()
		{
			Assert.Equal(0.001, Unit.Create("m").WantUnit("km").Multiplier, 12);
			Assert.Equal(3600, Unit.Create("h").WantUnit("s").Multiplier, 9);
			Assert.True(Unit.Create("N").DerivedFrom("kg*m/s^2"));
		}

		[Fact]
		public void GrayIsEnergyPerKilogram()
		{
			Assert.True(Unit.Create("Gy").DerivedFrom("J/kg"));
		}

		[Fact]
		public void RadiationForceAndConcentrationUnitsConvertByTheirDefinitions()
		{
			Assert.Equal(3.7e10, Unit.Create("Ci").WantUnit("Bq").Multiplier, 0);
			Assert.Equal(2.58e-4, Unit.Create("R").WantUnit("C/kg").Multiplier, 12);
			Assert.Equal(9.80665, Unit.Create("kgf").WantUnit("N").Multiplier, 9);
			// Molar is moles per litre, and a litre is a thousandth of a cubic metre, hence 1000.
			Assert.Equal(1000.0, GaltaVan.Util.Units.Molar.WantUnit(Unit.Create("mol/m^3")).Multiplier, 9);
		}

		[Fact]
		public void UnitStringErrorsAreRejected()
		{
			Assert.Throws<ArgumentException>(() => Unit.Create("m/(s"));
			Assert.Throws<ArgumentException>(() => Unit.Create("qq"));
			Assert.True(Unit.Create("qq", true, UnitTransform.None).IsUnknown);
			// An empty string gives null instead of throwing, while an unknown symbol throws
			// unless the second argument lets it through as unknown.
			Assert.Null(Unit.Create(""));
		}

		[Fact]
		public void MultiplyingLeavesTheOperandUnchanged()
		{
			Unit a = Unit.Create("m*s", false, UnitTransform.None);
			Unit square = Unit.MultiplyUnits(a, a, UnitTransform.CancelFactors);
			Assert.Equal("m^2*s^2", square.GetSymbolString(true));
			// MultiplyUnits must return a new unit and must not fold the product into its operand.
			Assert.Equal("m*s", a.GetSymbolString(true));
		}

		[Fact]
		public void PrefixOfALeadingDivisorIsWrittenOnceWithItsUnit()
		{
			Unit perMs = Unit.Create("1/ms", false, UnitTransform.None);
			Assert.Equal("1/ms", perMs.GetSymbolString(true));
			Assert.Equal("ms^-1", perMs.GetSymbolString(true, UnitFactors.Default));
		}
	}
}
