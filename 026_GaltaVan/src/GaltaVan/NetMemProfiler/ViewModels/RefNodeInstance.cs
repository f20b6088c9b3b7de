/*
 * Display and sort key for one instance id. ToString formats the id with the profiler's current
 * culture, or returns an empty string for TypeInstanceId.Empty. CompareTo orders real ids by their
 * own comparison and puts Empty ids last.
 */
using System;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;


namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class RefNodeInstance : IComparable<RefNodeInstance>, IComparable
    {
        private readonly TypeInstanceId instanceId;

        internal RefNodeInstance(TypeInstanceId instanceId)
        {
            this.instanceId = instanceId;
        }

        public override string ToString()
        {
            if (this.instanceId != TypeInstanceId.Empty)
            {
                return this.instanceId.ToString("", ProfilerCultureInfo.CurrentCulture);
            }
            else
            {
                return string.Empty;
            }
        }

        public int CompareTo(RefNodeInstance other)
        {
            // A null other returns -1, so this node sorts before null.
            if (other == null)
                return -1;

            // Two Empty ids are equal. An Empty id against a real one returns 1, which places it
            // after the real id.
            if (this.instanceId == TypeInstanceId.Empty)
            {
                if (other.instanceId == TypeInstanceId.Empty)
                    return 0;
                else
                    return 1;
            }

            if (other.instanceId == TypeInstanceId.Empty)
                return -1;

            return this.instanceId.CompareTo(other.instanceId);
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as RefNodeInstance);
        }
    }
}
