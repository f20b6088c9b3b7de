/*
 * Pairs a stream name with its integer version inside a session file header.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [Serializable]
    public class StreamVersion
    {
        public String StreamName;

        public Int32 Version;
    }
}
