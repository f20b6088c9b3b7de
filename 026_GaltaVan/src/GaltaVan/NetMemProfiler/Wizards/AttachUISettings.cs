using System;

namespace GaltaVan.NetMemProfiler.Wizards
{
    /// <summary>
    /// How the attach page attaches to the selected process.
    /// </summary>
    public class AttachUISettings
    {
        /// <summary>
        /// True to attach through the profiling API; false to attach without it, which
        /// gives no instance tracking.
        /// </summary>
        public bool AttachUsingAPI { get; set; }
    }
}
