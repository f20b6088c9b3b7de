using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// A snapshot of the progress of an operation: its message, the percentage when the total is
    /// known, whether it may be cancelled, and the progress of the child operation running in it.
    /// </summary>
    [Serializable]
    public sealed class OpProgress
    {
        /// <summary>
        /// The last percentage reported by the comparison analysis; reset before each analysis run.
        /// </summary>
        internal static int? lastAnalysisPercentage;

        private readonly string message;
        private readonly int? progressPercentage;
        private readonly ProgressType progressType;
        private readonly bool allowCancel;
        private readonly OpProgress childProgress;

        public OpProgress(string message, ProgressType progressType, int? progressPercentage, bool allowCancel, OpProgress childProgress)
        {
            this.message = message ?? "";
            this.progressType = progressType;
            this.progressPercentage = progressPercentage;
            this.allowCancel = allowCancel;
            this.childProgress = childProgress;
        }

        public string Message => message;

        public ProgressType ProgressType => progressType;

        /// <summary>
        /// The percentage (0 to 100), or null when the total is not known.
        /// </summary>
        public int? ProgressPercentage => progressPercentage;

        public bool AllowCancel => allowCancel;

        public OpProgress ChildProgress => childProgress;
    }
}
