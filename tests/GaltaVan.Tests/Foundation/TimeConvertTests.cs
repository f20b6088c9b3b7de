/*
 * Checks time base conversions: fixed multipliers, format strings chosen from a coarsest and a
 * finest time base, duration formatting, and conversion of dates to doubles truncated to a
 * precision. The culture is fixed to the invariant one so the expected format strings do not
 * depend on the machine.
 */
using System;
using System.Globalization;
using GaltaVan.Util;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
	public class TimeConvertTests
	{
		[Fact]
		public void OnlyFixedLengthTimeBasesHaveAMultiplier()
		{
			Assert.Equal(60.0, TimeConvert.GetTimeBaseMultiplier(TimeBase.MINUTES));
			Assert.Equal(1e-3, TimeConvert.GetTimeBaseMultiplier(TimeBase.MilliSeconds));
			// Months vary in length, so they have no fixed number of seconds and the call throws.
			Assert.Throws<ArgumentOutOfRangeException>(() => TimeConvert.GetTimeBaseMultiplier(TimeBase.MONTHS));
		}

		[Fact]
		public void FormatStringDropsTheCoarserPartsAndRefusesAnInvertedRange()
		{
			var culture = CultureInfo.InvariantCulture;
			Assert.Equal("MMM dd, yyyy H:mm:ss", TimeConvert.GetTimeFormatString(DateTimeFormat.Medium, TimeBase.YEARS, TimeBase.SECONDS, culture));
			// With hours as the coarsest part, the date parts are dropped and only hours and
			// minutes are formatted.
			Assert.Equal("H:mm", TimeConvert.GetTimeFormatString(DateTimeFormat.Medium, TimeBase.HOURS, TimeBase.MINUTES, culture));
			Assert.Throws<ArgumentOutOfRangeException>(() =>
				TimeConvert.GetTimeFormatString(DateTimeFormat.Short, TimeBase.MINUTES, TimeBase.HOURS, culture));
		}

		[Fact]
		public void ShortFormatRowsFollowTheMinimumPrecision()
		{
			var culture = CultureInfo.InvariantCulture;
			Assert.Equal("M/d/yy H:mm", TimeConvert.GetTimeFormatString(DateTimeFormat.Short, TimeBase.YEARS, TimeBase.MINUTES, culture));
			Assert.Equal("yy", TimeConvert.GetTimeFormatString(DateTimeFormat.Short, TimeBase.YEARS, TimeBase.YEARS, culture));
		}

		[Fact]
		public void HourFormatUsesTheDayClockAndMicrosecondsTheirSymbol()
		{
			var culture = CultureInfo.InvariantCulture;
			Assert.Equal("M/d H:mm", TimeConvert.GetTimeFormatString(DateTimeFormat.Short, TimeBase.DAYS, TimeBase.HOURS, culture));
			Assert.Equal("\u00b5s", TimeConvert.GetShortTimeString(TimeBase.MicroSeconds, culture));
		}

		[Fact]
		public void DurationFormatsSplitSecondsAndDropLeadingZeroParts()
		{
			// 93784 seconds is 1 day (86400) plus 7384 seconds, which is 2 hours, 3 minutes and 4
			// seconds; ## parts are left out when they are zero, as the 180 seconds case shows.
			Assert.Equal("1d 2h 3m 4s", DoubleUtilities.toString(93784, "##d ##h ##m #0s"));
			Assert.Equal("3m 0s", DoubleUtilities.toString(180, "##d ##h ##m #0s"));
			Assert.Equal("01h02m05s", DoubleUtilities.toString(3725, "00h00m00s"));
			Assert.Equal("2.50", DoubleUtilities.toString(2.5, "0.00"));
		}

		[Fact]
		public void ConversionToDoubleTruncatesToThePrecisionAndRoundTrips()
		{
			var dt = new DateTime(2021, 5, 17, 14, 37, 52, 400);
			var cal = CultureInfo.InvariantCulture.Calendar;
			Assert.Equal(TimeConvert.LocalDateTimeToDouble(new DateTime(2021, 5, 17, 14, 37, 0)),
				TimeConvert.LocalDateTimeToDouble(dt, TimeBase.MINUTES, cal));
			Assert.Equal(TimeConvert.LocalDateTimeToDouble(new DateTime(2021, 1, 1)),
				TimeConvert.LocalDateTimeToDouble(dt, TimeBase.YEARS, cal));
			// Milliseconds are refused as a truncation precision.
			Assert.Throws<ArgumentOutOfRangeException>(() => TimeConvert.LocalDateTimeToDouble(dt, TimeBase.MilliSeconds, cal));
			var whole = new DateTime(2021, 5, 17, 14, 37, 52);
			Assert.Equal(whole, TimeConvert.DoubleToLocalDateTime(TimeConvert.LocalDateTimeToDouble(whole)));
		}

		[Fact]
		public void TruncationReadsTheFieldsBackInTheGivenCalendar()
		{
			var dt = new DateTime(2021, 5, 17, 14, 37, 52);
			var thai = new ThaiBuddhistCalendar();
			Assert.Equal(TimeConvert.LocalDateTimeToDouble(new DateTime(2021, 5, 17)),
				TimeConvert.LocalDateTimeToDouble(dt, TimeBase.DAYS, thai));
			Assert.Equal(TimeConvert.LocalDateTimeToDouble(new DateTime(2021, 5, 17, 14, 37, 52)),
				TimeConvert.LocalDateTimeToDouble(dt, TimeBase.SECONDS, thai));
		}
	}
}
