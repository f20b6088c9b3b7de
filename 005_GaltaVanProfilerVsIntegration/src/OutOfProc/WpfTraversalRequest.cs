/*
 * Keeps a WPF TraversalRequest's direction and Wrapped flag in private serializable fields. The
 * constructor copies both out, and ToTraversalRequest builds a new request with both restored.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// Serializable data struct with same layout as System.Windows.Input.TraversalRequest
    /// </summary>
    [DataContract]
    public class WpfTraversalRequest
    {
        /// <summary>
        /// A null request throws NullReferenceException when its members are read.
        /// </summary>
        public WpfTraversalRequest(TraversalRequest request)
        {
            FocusNavigationDirection = request.FocusNavigationDirection;
            Wrapped = request.Wrapped;
        }

        public TraversalRequest ToTraversalRequest()
        {
            return new TraversalRequest(FocusNavigationDirection) {Wrapped = Wrapped};
        }

        [DataMember]
        private FocusNavigationDirection FocusNavigationDirection;

        [DataMember]
        private bool Wrapped;
    }
}
