/*
 * Native module record: it adds nothing to ModuleBase but gets its own element name in
 * ProfilerSession.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.galtavan.se/memprofiler")]
    public class NativeModule : ModuleBase {
    }
}
