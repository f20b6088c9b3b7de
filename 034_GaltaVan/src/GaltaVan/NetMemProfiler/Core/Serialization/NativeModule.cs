/*
 * Adds no members to ModuleBase; its runtime type alone picks the NativeModule element name.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    public class NativeModule : ModuleBase
    {

    }
}
