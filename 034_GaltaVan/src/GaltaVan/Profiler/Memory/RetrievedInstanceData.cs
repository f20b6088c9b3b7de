using System;
using System.Globalization;
using System.Text;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The type, id and value of an instance (or of a field, see <see cref="RetrievedFieldData"/>), and
    /// its fields as read from the snapshot's instance data by an <see cref="InstanceDataRetriever"/>.
    /// </summary>
    public class RetrievedInstanceData
    {
        /// <summary>
        /// The value of data that could not be read.
        /// </summary>
        public static readonly object UnavailableValue = new object();

        private readonly RuntimeType type;
        private readonly RuntimeType storageType;
        private readonly TypeInstanceId instanceId;
        private object value;
        private RetrievedFieldDataCollection fields;
        private readonly bool hasOwnFields;

        public RetrievedInstanceData(RuntimeType type, TypeInstanceId instanceId)
            : this(type, type, instanceId, null, null)
        {
        }

        /// <summary>
        /// Data whose fields are already known (a value type field) is given them here; other data
        /// reads them from the snapshot by its instance id.
        /// </summary>
        protected RetrievedInstanceData(RuntimeType type, RuntimeType storageType, TypeInstanceId instanceId, object value, RetrievedFieldDataCollection fields)
        {
            this.type = type;
            this.storageType = storageType;
            this.instanceId = instanceId;
            this.value = value;
            this.fields = fields;
            this.hasOwnFields = fields != null;
        }

        /// <summary>
        /// The actual type of the data; null for a null reference or an unknown instance.
        /// </summary>
        public RuntimeType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// The type the data is stored as (the declared type of a field).
        /// </summary>
        public RuntimeType StorageType
        {
            get { return this.storageType; }
        }

        public TypeInstanceId InstanceId
        {
            get { return this.instanceId; }
        }

        public object Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// The fields retrieved so far; null until they are retrieved (see <see cref="Init"/>),
        /// unless the data was given its own fields.
        /// </summary>
        public RetrievedFieldDataCollection Fields
        {
            get { return this.fields; }
        }

        public RetrievedFieldDataCollection InstanceFields
        {
            get { return this.Fields; }
        }

        /// <summary>
        /// Reads up to <paramref name="maxFields"/> fields; a boxed primitive takes the value of its
        /// only field.
        /// </summary>
        public void Init(InstanceDataRetriever retriever, int maxFields)
        {
            RetrievedFieldDataCollection retrieved = this.GetFields(retriever, maxFields);
            if (this.value == null && this.type != null && ManagedType.IsElementTypePrimitive(this.type.CorElementType) && retrieved.Count == 1)
            {
                this.value = retrieved[0].Value;
            }
        }

        public RetrievedFieldDataCollection GetFields(InstanceDataRetriever retriever, int maxFields)
        {
            if (this.hasOwnFields)
            {
                if (this.fields.Count <= maxFields)
                    return this.fields;

                var truncated = new RetrievedFieldData[maxFields];
                for (int i = 0; i < maxFields; i++)
                    truncated[i] = this.fields[i];
                return new RetrievedFieldDataCollection(truncated, RetrievedFieldsState.IsTruncated);
            }

            if (!this.instanceId.HasValue)
                return this.fields = RetrievedFieldDataCollection.Empty;

            this.fields = retriever.GetFields(this.type, this.instanceId, maxFields);
            return this.fields;
        }

        public string ToDebugString(bool includeFields)
        {
            var sb = new StringBuilder();
            sb.Append(this.type != null ? this.type.FullName : "(null)");
            sb.Append(' ').Append(this.instanceId.ToString());
            if (this.value != null)
                sb.Append(" = ").Append(Convert.ToString(this.value, CultureInfo.InvariantCulture));
            if (includeFields && this.fields != null)
            {
                foreach (RetrievedFieldData field in this.fields)
                    sb.Append(' ').Append(field.Field.Name).Append('=').Append(Convert.ToString(field.Value, CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
