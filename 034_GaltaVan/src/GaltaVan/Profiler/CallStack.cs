using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A call stack of a profiled process, read through the process' call tree. One instance is
    /// made per process and re-pointed at each call stack id in turn (SetCallStackId), so that
    /// none is allocated per entry.
    /// </summary>
    public class CallStack
    {
        private readonly ProfiledProcess process;

        private CallStackId callStackId;

        public CallStack(ProfiledProcess process)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            this.process = process;
        }

        /// <summary>
        /// The id of the call stack this instance currently stands for.
        /// </summary>
        public CallStackId B
        {
            get { return this.callStackId; }
        }

        public void SetCallStackId(CallStackId callStackId)
        {
            this.callStackId = callStackId;
        }
    }
}
