using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// Serializable structure used for transmitting information from out-of-process
    /// service proxy to in-process service.
    /// </summary>
    [DataContract]
    public class OutOfProcSessionInformation
    {
        /// <summary>
        /// Id of the out-of-process session
        /// </summary>
        [DataMember]
        public String SessionId;

        /// <summary>
        /// Environment variables used to start process
        /// </summary>
        [DataMember]
        public IDictionary<string, string> EnvironmentVariables;

        /// <summary>
        /// File path to store test case data in
        /// </summary>
        [DataMember]
        public string TestCaseSessionFilePath;

        /// <summary>
        /// File path to store test project data in
        /// </summary>
        [DataMember]
        public string TestSessionFilePath;

        /// <summary>
        /// Event to be signalled when test project session has been saved.
        /// </summary>
        [DataMember]
        public string TestSessionFileEvent;

        /// <summary>
        /// CLSID of COM callback object (in process)
        /// </summary>
        [DataMember]
        public Guid CallbackClsId;

        /// <summary>
        /// Named Pipe used to establish the connector between the profiled application and In-Process tools.
        /// </summary>
        [DataMember]
        public string ConnectorPipeName;
    }
}
