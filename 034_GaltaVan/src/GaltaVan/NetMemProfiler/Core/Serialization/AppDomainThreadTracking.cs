/*
 * Serialized app domain and thread tracking; the Legacy aliases share values, so XML text "0", "1"
 * or "2" reads as the first three members.
 */
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum AppDomainThreadTracking
	{
		None,

		AppDomainsOnly,

		AppDomainsAndThreads,

		[XmlEnum("0")]
		LegacyNone = None,

		[XmlEnum("1")]
		LegacyAppDomainsOnly = AppDomainsOnly,

		[XmlEnum("2")]
		LegacyAppDomainsAndThreads = AppDomainsAndThreads,

	}
}
