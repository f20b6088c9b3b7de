using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    partial struct TypeInstanceAccessor
    {
        /// <summary>
        /// The references held in the instance data of this instance, each with the field that holds
        /// it (an array gives one entry for each reference in each element), less the references
        /// that the filter hides.
        /// </summary>
        public IEnumerable<QualifiedField> RetrieveReferences(ReferencesFilter filter)
        {
            var references = new List<QualifiedField>();
            // No instance or no field values yield an empty list.
            object[] values = this.instance != null ? this.instance.Snapshot.GetFieldValues(this.instanceId) : null;
            if (values == null)
                return references;

            RuntimeType type = this.instance.RuntimeType;
            if (type.IsArray)
            {
                // Each element is read with the element type and carries its own index.
                for (int i = 0; i < values.Length; i++)
                    AddReferences(type.ElementType, values[i], i, null, filter, references);
            }
            else
            {
                // -1 marks references not held by an array element.
                AddFieldReferences(type, values, -1, null, filter, references);
            }
            return references;
        }

        private void AddReferences(RuntimeType type, object value, int arrayIndex, Func<StructuredField, StructuredField> outer,
            ReferencesFilter filter, List<QualifiedField> references)
        {
            if (value is TypeInstanceId)
            {
                var toId = (TypeInstanceId)value;
                // Empty is a null reference and is skipped, as are references the filter hides.
                if (toId != TypeInstanceId.Empty && (filter == null || !filter.IsReferenceHidden(this.instanceId, toId)))
                    references.Add(new QualifiedField(toId, arrayIndex, outer != null ? outer(null) : null));
            }
            else if (value is object[] && type != null)
            {
                // An object[] value holds a struct's own fields; without its type it is skipped.
                AddFieldReferences(type, (object[])value, arrayIndex, outer, filter, references);
            }
        }

        private void AddFieldReferences(RuntimeType type, object[] values, int arrayIndex, Func<StructuredField, StructuredField> outer,
            ReferencesFilter filter, List<QualifiedField> references)
        {
            var typeFields = new List<TypeField>();
            // Each base type's fields go in front, so the list runs from the root base to the type
            // itself, the order the values are read in.
            for (RuntimeType t = type; t != null; t = t.BaseType)
                typeFields.InsertRange(0, t.GetInstanceFields());

            // Stops at the shorter of the fields and the values.
            for (int i = 0; i < typeFields.Count && i < values.Length; i++)
            {
                TypeField field = typeFields[i];
                // field is declared inside the loop, so each closure keeps its own field.
                Func<StructuredField, StructuredField> fieldOuter = inner => new StructuredField(field, inner);
                AddReferences(field.FieldType, values[i], arrayIndex,
                    outer != null ? (Func<StructuredField, StructuredField>)(inner => outer(fieldOuter(inner))) : fieldOuter,
                    filter, references);
            }
        }
    }
}
