using System.Runtime.Serialization;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Provides basic information about a windows service.
    /// </summary>
    [DataContract]
    public class WindowsServiceInfo
    {
        /// <summary>
        /// The fields carry the data contract members, so the class serializes without public
        /// setters.
        /// </summary>
        [DataMember]
        private string serviceName;

        [DataMember]
        private string displayName;

        /// <summary>
        /// Creates a new instance of the WindowsServiceInfo class.
        /// </summary>
        /// <param name="serviceName">The windows service name.</param>
        /// <param name="displayName">The windows service display name.</param>
        public WindowsServiceInfo(string serviceName, string displayName)
        {
            this.serviceName = serviceName;
            this.displayName = displayName;
        }

        /// <summary>
        /// The windows service name. Corresponds to the ServiceProcess.ServiceController.Name.
        /// </summary>
        public string ServiceName
        {
            get { return serviceName; }
        }

        /// <summary>
        /// The windows service display name. Corresponds to the ServiceProcess.ServiceController.DisplayName.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// Returns string with both display name and service name.
        /// </summary>
        public override string ToString()
        {
            // Example: display name "Print Spooler" and service name "Spooler" give "Print Spooler
            // (Spooler)".
            return this.DisplayName + " (" + this.ServiceName + ")";
        }
    }
}
