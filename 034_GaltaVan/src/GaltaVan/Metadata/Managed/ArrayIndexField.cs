using System.Reflection;
using System.Text;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// The element slot of an array, seen as a field of the array type: "[3]", or "[1,2]" for a
    /// multi-dimensional array. Without indices it stands for any element ("[]").
    /// </summary>
    public class ArrayIndexField : TypeField
    {
        private static readonly int[] NoIndices = new int[0];

        private readonly int[] indices;

        /// <summary>
        /// The field name comes from the indices: {1, 2} gives [1,2], and null gives [].
        /// </summary>
        internal ArrayIndexField(RuntimeType arrayType, CorElementType elementType, RuntimeType elementFieldType, int[] indices)
            : base(0, arrayType, FormatIndices(indices), FieldAttributes.Public, 0, elementType, elementFieldType, false, false)
        {
            // Null becomes the shared empty array, so indices is never null.
            this.indices = indices ?? NoIndices;
        }

        public bool HasArrayIndices
        {
            get { return indices.Length > 0; }
        }

        public int[] GetIndices()
        {
            // Returns a copy, so callers cannot change this field's indices.
            return (int[])indices.Clone();
        }

        internal override TypeField RemoveArrayIndices()
        {
            // The index-free form keeps the declaring, element and field types; a field without
            // indices is returned as is.
            return HasArrayIndices ? new ArrayIndexField(DeclaringType, ElementType, FieldType, null) : this;
        }

        public override bool Equals(object obj)
        {
            ArrayIndexField other = obj as ArrayIndexField;
            // Two fields are equal when the declaring type and the indices match; element and
            // field types are not compared.
            if (other == null || other.DeclaringType != DeclaringType || other.indices.Length != indices.Length)
                return false;
            for (int i = 0; i < indices.Length; i++)
            {
                if (other.indices[i] != indices[i])
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = DeclaringType != null ? DeclaringType.GetHashCode() : 0;
            foreach (int index in indices)
                hash = hash * 31 + index;
            return hash;
        }

        private static string FormatIndices(int[] indices)
        {
            StringBuilder buffer = new StringBuilder("[");
            if (indices != null)
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    if (i > 0)
                        buffer.Append(',');
                    buffer.Append(indices[i]);
                }
            }
            return buffer.Append(']').ToString();
        }
    }
}
