using System;
using System.Collections.Generic;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Reads the field values of instances from the instance data stored in the primary snapshot of a
    /// comparison.
    /// </summary>
    public class InstanceDataRetriever
    {
        private readonly ProfilerComparison comparison;

        public InstanceDataRetriever(ProfilerComparison comparison)
        {
            this.comparison = comparison;
        }

        /// <summary>
        /// The instance with up to <paramref name="maxFields"/> of its fields.
        /// </summary>
        public RetrievedInstanceData RetrieveFields(TypeInstanceId instanceId, int maxFields)
        {
            TypeInstance instance = this.comparison.PrimarySnapshot.Instances.GetTypeInstance(instanceId);
            var data = new RetrievedInstanceData(instance?.RuntimeType, instanceId);
            data.Init(this, maxFields);
            return data;
        }

        /// <summary>
        /// The method a delegate instance calls; null when it is not known. The snapshot's instance
        /// data holds the delegate's fields only, not the method they point at.
        /// </summary>
        public FunctionBase GetDelegateMethod(TypeInstanceId delegateId)
        {
            return null;
        }

        /// <summary>
        /// The text of a string instance, stored as its one instance data value; null when the id is
        /// Empty or no text was collected for it.
        /// </summary>
        public string GetString(TypeInstanceId instanceId)
        {
            object[] values = this.comparison.PrimarySnapshot.Instances.GetFieldValues(instanceId);
            return values != null && values.Length == 1 ? values[0] as string : null;
        }

        /// <summary>
        /// The fields of an instance, base type fields first; MissingFields when the snapshot holds no
        /// (or too few) values for it.
        /// </summary>
        internal RetrievedFieldDataCollection GetFields(RuntimeType type, TypeInstanceId instanceId, int maxFields)
        {
            object[] values = this.comparison.PrimarySnapshot.Instances.GetFieldValues(instanceId);
            if (type == null || values == null)
                return new RetrievedFieldDataCollection(new RetrievedFieldData[0], RetrievedFieldsState.MissingFields);

            if (type.IsArray || type.CorElementType == CorElementType.STRING)
                return this.CreateComponents(type, values, maxFields);
            return this.CreateFields(type, values, maxFields);
        }

        /// <summary>
        /// The stored components of an array (a string stores its text as its one component), each
        /// under its element slot.
        /// </summary>
        private RetrievedFieldDataCollection CreateComponents(RuntimeType type, object[] values, int maxFields)
        {
            int count = Math.Min(values.Length, maxFields);
            var result = new RetrievedFieldData[count];
            for (int i = 0; i < count; i++)
            {
                RuntimeType elementType = type.IsArray ? type.ElementType : type;
                result[i] = this.CreateField(new ArrayIndexField(type, elementType?.CorElementType ?? CorElementType.CLASS, elementType, new[] { i }), values[i]);
            }
            return new RetrievedFieldDataCollection(result, count < values.Length ? RetrievedFieldsState.IsTruncated : RetrievedFieldsState.Normal);
        }

        /// <summary>
        /// The instance field of <paramref name="type"/> or of its base types that the name provider
        /// names <paramref name="name"/>; null when it has none.
        /// </summary>
        public TypeField RetrieveNestedField(RuntimeType type, string name, NameProvider nameProvider)
        {
            for (RuntimeType t = type; t != null; t = t.BaseType)
            {
                foreach (TypeField field in t.GetInstanceFields())
                {
                    if (nameProvider.GetName(field) == name)
                        return field;
                }
            }
            return null;
        }

        /// <summary>
        /// One field of an instance of <paramref name="parentType"/>; null when the snapshot holds no
        /// value for it.
        /// </summary>
        public RetrievedFieldData RetrieveField(TypeField field, RuntimeType parentType, TypeInstanceId instanceId)
        {
            RetrievedFieldDataCollection fields = this.GetFields(parentType, instanceId, int.MaxValue);
            for (int i = 0; i < fields.Count; i++)
            {
                if (fields[i].Field == field)
                    return fields[i];
            }
            return null;
        }

        /// <summary>
        /// The array component at <paramref name="indices"/> (one flat index, as the snapshot stores
        /// the components in a row); null when the snapshot holds no such component.
        /// </summary>
        public RetrievedFieldData RetrieveArrayComponents(RuntimeType arrayType, TypeInstanceId instanceId, int[] indices)
        {
            object[] values = this.comparison.PrimarySnapshot.Instances.GetFieldValues(instanceId);
            if (values == null || indices == null || indices.Length != 1 || indices[0] < 0 || indices[0] >= values.Length)
                return null;

            return this.CreateField(new ArrayIndexField(arrayType, arrayType.ElementType?.CorElementType ?? CorElementType.CLASS, arrayType.ElementType, indices), values[indices[0]]);
        }

        private RetrievedFieldDataCollection CreateFields(RuntimeType type, object[] values, int maxFields)
        {
            var typeFields = new List<TypeField>();
            for (RuntimeType t = type; t != null; t = t.BaseType)
                typeFields.InsertRange(0, t.GetInstanceFields());

            RetrievedFieldsState state = values.Length < typeFields.Count ? RetrievedFieldsState.MissingFields : RetrievedFieldsState.Normal;
            int count = typeFields.Count;
            if (count > maxFields)
            {
                count = maxFields;
                state = RetrievedFieldsState.IsTruncated;
            }

            var result = new RetrievedFieldData[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = this.CreateField(typeFields[i], i < values.Length ? values[i] : RetrievedInstanceData.UnavailableValue);
            }
            return new RetrievedFieldDataCollection(result, state);
        }

        private RetrievedFieldData CreateField(TypeField field, object value)
        {
            if (value is TypeInstanceId)
            {
                var referenceId = (TypeInstanceId)value;
                TypeInstance reference = referenceId.HasValue ? this.comparison.PrimarySnapshot.Instances.GetTypeInstance(referenceId) : null;
                return new RetrievedFieldData(field, reference?.RuntimeType, referenceId, null, null);
            }

            object[] structValues = value as object[];
            if (structValues != null && field.FieldType != null)
            {
                return new RetrievedFieldData(field, field.FieldType, TypeInstanceId.Empty, null, this.CreateFields(field.FieldType, structValues, int.MaxValue));
            }

            return new RetrievedFieldData(field, value, null);
        }
    }
}
