/*
 * Root XML element of a profiler session, holding its module list and its session property flags.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [XmlRoot(Namespace="http://schemas.example/memprofiler", IsNullable=false)]
    public class ProfilerSession
    {
        /// <summary>
        /// With no array wrapper, each module is written as a sibling element whose name,
        /// ManagedModule or NativeModule, follows the item's runtime type.
        /// </summary>
        [XmlElement("ManagedModule", typeof(ManagedModule))]
        [XmlElement("NativeModule", typeof(NativeModule))]
        public ModuleBase[] Modules { get; set; }

        public SessionProperties SessionProperties { get; set; }

    }
}
