/*
 * Pairs a text of field or method names with an instance id for display and sorting. ToString
 * returns the text. Ordering puts rows with a real instance id first, ordered by id, then rows
 * with TypeInstanceId.Empty, and breaks ties by the text.
 */
using System;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    using Profiler.Memory;

    public class RefNodeFieldOrMethod : IComparable<RefNodeFieldOrMethod>, IComparable
    {
        private string fieldsText;

        private readonly TypeInstanceId instanceId;

        internal RefNodeFieldOrMethod(string fieldsText, TypeInstanceId instanceId)
        {
            // Null text becomes empty so that ToString and the text tie-break in CompareTo never
            // see null.
            this.fieldsText = fieldsText ?? string.Empty;
            this.instanceId = instanceId;
        }

        public override string ToString()
        {
            return this.fieldsText;
        }

        public int CompareTo(RefNodeFieldOrMethod other)
        {
            // A null other returns -1, so this row sorts before null.
            if (other == null)
                return -1;

            int compare = 0;
            // An Empty id sorts after any real id. Two Empty ids compare as 0 here and fall
            // through to the text comparison.
            if (this.instanceId == TypeInstanceId.Empty)
            {
                if (other.instanceId != TypeInstanceId.Empty)
                    compare = 1;
            }
            else if (other.instanceId == TypeInstanceId.Empty)
                compare = -1;
            else
                compare = this.instanceId.CompareTo(other.instanceId);

            if (compare == 0)
                return this.fieldsText.CompareTo(other.fieldsText);
            else
                return compare;
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as RefNodeFieldOrMethod);
        }
    }
}
