/*
 * Flags over strong or weak and identified or unidentified roots; AllStrong is 0x01 | 0x02, All is
 * 0x0F.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    [Flags]
    public enum RootClassification
	{
        StrongIdentified = 0x01,

        StrongUnidentified = 0x02,

        WeakIdentified = 0x04,

        WeakUnidentified = 0x08,

        AllStrong = 0x03,
        
        All = 0x0F
	}
}
