namespace GaltaVan.Profiler.Presenters
{
    using System.Globalization;
    using System.Threading;

    /// <summary>
    /// Singleton class used to ensure that the same culture is always used when
    /// presenting profiler output as text. 
    /// </summary>
    /// <remarks>
    /// For example US-style commas and decimal points.
    /// </remarks>
    public sealed class ProfilerCultureInfo
    {
        private static CultureInfo CustomCulture;
        private static CultureInfo SystemCulture;
        private ProfilerCultureInfo()
        { }

        public static void Init()
        {
            // Only the first call has an effect, so the system culture saved is the one current at
            // that moment.
            if (CustomCulture == null)
            {
                CustomCulture = CultureInfo.CreateSpecificCulture("en-US");
                // Saved before the switch below, so it keeps the machine's own culture for callers
                // that need it.
                SystemCulture = CultureInfo.CurrentCulture;
                // Sets the default for threads created later; the line after covers the calling
                // thread, which already has a culture.
                CultureInfo.DefaultThreadCurrentCulture = CustomCulture;
                Thread.CurrentThread.CurrentCulture = CustomCulture;
            }
        }

        public static CultureInfo CurrentCulture
        {
            get
            {
                // Before Init these fall back to the thread's own culture, so output may differ
                // until Init has run.
                if (CustomCulture == null)
                    return CultureInfo.CurrentCulture;

                return CustomCulture;
            }
        }

        public static CultureInfo CurrentUICulture
        {
            get
            {
                if (CustomCulture == null)
                    return CultureInfo.CurrentUICulture;

                return CustomCulture;
            }
        }

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static CultureInfo CurrentSystemCulture => SystemCulture;
    }
}
