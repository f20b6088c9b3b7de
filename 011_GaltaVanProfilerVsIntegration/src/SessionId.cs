/*
 * Typed session key holding a Guid, parsed from a string within this assembly.
 */
using System;

namespace GaltaVan.Profiler.VsIntegration
{
    public struct SessionId
    {
        private readonly Guid id;

        internal SessionId(string idAsString)
        {
            // The Guid constructor throws on null or malformed input, so no id is produced.
            this.id = new Guid(idAsString);
        }

        public override string ToString()
        {
            return this.id.ToString();
        }
    }
}
