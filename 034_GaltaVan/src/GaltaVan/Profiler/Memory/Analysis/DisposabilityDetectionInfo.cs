/*
 * Carries the outcome of dispose-method detection for one catalogued type: the method signatures
 * found plus three flags, all set once by the constructor and read through readonly fields.
 */
using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Result of Dipose type detection.
    /// </summary>
    internal class DisposabilityDetectionInfo
    {
        /// <summary>
        /// Signatures in the Name(bool,int) form. They are sorted when the type is linked to a
        /// runtime type; otherwise they are the collected method names, unsorted.
        /// </summary>
        public readonly string[] InvokedMethods;

        public readonly bool SuppressionFactsUnavailable;

        public readonly bool UnsafeCallToSuppress;

        public readonly bool SafeDisposalPattern;

        internal DisposabilityDetectionInfo(string[] invokedMethods, bool suppressionFactsAvailable, 
                                            bool unsafeCallToSuppress, bool safeDisposalPattern)
        {
            this.InvokedMethods = invokedMethods;
            this.SuppressionFactsUnavailable = suppressionFactsAvailable;
            this.UnsafeCallToSuppress = unsafeCallToSuppress;
            this.SafeDisposalPattern = safeDisposalPattern;
        }
    }
}
