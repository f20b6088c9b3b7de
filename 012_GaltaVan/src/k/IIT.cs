/*
 * Converts between DateTime values and seconds counted from a local-time 1970 epoch, and formats
 * those times with culture-specific patterns and unit names. A private getter loads each string
 * table lazily from a ResourceManager: it locks on the type, calls ResetCache, and fills its field
 * only if it is null, so all cached tables belong to one culture. Public lookups index these
 * tables by the integer value of IIn, IIK or IIL. Overloads without a culture use
 * CurrentUICulture, and AbsTime overloads pass on the double from Ih.
 */
using System;
using System.Globalization;
using System.Resources;

using GaltaVan.Util;

namespace k{

	public sealed class IIT{

		/// Number of seconds per minute
		public const int n = 60;

		/// Number of seconds per hour
		public const int m = n * 60;

		/// Number of seconds per day
		public const int R = m * 24;

		/// <summary>
		/// Midnight on 1 January 1970, converted once to local time at type load. QT and Qg count
		/// seconds from it, so 0 seconds maps to exactly this DateTime.
		/// </summary>
		private static readonly DateTime epoch =TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970,1,1,System.Globalization.CultureInfo.InvariantCulture.Calendar));

		#region Resource strings

		/// <summary>
		/// The resource set is keyed by IIT's full type name and is resolved for the requested
		/// culture on each GetObject call.
		/// </summary>
		private static ResourceManager resources = new ResourceManager(typeof(k.IIT));

		/// <summary>
		/// Culture the cached tables below were loaded for. It is null until the first lookup, so
		/// the first call always resets.
		/// </summary>
		private static CultureInfo cachedCulture = null;

		private static string[] longTimeStrings = null;
		private static string[] shortTimeStrings = null;

		private static string[][][] timeFormatStrings = null;

		private static string[] shortRelativeTimeNames = null;
		private static string[][] longRelativeTimeNames = null;
		private static string[] colonRelativeTimeNames = null;

		/// Clear cached resources rebuild of current culture changes
		private static void ResetCache(CultureInfo culture){
			// Compares references, so a distinct CultureInfo instance for the same culture also
			// clears every table and forces a reload.
			if((object)cachedCulture!=(object)culture){
				// Culture changed, reset fields

				cachedCulture = culture;

				longTimeStrings = null;
				shortTimeStrings = null;

				timeFormatStrings = null;

				shortRelativeTimeNames = null;
				longRelativeTimeNames = null;
				colonRelativeTimeNames = null;
			}
		}

		/// <summary>
		/// One lock covers the reset, the load and the return, so another thread cannot switch
		/// culture between ResetCache and the read. The array returned is the cached one itself and
		/// is shared by all callers.
		/// </summary>
		private static string[] GetLongTimeStrings(CultureInfo culture){
			lock(typeof(k.IIT)){
				IIT.ResetCache(culture);

				if(longTimeStrings==null)
					longTimeStrings=(string[])resources.GetObject("longTimeStrings",culture);

				return longTimeStrings;
			}
		}

		/// <summary>
		/// The enum value is the array index: n gives 0 and M gives 1, up to S at 6, while p, being
		/// -1, raises IndexOutOfRangeException.
		/// </summary>
		public static string z(IIn timeBase,CultureInfo culture){
			return GetLongTimeStrings(culture)[(int)timeBase];
		}
		public static string TK(IIn timeBase){
			return GetLongTimeStrings(CultureInfo.CurrentUICulture)[(int)timeBase];
		}

		private static string[] GetShortTimeStrings(CultureInfo culture){
			lock(typeof(k.IIT)){
				IIT.ResetCache(culture);

				if(shortTimeStrings==null)
					shortTimeStrings=(string[])resources.GetObject("shortTimeStrings",culture);

				return shortTimeStrings;
			}
		}

		public static string Ed(IIn timeBase,CultureInfo culture){
			return GetShortTimeStrings(culture)[(int)timeBase];
		}
		public static string TC(IIn timeBase){
			return GetShortTimeStrings(CultureInfo.CurrentUICulture)[(int)timeBase];
		}

		private static string[][][] GetTimeFormatStrings(CultureInfo culture){
			lock(typeof(k.IIT)){
				IIT.ResetCache(culture);

				if(timeFormatStrings==null)
					timeFormatStrings=(string[][][])resources.GetObject("timeFormatStrings",culture);

				return timeFormatStrings;
			}
		}

		/// <summary>
		/// Picks a pattern at [format][precision][5-maxTimeBase], so R as the largest base takes
		/// slot 0 and each smaller base sits one slot further on. Example: precision M (1) with
		/// maxTimeBase e (3) reads [format][1][2].
		/// </summary>
		public static string W(IIK format,IIn maxTimeBase,IIn precision,CultureInfo culture){
			if(maxTimeBase<precision){
				throw new ArgumentOutOfRangeException("maxTimeBase","maxTimeBase must be greater than or equal to minTimeBase");
			}
			return GetTimeFormatStrings(culture)[(int)format][(int)precision][5-(int)maxTimeBase];
		}
		public static string EE(TimeFormat timeFormat,CultureInfo culture){
			return W(timeFormat.format,timeFormat.maxTimeBase,timeFormat.precision,culture);
		}
		public static string F(IIK format,IIn maxTimeBase,IIn precision){
			if(maxTimeBase<precision){
				throw new ArgumentOutOfRangeException("maxTimeBase","maxTimeBase must be greater than or equal to minTimeBase");
			}
			return GetTimeFormatStrings(CultureInfo.CurrentUICulture)[(int)format][(int)precision][5-(int)maxTimeBase];
		}

		/// <summary>
		/// Seconds per unit for the four fixed-length bases. Month (d) and year (R) vary in length,
		/// so they and the remaining values throw.
		/// </summary>
		public static double Ta(IIn timeBase){
			switch(timeBase){
				case IIn.n:
					return 1;

				case IIn.M:
					return 60;

				case IIn.V:
					return 3600;

				case IIn.e:
					return 24*3600;
			}
			throw new ArgumentOutOfRangeException("timeBase","Only seconds, minutes, hours and days have a defined multiplier");
		}

		/// <summary>
		/// Uses the same lock, reset and lazy-load steps as GetLongTimeStrings, applied to the
		/// relative-name tables.
		/// </summary>
		private static string[] GetShortRelativeTimeNames(CultureInfo culture){
			lock(typeof(k.IIT)){
				IIT.ResetCache(culture);

				if(shortRelativeTimeNames==null)
					shortRelativeTimeNames=(string[])resources.GetObject("shortRelativeTimeNames",culture);

				return shortRelativeTimeNames;
			}
		}
		private static string[][] GetLongRelativeTimeNames(CultureInfo culture){
			lock(typeof(k.IIT)){
				IIT.ResetCache(culture);

				if(longRelativeTimeNames==null)
					longRelativeTimeNames=(string[][])resources.GetObject("longRelativeTimeNames",culture);

				return longRelativeTimeNames;
			}
		}
		private static string[] GetColonRelativeTimeNames(CultureInfo culture){
			lock(typeof(k.IIT)){
				IIT.ResetCache(culture);

				if(colonRelativeTimeNames==null)
					colonRelativeTimeNames=(string[])resources.GetObject("colonRelativeTimeNames",culture);

				return colonRelativeTimeNames;
			}
		}

		public static string Ey(IIn timeBase,CultureInfo culture){
			return GetShortRelativeTimeNames(culture)[(int)timeBase];
		}
		public static string Tm(IIn timeBase){
			return GetShortRelativeTimeNames(CultureInfo.CurrentUICulture)[(int)timeBase];
		}

		/// <summary>
		/// Two-level lookup: the first index is the time base and the second is the IIL value.
		/// </summary>
		public static string L(IIn timeBase,IIL form,CultureInfo culture){
			return GetLongRelativeTimeNames(culture)[(int)timeBase][(int)form];
		}
		public static string EM(IIn timeBase,IIL form){
			return GetLongRelativeTimeNames(CultureInfo.CurrentUICulture)[(int)timeBase][(int)form];
		}

		public static string Ef(IIn timeBase,CultureInfo culture){
			return GetColonRelativeTimeNames(culture)[(int)timeBase];
		}
		public static string TF(IIn timeBase){
			return GetColonRelativeTimeNames(CultureInfo.CurrentUICulture)[(int)timeBase];
		}

		#endregion

		/// <summary>
		/// Returns the year in the given calendar, so a non-Gregorian calendar yields its own year
		/// number.
		/// </summary>
		public static int EK(double time,System.Globalization.Calendar calendar){
			DateTime date = QT(time);
			return calendar.GetYear(date);
		}
		public static int TJ(double time){
			return EK(time,CultureInfo.CurrentUICulture.Calendar);
		}

		/// <summary>
		/// DateTime ticks are 100 ns, so dividing the tick difference by 10,000,000 gives seconds.
		/// Years before 1970 give negative values.
		/// </summary>
		public static double ER(int year,System.Globalization.Calendar calendar){
			DateTime date = new DateTime(year,1,1,calendar);
			return (date-epoch).Ticks/10000000.0;
		}
		public static double Tp(int year){
			return ER(year,CultureInfo.CurrentUICulture.Calendar);
		}

		/// <summary>
		/// The date is subtracted as given, with no Kind conversion, so a UTC value is measured as
		/// if it were on the local clock.
		/// </summary>
		public static double Qg(DateTime date){
			return (date-epoch).Ticks/10000000.0;
		}

		/// <summary>
		/// Truncates date to the start of its precision unit in the given calendar and returns that
		/// time in seconds. Example: 14:37:52 becomes 14:00:00 with V, the first of the month with
		/// d, and 1 January with R, while p and S throw.
		/// </summary>
		public static double x(DateTime date,IIn precision,System.Globalization.Calendar calendar){
			switch(precision){
				case IIn.n:
					// The year, month and day come from the given calendar, and the DateTime
					// constructor reads them back in that same calendar.
					return Qg(new DateTime(calendar.GetYear(date),calendar.GetMonth(date),calendar.GetDayOfMonth(date),
						calendar.GetHour(date),
						calendar.GetMinute(date),
						calendar.GetSecond(date),0,calendar));
				case IIn.M:
					return Qg(new DateTime(calendar.GetYear(date),calendar.GetMonth(date),calendar.GetDayOfMonth(date),
						calendar.GetHour(date),
						calendar.GetMinute(date),0,0,calendar));
				case IIn.V:
					return Qg(new DateTime(calendar.GetYear(date),calendar.GetMonth(date),calendar.GetDayOfMonth(date),
						calendar.GetHour(date),0,0,0,calendar));
				case IIn.e:
					return Qg(new DateTime(calendar.GetYear(date),calendar.GetMonth(date),calendar.GetDayOfMonth(date),calendar));
				case IIn.d:
					return Qg(new DateTime(calendar.GetYear(date),calendar.GetMonth(date),1,calendar));
				case IIn.R:
					return Qg(new DateTime(calendar.GetYear(date),1,1,calendar));
			}
			throw new ArgumentOutOfRangeException("precision","Illegal TimeBase supplied");
		}
		public static double Et(DateTime date,IIn precision){
			return x(date,precision,CultureInfo.CurrentUICulture.Calendar);
		}

		/// Convert an absolute time in seconds to a local DateTime
		public static DateTime QT(double time){
			// Casting to long truncates toward zero at 100 ns resolution: 1.5 seconds becomes
			// 15,000,000 ticks. Negative times land before the epoch.
			TimeSpan offset = new TimeSpan((long)(time*10000000.0));

			return epoch+offset;
		}

		/// <summary>
		/// Chooses the largest field that must be shown by comparing date with reference in the
		/// culture's calendar, then formats date with that pattern and returns the chosen base.
		/// </summary>
		public static IIn q(DateTime reference,DateTime date,IIK format,IIn precision,out string text,CultureInfo culture){
			System.Globalization.Calendar calendar = culture.Calendar;
			IIn maxTimeBase = IIn.R;

			// Each match steps the base down one: the same year gives d, a matching month as well
			// gives e, and a matching day as well gives V. The month is compared only when the
			// years match, so the same month in a different year stays at R.
			if(calendar.GetYear(reference)==calendar.GetYear(date)){
				--maxTimeBase;
				if(calendar.GetMonth(reference)==calendar.GetMonth(date)){
					--maxTimeBase;
					if(calendar.GetDayOfMonth(reference)==calendar.GetDayOfMonth(date)){
						--maxTimeBase;
					}
				}
			}
			// Lifts the base to at least precision so that W's check passes. Example: the same day
			// with precision e starts at V, is lifted to e, and reads slot [format][3][2].
			maxTimeBase = (IIn)(Math.Max((int)precision,(int)maxTimeBase));

			string pattern = W(format,maxTimeBase,precision,culture);
			text = (date).ToString(pattern,culture);
			return(maxTimeBase);
		}
		public static IIn V(DateTime reference,DateTime date,IIK format,IIn precision,out string text){
			return q(reference,date,format,precision,out text,CultureInfo.CurrentUICulture);
		}

		/// <summary>
		/// Works like q but appends the text to builder, and the returned base tells the caller
		/// which fields were written.
		/// </summary>
		public static IIn v(DateTime reference,DateTime date,IIK format,IIn precision,System.Text.StringBuilder builder,CultureInfo culture){
			string text;
			IIn maxTimeBase = q(reference,date,format,precision,out text,culture);
			builder.Append(text);
			return(maxTimeBase);
		}
		public static IIn a(DateTime reference,DateTime date,IIK format,IIn precision,System.Text.StringBuilder builder){
			string text;
			IIn maxTimeBase = q(reference,date,format,precision,out text,CultureInfo.CurrentUICulture);
			builder.Append(text);
			return(maxTimeBase);
		}

		/// <summary>
		/// W runs before formatting, so a maxTimeBase below precision throws and nothing is
		/// appended.
		/// </summary>
		public static void f(double time,IIK format,IIn maxTimeBase,IIn precision,System.Text.StringBuilder builder,CultureInfo culture){
			DateTime date = QT(time);
			builder.Append(date.ToString(IIT.W(format,maxTimeBase,precision,culture),culture));
		}
		public static void x(double time,IIK format,IIn maxTimeBase,IIn precision,System.Text.StringBuilder builder){
			f(time,format,maxTimeBase,precision,builder,CultureInfo.CurrentUICulture);
		}

		public static string Y(double time,IIK format,IIn maxTimeBase,IIn precision,CultureInfo culture){
			DateTime date = QT(time);
			string pattern = IIT.W(format,maxTimeBase,precision,culture);
			return date.ToString(pattern,culture);
		}
		public static string I(double time,IIK format,IIn maxTimeBase,IIn precision){
			return Y(time,format,maxTimeBase,precision,CultureInfo.CurrentUICulture);
		}

		public static void s(double time,TimeFormat timeFormat,System.Text.StringBuilder builder,CultureInfo culture){
			f(time,timeFormat.format,timeFormat.maxTimeBase,timeFormat.precision,builder,culture);
		}
		public static void s(double time,TimeFormat timeFormat,System.Text.StringBuilder builder){
			f(time,timeFormat.format,timeFormat.maxTimeBase,timeFormat.precision,builder,CultureInfo.CurrentUICulture);
		}

		public static string d(double time,TimeFormat timeFormat,CultureInfo culture){
			return Y(time,timeFormat.format,timeFormat.maxTimeBase,timeFormat.precision,culture);
		}
		public static string EC(double time,TimeFormat timeFormat){
			return Y(time,timeFormat.format,timeFormat.maxTimeBase,timeFormat.precision,CultureInfo.CurrentUICulture);
		}

		/// <summary>
		/// The AbsTime overloads from here on pass time.Ih() to the double-based overloads, with
		/// the other arguments unchanged.
		/// </summary>
		public static void A(GaltaVan.Util.AbsTime time,IIK format,IIn maxTimeBase,IIn precision,System.Text.StringBuilder builder,CultureInfo culture){
			f(time.Ih(),format,maxTimeBase,precision,builder,culture);
		}
		public static void p(GaltaVan.Util.AbsTime time,IIK format,IIn maxTimeBase,IIn precision,System.Text.StringBuilder builder){
			x(time.Ih(),format,maxTimeBase,precision,builder);
		}

		public static string I(GaltaVan.Util.AbsTime time,IIK format,IIn maxTimeBase,IIn precision,CultureInfo culture){
			return Y(time.Ih(),format,maxTimeBase,precision,culture);
		}
		public static string l(GaltaVan.Util.AbsTime time,IIK format,IIn maxTimeBase,IIn precision){
			return I(time.Ih(),format,maxTimeBase,precision);
		}

		public static void t(GaltaVan.Util.AbsTime time,TimeFormat timeFormat,System.Text.StringBuilder builder,CultureInfo culture){
			s(time.Ih(),timeFormat,builder,culture);
		}
		public static void Aw(GaltaVan.Util.AbsTime time,TimeFormat timeFormat,System.Text.StringBuilder builder){
			s(time.Ih(),timeFormat,builder);
		}

		public static string AA(GaltaVan.Util.AbsTime time,TimeFormat timeFormat,CultureInfo culture){
			return d(time.Ih(),timeFormat,culture);
		}
		public static string ES(GaltaVan.Util.AbsTime time,TimeFormat timeFormat){
			return EC(time.Ih(),timeFormat);
		}

		private IIT(){}

		#region Resources

		/// <summary>
		/// Pattern table in the [format][precision][5-maxTimeBase] layout W uses. In each format,
		/// the precision n row has four patterns (for R, d, e and V), the d row has two (R and d),
		/// and the R row has one. Example: [0][0][3] is H:mm:ss, which shows only the time of day.
		/// </summary>
		static private string[][][] defaultTimeFormatStrings = {
			new string[][]{
				 new string[]{
					"M/d/yy H:mm:ss",
					"M/d H:mm:ss",
					"M/d H:mm:ss",
					"H:mm:ss"
				},
				new string[]{
					"M/d/yy H:mm",
					"M/d H:mm",
					"M/d H:mm",
					"H:mm"
				},
				new string[]{
					"M/d/yy H:mm",
					"M/d H:mm",
					"M/d H:mm",
					"H:mm"
				},
				new string[]{
					"M/d/yy",
					"M/d",
					"M/d"
				},
				new string[]{
					"M/d/yy",
					"M/d"
				},
				new string[]{
					"yy"
				}
			},
			new string[][]{
				new string[]{
					"MMM dd, yyyy H:mm:ss",
					"MMM dd H:mm:ss",
					"MMM dd H:mm:ss",
					"H:mm:ss",
				},
				new string[]{
					"MMM dd, yyyy H:mm",
					"MMM dd H:mm",
					"MMM dd H:mm",
					"H:mm",
				},
				new string[]{
					"MMM dd, yyyy H:mm",
					"MMM dd H:mm",
					"MMM dd H:mm",
					"H:mm",
				},
				new string[]{
					"MMM dd, yyyy",
					"MMM dd",
					"MMM dd",
				},
				new string[]{
					"MMM, yyyy",
					"MMM"
				},
				new string[]{
					"yyyy",
				}
			},
			new string[][]{
				new string[]{
					"MMMM dd, yyyy H:mm:ss",
					"MMMM dd H:mm:ss",
					"MMMM dd H:mm:ss",
					"H:mm:ss",
				},
				new string[]{
					"MMMM dd, yyyy H:mm",
					"MMMM dd H:mm",
					"MMMM dd H:mm",
					"H:mm",
				},
				new string[]{
					"MMMM dd, yyyy H:mm",
					"MMMM dd H:mm",
					"MMMM dd H:mm",
					"H:mm",
				},
				new string[]{
					"MMMM dd, yyyy",
					"MMMM dd",
					"MMMM dd",
				},
				new string[]{
					"MMMM, yyyy",
					"MMMM"
				},
				new string[]{
					"yyyy",
				}
			},
			new string[][]{
				new string[]{
					"dddd, MMMM dd, yyyy H:mm:ss",
					"dddd, MMMM dd H:mm:ss",
					"dddd, MMMM dd H:mm:ss",
					"H:mm:ss",
				},
				new string[]{
					"dddd, MMMM dd, yyyy H:mm",
					"dddd, MMMM dd H:mm",
					"dddd, MMMM dd H:mm",
					"H:mm",
				},
				new string[]{
					"dddd, MMMM dd, yyyy H:mm",
					"dddd, MMMM dd H:mm",
					"dddd, MMMM dd H:mm",
					"H:mm",
				},
				new string[]{
					"dddd, MMMM dd, yyyy",
					"dddd, MMMM dd",
					"dddd, MMMM dd",
				},
				new string[]{
					"MMMM, yyyy",
					"MMMM"
				},
				new string[]{
					"yyyy",
				}
			},
		};

		static private string[] shortTimeNames = {"s","min","hour","day","month","year"};

		static private string[] longTimeNames = {"seconds","minutes","hours","days","months","years"};

		static private string[] swedishTimeNames = {"sekunder","minuter","timmar","dagar","månader","år"};

		static private string[] shortRelativeNames = {"s","min","h","d"};

		/// <summary>
		/// Holds one name pair per base from seconds to days, laid out [timeBase][form] like the
		/// table that L and EM index.
		/// </summary>
		static private string[][] longRelativeNames = {
			new string[]{"second","seconds"},
			new string[]{"minute","minutes"},
			new string[]{"hour","hours"},
			new string[]{"day","days"},
		};
		static private string[] colonRelativeNames = new string[]{"",":",":",""};
		#endregion

	}
}
