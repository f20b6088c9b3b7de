/*
 * Serialized memory leak action; Legacy aliases let XML text "0" and "1" read as AskUser and
 * PerformActions.
 */
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    public enum MemoryLeakAction
    {
        AskUser,

        PerformActions,

        [XmlEnum("0")]
        LegacyAskUser = AskUser,

        [XmlEnum("1")]
        LegacyPerformActions = PerformActions,
    }
}
