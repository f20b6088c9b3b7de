/*
 * Holds a session's Guid, parsed from and printed back as text.
 */
using System;

namespace GaltaVan.Profiler.VsIntegration
{
    public struct SessionId
    {
        private readonly Guid id;

        public SessionId(string idAsString)
        {
            // Null or non-Guid text throws here.
            this.id = new Guid(idAsString);
        }

        public override string ToString()
        {
            return this.id.ToString();
        }
    }
}
