/*
 * Serialized session end action; Legacy aliases map XML text "0" to "2" onto the first three
 * members, while SaveSessionWithSnapshots (3) has no numeric alias.
 */
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum SessionEndAction
	{
		AskUser,

		SaveSession,

		DiscardSession,

		SaveSessionWithSnapshots,

        [XmlEnum("0")]
        LegacyAskUser = AskUser,

        [XmlEnum("1")]
        LegacySaveSession = SaveSession,

        [XmlEnum("2")]
        LegacyDiscardSession = DiscardSession,
	}
}
