/*
 * Serialized process kinds numbered implicitly: Any 0, Unmanaged 1, Managed 2, Silverlight 3.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum ProcessType
	{
		Any,

		Unmanaged,

		Managed,

		Silverlight,
	}
}
