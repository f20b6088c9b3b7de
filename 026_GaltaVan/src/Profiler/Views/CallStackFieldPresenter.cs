/*
 * Turns one named field of a compared call stack into display text for a given culture. The
 * constructor hands the call stack and options to the InfoBuilder base and keeps its own typed
 * reference. GetPlainFieldText switches on the field name, reads the matching count and formats it
 * through NumberFormatter. The four allocation fields divide their count by b.TotalSeconds when P
 * is true, and show the plain count otherwise.
 */
using System;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Diagnostics;

namespace Profiler.Views
{
    internal sealed class CallStackFieldPresenter : InfoBuilder
    {
        /// <summary>
        /// A null value makes GetPlainFieldText return "?" instead of throwing.
        /// </summary>
        private ComparedResourceCallStack callStack;

        public CallStackFieldPresenter(ComparedResourceCallStack cs, TimeSpan duration,
            bool displayMemoryRateChanges, bool displayLive) :
            base(cs, duration, displayMemoryRateChanges, displayLive)
        {
            this.callStack = cs;
        }

        protected override string GetPlainFieldText(string field, System.Globalization.CultureInfo cultureInfo)
        {
            // The conditional keeps the log line from calling GetType on a null call stack, but
            // field.ToString() still throws if the field name is null.
            m_Logger.Debug(@"GetFieldText enter: " + field.ToString() + " " + (callStack != null ? callStack.GetType().ToString() : "(null)"));
            if (callStack == null)
                return "?";

            switch (field)
            {
                // The first six fields need the stack to be a ComparedInstanceSetCallStack, and
                // any other subtype makes the cast throw InvalidCastException. The Associated
                // fields below read the declared type directly.
                case "LiveInstancesCount":
                    return NumberFormatter.NN(((ComparedInstanceSetCallStack)this.callStack).LiveInstancesCount, cultureInfo);
                case "LiveBytesCount":
                    return NumberFormatter.NO(((ComparedInstanceSetCallStack)this.callStack).LiveBytesCount, cultureInfo);
                case "NewLiveInstancesCount":
                    return NumberFormatter.NN(((ComparedInstanceSetCallStack)this.callStack).NewLiveInstancesCount, cultureInfo);
                case "NewLiveBytesCount":
                    return NumberFormatter.NO(((ComparedInstanceSetCallStack)this.callStack).NewLiveBytesCount, cultureInfo);
                case "AllocatedInstancesCount":
                    // With P true, an allocated count of 300 and b.TotalSeconds of 60 give 5,
                    // passed on with format "N2". The byte cases use "N1" instead.
                    if (P)
                        return NumberFormatter.I(
                            (((ComparedInstanceSetCallStack)this.callStack).AllocatedInstancesCount) / b.TotalSeconds, "N2", cultureInfo);
                    else
                        return NumberFormatter.NN(((ComparedInstanceSetCallStack)this.callStack).AllocatedInstancesCount, cultureInfo);
                case "AllocatedBytesCount":
                    if (P)
                        return NumberFormatter.I(
                            (((ComparedInstanceSetCallStack)this.callStack).AllocatedBytesCount) / b.TotalSeconds, "N1", cultureInfo);
                    else
                        return NumberFormatter.NO(((ComparedInstanceSetCallStack)this.callStack).AllocatedBytesCount, cultureInfo);
                case "AssociatedLiveInstancesCount":
                    return NumberFormatter.NN(this.callStack.AssociatedLiveInstancesCount, cultureInfo);
                case "AssociatedLiveBytesCount":
                    return NumberFormatter.NO(this.callStack.AssociatedLiveBytesCount, cultureInfo);
                case "AssociatedNewLiveInstancesCount":
                    return NumberFormatter.NN(this.callStack.AssociatedNewLiveInstancesCount, cultureInfo);
                case "AssociatedNewLiveBytesCount":
                    return NumberFormatter.NO(this.callStack.AssociatedNewLiveBytesCount, cultureInfo);
                case "AssociatedAllocatedInstancesCount":
                    if (P)
                        return NumberFormatter.I(
                            (this.callStack.AssociatedAllocatedInstancesCount) / b.TotalSeconds, "N2", cultureInfo);
                    else
                        return NumberFormatter.NN(this.callStack.AssociatedAllocatedInstancesCount, cultureInfo);
                   
                case "AssociatedAllocatedBytesCount":
                    if (P)
                        return NumberFormatter.I(
                            (this.callStack.AssociatedAllocatedBytesCount) / b.TotalSeconds, "N1", cultureInfo);
                    else
                        return NumberFormatter.NO(this.callStack.AssociatedAllocatedBytesCount, cultureInfo);

                // The switch compares names exactly, so an unknown or differently cased field name
                // is logged and then rejected with an ArgumentException that names the field
                // parameter.
                default:
                      m_Logger.Debug(@"GetFieldText failed");
                    throw new ArgumentException("Invalid field supplied", "field");
            }

        }

        /// <summary>
        /// Shared by all instances for the entry and failure messages above.
        /// </summary>
        private static readonly ILogger m_Logger =
            LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackInfoBuilder");
    }
}
