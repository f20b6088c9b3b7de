using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Options to the GetReferences parameter.
    /// </summary>
    public enum ReferencesOption
    {
        /// <summary>
        /// Include references that are hidden be default.
        /// </summary>
        IncludeHidden = 0x0001,

        /// <summary>
        /// Include additional references (Array.Length).
        /// </summary>
        IncludeAdditional = 0x0002,

        /// <summary>
        /// Include references that are not typically shown (infrastructure references, etc).
        /// </summary>
        IncludeOther = 0x0004,

        /// <summary>
        /// If references from unreachable instances should be included.
        /// </summary>
        IncludeUnreachable = 0x0008,

        /// <summary>
        /// Include formatted values in the data.
        /// </summary>
        IncludeFormatted = 0x0010,

        /// <summary>
        /// Equals 0x02 | 0x10 | 0x04 = 0x16.
        /// </summary>
        Default = IncludeAdditional | IncludeFormatted | IncludeOther,

        /// <summary>
        /// Equals 0x01 | 0x04 | 0x08 = 0x0D, without formatting.
        /// </summary>
        Raw = IncludeHidden | IncludeOther | IncludeUnreachable,

        /// <summary>
        /// Equals 0x1F, every bit set.
        /// </summary>
        All = IncludeHidden | IncludeAdditional | IncludeOther | IncludeUnreachable | IncludeFormatted,

        /// <summary>
        /// Equals All without IncludeUnreachable: 0x17.
        /// </summary>
        AllReachable = IncludeHidden | IncludeAdditional | IncludeOther | IncludeFormatted
    }
}
