/*
 * Starts hang detection by handing itself and an optional details string to the shared
 * HangMonitor, and returns the IDisposable that monitor gives back. Before each start it records a
 * sample of the calling stack, keeps only the first one that succeeds, and exposes it through
 * TypicalWouldBeStackTrace.
 */
using System;
using GaltaVan.Util.Collections;

using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
    public class HangDetector
    {
        private static readonly IDetailedLogger dbgLogger = LoggerManager.GetLogger(typeof(HangDetector));
        StackTraceSample m_typicalWouldBeStack;

        internal StackTraceSample TypicalWouldBeStackTrace
        {
            get { return m_typicalWouldBeStack; }
        }

        private void ManageTypicalStack()
        {
            // A failed capture is swallowed and leaves the field null, so the next call tries
            // again.
            if (m_typicalWouldBeStack == null)
                try
                {
                    m_typicalWouldBeStack = StackTraceSample.TraceCurrentStack(2);
                }
                catch (Exception) { ; }
        }

        public IDisposable CommenceDetection(string details)
        {
            this.ManageTypicalStack();
            return HangMonitor.Instance.CommenceDetection(this, details);
        }

        public IDisposable CommenceDetection()
        {
            this.ManageTypicalStack();
            return HangMonitor.Instance.CommenceDetection(this, null);
        }
    }
}
