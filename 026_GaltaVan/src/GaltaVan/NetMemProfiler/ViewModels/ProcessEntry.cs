/*
 * Wraps a ProcessInfo together with a flag that marks the profiled process, produces a display
 * string for process lists, and passes disposal through to the wrapped info.
 */
using System;

using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class ProcessEntry : IDisposable
     {
        /// <summary>
        /// The entry owns this object, because Dispose releases it, so the entry must not be used
        /// after it is disposed.
        /// </summary>
        private readonly ProcessInfo m_processInfo;

        private readonly bool m_isProfiledProcess;

        internal ProcessEntry(ProcessInfo processInfo, bool isProfiledProcess)
        {
            m_processInfo = processInfo;
            m_isProfiledProcess = isProfiledProcess;
        }

        internal bool IsProfiledProcess
        {
            get { return m_isProfiledProcess; }
        }

        public override string ToString()
        {
            string procName = m_processInfo.ProcessName;
            try
            {
                // This drops any directory part of the name. If the call throws a non-fatal
                // exception, the full original name is used instead.
                procName = System.IO.Path.GetFileName(procName);
            }
            catch (Exception x)
            {
                if (ExceptionManager.IsFatalException(x))
                    throw;
            }

            // The profiled flag is checked before IsManaged. For example, a managed process with
            // Id 42 and name C:\apps\app.exe shows as "Profiled process [app.exe, PID:42]" when
            // flagged, and as ".NET process [app.exe, PID:42]" otherwise.
            if (m_isProfiledProcess)
            {
                return string.Format("Profiled process [{0}, PID:{1}]",
                    procName, m_processInfo.Id);
            }
            else if (m_processInfo.IsManaged)
            {
                return string.Format(".NET process [{0}, PID:{1}]",
                    procName, m_processInfo.Id);
            }
            else
            {
                return string.Format("Unmanaged process [{0}, PID:{1}]",
                    procName, m_processInfo.Id);
            }
        }

        internal ProcessInfo ProcessInfo
        {
            get { return m_processInfo; }
        }

        public void Dispose()
        {
            m_processInfo.Dispose();
        }
    }
}
