/*
 * Turns one resource call stack into display text for a requested field id, formatting the numbers
 * with the given culture. It handles the live, new-live and allocated instance and byte counts.
 * Allocated counts can be shown as a per-second rate over the time between the two snapshots.
 */
using System;
using System.Globalization;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using GaltaVan.NetMemProfiler.Application.Util;

namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
    /// <summary>
    /// Builds a text summary for a call stack.
    /// </summary>
    internal class ResourceCallStackInfoBuilder : InfoBuilder
    {
        #region Constructors.

        /// <summary>
        /// Creates a new ResourceCallStackInfoBuilder instance.
        /// </summary>
        public ResourceCallStackInfoBuilder( 
            ComparedResourceCallStack callStack, 
            TimeSpan timeBetweenSnapShots, 
            bool showPerSec,
            bool showUtilPercent, 
            FormattedTextBuilder contentsBuilder ) : base(callStack, timeBetweenSnapShots, showPerSec, showUtilPercent, contentsBuilder )
        {
            this.callStack = callStack;
        }

        #endregion Constructors.

        #region Private types.

        private static readonly ILogger dbgLogger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackInfoBuilder" );

        #endregion Privat Types.

        #region Private current variables.

        /// <summary>
        /// The call stack whose counts are formatted; when it is null, every field reads "?".
        /// </summary>
        private ComparedResourceCallStack callStack;

        #endregion Private current variables.

        #region Protected properties.

        /// <summary>
        /// Returns "?" when there is no call stack, and throws ArgumentException for any field id
        /// not listed in the switch.
        /// </summary>
        protected override string GetPlainFieldText( string fieldId, CultureInfo cultureInfo )
        {
            dbgLogger.Debug( "GetFieldText enter: " + fieldId + " " + (callStack != null ? callStack.GetType().ToString() : "(null)") );

            if ( callStack == null )
                return "?";

            switch ( fieldId )
            {
                case nameof( ComparedResourceCallStack.LiveInstancesCount ):
                    return FieldFormatHelper.FormatNumber( ((ComparedInstanceSetCallStack)callStack).LiveInstancesCount, cultureInfo );
                case nameof( ComparedResourceCallStack.LiveBytesCount ):
                    return FieldFormatHelper.FormatNumber( ((ComparedInstanceSetCallStack)callStack).LiveBytesCount, cultureInfo );
                case nameof( ComparedResourceCallStack.NewLiveInstancesCount ):
                    return FieldFormatHelper.FormatNumber( ((ComparedInstanceSetCallStack)callStack).NewLiveInstancesCount, cultureInfo );
                case nameof( ComparedResourceCallStack.NewLiveBytesCount ):
                    return FieldFormatHelper.FormatNumber( ((ComparedInstanceSetCallStack)callStack).NewLiveBytesCount, cultureInfo );
                case nameof( ComparedResourceCallStack.AllocatedInstancesCount ):
                    // A rate divides the count by the snapshot interval in seconds: 300
                    // allocations over 60 s gives 5, shown with N2 as 5.00, while byte rates use
                    // N1. The double? cast keeps a null count null. A zero interval makes the
                    // division yield infinity, or NaN for a zero count.
                    if ( ShowPerSec )
                        return FieldFormatHelper.FormatNumber( (double?)((ComparedInstanceSetCallStack)callStack).AllocatedInstancesCount / TimeBetweenSnapShots.TotalSeconds, "N2", cultureInfo );
                    else
                        return FieldFormatHelper.FormatNumber( ((ComparedInstanceSetCallStack)callStack).AllocatedInstancesCount, cultureInfo );
                case nameof(ComparedResourceCallStack.AllocatedBytesCount ):
                    if ( ShowPerSec )
                        return FieldFormatHelper.FormatNumber( (double?)((ComparedInstanceSetCallStack)callStack).AllocatedBytesCount / TimeBetweenSnapShots.TotalSeconds, "N1", cultureInfo );
                    else
                        return FieldFormatHelper.FormatNumber( ((ComparedInstanceSetCallStack)callStack).AllocatedBytesCount, cultureInfo );
                default:
                    dbgLogger.Debug( "GetFieldText failed" );
                    throw new ArgumentException( "Invalid field supplied", "field" );
            }
        }

        #endregion Protected properties.
    }
}
