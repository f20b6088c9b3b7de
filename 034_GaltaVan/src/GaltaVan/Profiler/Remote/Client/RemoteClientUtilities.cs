using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Security;

using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Helpers of the remote connections: closing and aborting their channels, and telling what
    /// kind of connection error an exception stands for.
    /// </summary>
    internal static class RemoteClientUtilities
    {
        private static readonly ILogger log = LoggerManager.GetLogger("-GaltaVan.Profiler.Remote.Client.RemoteClientUtilities");

        /// <summary>
        /// Closes each channel; one that cannot be closed cleanly is aborted. Null does nothing.
        /// </summary>
        internal static void CloseIClientChannels(object[] channels)
        {
            if (channels == null)
                return;

            foreach (object channel in channels)
            {
                var communicationObject = channel as ICommunicationObject;
                if (communicationObject == null)
                    continue;

                try
                {
                    communicationObject.Close();
                }
                catch (Exception ex) when (!ExceptionManager.IsFatalException(ex))
                {
                    communicationObject.Abort();
                }
            }
        }

        internal static void AbortChannel(object channel)
        {
            var communicationObject = channel as ICommunicationObject;
            if (communicationObject != null)
                communicationObject.Abort();
        }

        /// <summary>
        /// Logs an exception that a remote call did not expect; the caller rethrows it.
        /// </summary>
        internal static void HandleUnexpectedException(Exception ex)
        {
            if (!ExceptionManager.IsFatalException(ex))
                log.Error("Unexpected remote profiling error", ex);
        }

        internal static RemoteConnectionErrorType GetErrorType(Exception ex)
        {
            if (ex is MessageSecurityException || ex is SecurityNegotiationException)
                return RemoteConnectionErrorType.InvalidCredentials;
            if (ex is SecurityAccessDeniedException || ex is UnauthorizedAccessException || ex is SecurityException)
                return RemoteConnectionErrorType.AccessDenied;
            if (ex is EndpointNotFoundException)
                return RemoteConnectionErrorType.AgentNotFound;
            if (ex is UriFormatException)
                return RemoteConnectionErrorType.InvalidHost;
            if (ex is SocketException || ex is CommunicationException || ex is TimeoutException || ex is IOException)
                return RemoteConnectionErrorType.Socket;
            return RemoteConnectionErrorType.Other;
        }
    }
}
