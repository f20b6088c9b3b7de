using System;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	/// <summary>
	/// Serialized form of GaltaVan.Profiler.Memory.CollectionClassType. Member order matches, and
	/// the values are implicit.
	/// </summary>
	public enum CollectionClassType
	{
		Normal,

		Any,

		Array,

		ValueTypeArray,

		ReferenceArray,

		String,
	}
}
