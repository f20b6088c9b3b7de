/*
 * Produces the display text for one named column of a compared resource call stack, covering live,
 * new-live and allocated counts and bytes, both for the stack itself and for its associated
 * figures. The constructor passes the stack, time span and two flags to the base class AQ and
 * keeps its own reference to the stack, which the GetPlainFieldText override reads. Allocated
 * figures become per-second rates over the inherited J when the inherited flag N is set.
 */
using System;
using GaltaVan.Profiler.Memory;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.ResourceTracker;
using System.Globalization;

namespace H
{
    internal sealed class pFM : AQ
    {
        /// <summary>
        /// The stack may be null; GetPlainFieldText then returns "?" for any field name instead of
        /// reading it.
        /// </summary>
        public pFM(ComparedResourceCallStack info, TimeSpan timeSpan, bool allocationRate, bool largeBytesCount)
            : base(info, timeSpan, allocationRate, largeBytesCount)
        {
            m_info = info;
        }

        /// <summary>
        /// Matches field by exact, case-sensitive name and passes cultureInfo through unchanged.
        /// Instance figures go to KF.Qk and byte figures go to KF.QG, while rates go to KF.q with a
        /// format string.
        /// </summary>
        protected override string GetPlainFieldText(string field, CultureInfo cultureInfo)
        {
            // A null field throws NullReferenceException here, before the null check on m_info.
            s.Debug("GetFieldText enter: " + field.ToString() + " " + (m_info != null ? m_info.GetType().ToString() : "(null)"));

            if (m_info == null)
                return "?";

            // The first six cases read through this ComparedInstanceSetCallStack view of the
            // stack, and the Associated cases read m_info directly.
            ComparedInstanceSetCallStack callStack = m_info;

            switch (field)
            {
                case "LiveInstancesCount":
                    {
                        return KF.Qk(callStack.LiveInstancesCount, cultureInfo);
                    }
                case "LiveBytesCount":
                    {
                        return KF.QG(callStack.LiveBytesCount, cultureInfo);
                    }
                case "NewLiveInstancesCount":
                    {
                        return KF.Qk(callStack.NewLiveInstancesCount, cultureInfo);
                    }
                case "NewLiveBytesCount":
                    {
                        return KF.QG(callStack.NewLiveBytesCount, cultureInfo);
                    }
                case "AllocatedInstancesCount":
                    {
                        // With N set, 300 allocations over a J of 60 seconds gives 5, formatted
                        // with "N2". The division is floating point, so a zero-length J gives
                        // Infinity or NaN instead of throwing.
                        if (N)
                            return KF.q(callStack.AllocatedInstancesCount / J.TotalSeconds, "N2", cultureInfo);
                        else
                            return KF.Qk(callStack.AllocatedInstancesCount, cultureInfo);
                    }
                case "AllocatedBytesCount":
                    {
                        // The byte rate follows the same rule but is formatted with "N1".
                        if (N)
                            return KF.q(callStack.AllocatedBytesCount / J.TotalSeconds, "N1", cultureInfo);
                        else
                            return KF.QG(callStack.AllocatedBytesCount, cultureInfo);
                    }
                case "AssociatedLiveInstancesCount":
                    {
                        return KF.Qk(m_info.AssociatedLiveInstancesCount, cultureInfo);
                    }
                case "AssociatedLiveBytesCount":
                    {
                        return KF.QG(m_info.AssociatedLiveBytesCount, cultureInfo);
                    }
                case "AssociatedNewLiveInstancesCount":
                    {
                        return KF.Qk(m_info.AssociatedNewLiveInstancesCount, cultureInfo);
                    }
                case "AssociatedNewLiveBytesCount":
                    {
                        return KF.QG(m_info.AssociatedNewLiveBytesCount, cultureInfo);
                    }
                case "AssociatedAllocatedInstancesCount":
                    {
                        if (N)
                            return KF.q(m_info.AssociatedAllocatedInstancesCount / J.TotalSeconds, "N2", cultureInfo);
                        else
                            return KF.Qk(m_info.AssociatedAllocatedInstancesCount, cultureInfo);
                    }
                case "AssociatedAllocatedBytesCount":
                    {
                        if (N)
                            return KF.q(m_info.AssociatedAllocatedBytesCount / J.TotalSeconds, "N1", cultureInfo);
                        else
                            return KF.QG(m_info.AssociatedAllocatedBytesCount, cultureInfo);
                    }
                // Any name outside these twelve is logged and rejected with an ArgumentException
                // that names the field parameter.
                default:
                    s.Debug("GetFieldText failed");
                    throw new ArgumentException("Invalid field supplied", "field");
            }
        }

        /// <summary>
        /// The same object that was passed to the base constructor, read on every GetPlainFieldText
        /// call.
        /// </summary>
        ComparedResourceCallStack m_info;
        private static readonly ILogger s = GaltaVan.Diagnostics.LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackInfoBuilder");
    }
}
