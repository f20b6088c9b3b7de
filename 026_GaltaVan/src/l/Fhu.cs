/*
 * Static helpers for a profiler UI. They store a "don't show again" date in registry-backed
 * settings, run a background operation while a form-based waiter blocks, show warning boxes, open
 * a web address and build display text for session kinds. The static constructor registers the
 * single settings entry before anything reads it. StoredDate writes that entry as round-trip text
 * and parses it back.
 */
namespace l
{
    using GaltaVan.Diagnostics;
    using GaltaVan.NetMemProfiler;
    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Presenters;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public static class Fhu
    {
        /// <summary>
        /// Registry-backed store; the key used by StoredDate must be registered through
        /// InitSettings first, which the static constructor does.
        /// </summary>
        private static ProfilerSettingsProvider settings;
        private static IAsyncOpWaiter asyncOpWaiter;
        private static readonly TimeSpan checkInterval;

        static Fhu()
        {
            // One-element entry list with a null default, handed to InitSettings once the provider
            // exists.
            ProfilerSettingsProvider.SettingsEntry[] entryArray1 = new ProfilerSettingsProvider.SettingsEntry[1];
            entryArray1[0] = new ProfilerSettingsProvider.SettingsEntry(@"FirstRunForm_DontShowAgain",null);
            Fhu.settings = new ProfilerRegistrySettingsProvider(false);
            Fhu.asyncOpWaiter = new FormAsyncOpWaiter<Fhv>();
            Fhu.checkInterval = TimeSpan.FromDays((double) 7.0);
            Fhu.settings.InitSettings(entryArray1);
        }

        private static DateTime? StoredDate
        {
            get
            {
                // Missing, empty or non-string values all yield null without attempting a parse.
                string text = Fhu.settings[@"FirstRunForm_DontShowAgain"] as string;
                if (!string.IsNullOrEmpty(text))
                {
                    try
                    {
                        return DateTime.Parse(text, CultureInfo.InvariantCulture);
                    }
                    catch (Exception exception)
                    {
                        // Only fatal exceptions escape, so a malformed stored date reads as null
                        // instead of failing the caller.
                        if (ExceptionManager.IsFatalException(exception))
                        {
                            throw;
                        }
                    }
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // The "o" format keeps full precision and the date kind, and the getter parses
                    // it with the same invariant culture.
                    Fhu.settings[@"FirstRunForm_DontShowAgain"] = value.Value.ToString(@"o", CultureInfo.InvariantCulture);
                }
                else
                {
                    Fhu.settings[@"FirstRunForm_DontShowAgain"] = null;
                }
            }
        }

        /// <summary>
        /// Runs Fns.P on the thread pool and blocks through asyncOpWaiter until it finishes; if the
        /// task faulted, reading Result throws an AggregateException.
        /// </summary>
        internal static Fnc hh(bool flag)
        {
            Task<Fnc> op = TaskEx.Run<Fnc>(delegate {
                return Fns.P(flag);
            });
            Fhu.asyncOpWaiter.WaitForOperation(new GaltaVan.Threading.AsyncOp(op, null), null);
            return op.Result;
        }

        internal static void hG(string message)
        {
            MessageBox.Show(message, @"Netprofiler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        public static string I { get; }

        internal static void Dq()
        {
            ProcessStartInfo info1 = new ProcessStartInfo(@"http://www.profiler-vendor.example/profiler", @"");
            // Shell execution lets the system's default handler open the address; a Win32Exception
            // from a missing handler is swallowed, so launch failure is silent.
            info1.UseShellExecute = true;
            try
            {
                Process.Start(info1);
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        /// For kind U, a count of 1 gives the bracketed singular text and 3 gives "3 sessions"; any
        /// kind without a case returns the product title.
        /// </summary>
        internal static string H(Fne kind, int count)
        {
            switch (kind)
            {
                case Fne.c:
                    return count.ToString(ProfilerCultureInfo.CurrentCulture);

                case Fne.U:
                    if (count == 1)
                    {
                        return @"[1 session]";
                    }
                    return string.Format(ProfilerCultureInfo.CurrentCulture, @"{0} sessions", count);

                case Fne.G:
                    return @"Checking session list";

                case Fne.P:
                    return Fnd.Q(5L, count, 6, 1407773985);
            }
            return @"Net Profiler";
        }

        /// <summary>
        /// Kind P ignores text and returns fixed output from Fnd.Q; other kinds pass text to Fpz.r
        /// along with Environment.NewLine.
        /// </summary>
        internal static string d(Fne kind, string text)
        {
            if (kind == Fne.P)
            {
                return Fnd.Q(0L, 10, 8, 1407774144);
            }
            return Fpz.r(text, 10, 2, 0, Environment.NewLine);
        }

        private enum Stage
        {
            None = 0,
            First = 1,
            Second = 2,
            Third = 3,
            Fourth = 4,
            Fifth = 5
        }

        private enum Mode
        {
            Default = 0,
            Alternate = 1,
            Other = 2
        }
    }
}
