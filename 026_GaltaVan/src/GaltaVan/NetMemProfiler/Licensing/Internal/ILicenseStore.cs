/*
 * Internal license data store: raw bytes, integer values by uint key, the key set, and a lookup
 * with a string result.
 */
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Licensing.Internal
{
	internal interface ILicenseStore
	{
		byte[] GetData();

		int GetValue(uint key);

		ICollection<uint> GetKeys();

		int Lookup(uint key, string first, string second, out string result);
	}
}
