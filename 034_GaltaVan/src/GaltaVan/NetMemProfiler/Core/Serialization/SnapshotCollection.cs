using System;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    /// <summary>
    /// Undefined is 0, so a field left unset reads as Undefined rather than None.
    /// </summary>
    public enum SnapshotCollection
	{
		/// <summary>
		/// No value is set.
		/// </summary>
		Undefined,

		/// <summary>
		/// No snapshots are collected.
		/// </summary>
		None,

		/// <summary>
		/// Snapshots are collected from every full GC.
		/// </summary>
		FullGC, 

		/// <summary>
		/// Snapshots are collected from every Gen0 GC, every Gen1 GC, or every full GC.
		/// </summary>
		Gen0GC,

		/// <summary>
		/// Memory snapshots are collected when the committed managed memory is at its peak,
		/// or if the user requests a snapshot of the managed heap.
		/// Normally this provides the best combination of getting good information and a reasonable overall performance.
		/// </summary>
		Peak, 

        /// <summary>
        /// Appended after Peak so the stored values of the earlier members stay the same.
        /// </summary>
        SingleGC,

        DebugSnapshot,

        /// <summary>
        /// A snapshot holding type data only.
        /// </summary>
        TypeOnly,
	}
}
