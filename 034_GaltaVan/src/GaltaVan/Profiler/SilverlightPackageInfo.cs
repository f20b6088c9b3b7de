using System.Runtime.Serialization;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The properties of a Silverlight application package (.xap) that the profiler needs to
    /// start it; also returned by the remote Silverlight provider service.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class SilverlightPackageInfo
    {
        public SilverlightPackageInfo(bool outOfBrowserEnabled)
        {
            this.OutOfBrowserEnabled = outOfBrowserEnabled;
        }

        /// <summary>
        /// Whether the application may be installed and run out of the browser.
        /// </summary>
        [DataMember]
        public bool OutOfBrowserEnabled { get; private set; }
    }
}
