/*
 * Translates exceptions between the profiler's own exception type and WCF faults, and shuts down
 * WCF channels and other disposable objects without passing errors on to the caller. The two Throw
 * methods are written for use in exception filters: they throw the translated exception themselves
 * and otherwise return false so that the filter does not match. Closing runs on the thread pool
 * and aborting happens inline, and both discard any exception.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;

namespace GaltaVan.Profiler.Remote
{
    /// <summary>
    /// Helper methods that handle exceptions and channels of the WCF services.
    /// </summary>
    static class ServiceExtensions
    {
        /// <summary>
        /// Can be used in a exception filter to translate WCF or Remoting execeptions to ProfilerExceptions.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>Always false, since this method just throws profiler exceptions.</returns>
        internal static bool ThrowAsProfilerException(Exception ex)
        {
            // A typed fault carries a ProfilerFault detail, which FromFault turns back into a
            // ProfilerException, so callers see one exception type whether the error came from
            // local or remote code.
            if (ex is FaultException<ProfilerFault> faultEx)
            {
                throw ProfilerException.FromFault(faultEx.Detail);
            }

            if (ExceptionManager.IsRemotingException(ex))
            {
                // The original exception is kept as the inner exception and its message is reused.
                throw new ProfilerException(ex.Message, ex);
            }

            // Returning false makes the filter fail, so any other exception propagates unchanged.
            return false;
        }

        internal static bool ThrowAsFaultException(Exception ex)
        {
            if (ex is ProfilerException profEx)
            {
                // This is the reverse of ThrowAsProfilerException: ToFault packs the exception for
                // the wire and the message becomes the fault reason.
                throw new FaultException<ProfilerFault>(profEx.ToFault(), new FaultReason(ex.Message));
            }

            return false;
        }

        internal static void CloseChannelAsync( object obj)
        {
            if (obj is ICommunicationObject channel)
            {
                // Close can block while the channel finishes its work, so it runs on a pool thread
                // and the caller returns at once; any exception it throws is discarded.
                System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        internal static void CloseOrDisposeAll(IEnumerable<object> objects)
        {
            if (objects != null)
            {
                foreach (var obj in objects)
                {
                    // An object that is both a communication object and IDisposable takes this
                    // branch, so it is closed in the background and never disposed.
                    if (obj is ICommunicationObject channel)
                    {
                        CloseChannelAsync(channel);
                    }
                    else if (obj is IDisposable disp)
                    {
                        // Non-channel objects are disposed synchronously on the calling thread.
                        disp.Dispose();
                    }
                }
            }
        }

        internal static void AbortChannel( object obj)
        {
            // Only client channels are aborted; any other object passed in is ignored.
            if (obj is IClientChannel channel)
            {
                try
                {
                    channel.Abort();
                }
                catch(Exception)
                {
                }
            }
        }
    }
}
