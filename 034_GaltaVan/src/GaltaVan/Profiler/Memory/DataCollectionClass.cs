namespace GaltaVan.Profiler.Memory
{
    using System;
    using System.IO;

    using GaltaVan.NetMemProfiler.Core.Serialization;

    /// <summary>
    /// A class (or a special class kind such as any type, string or array) that a
    /// <see cref="DataCollectionRule"/> applies to.
    /// </summary>
    public sealed class DataCollectionClass
    {
        private readonly CollectionClassType classType;

        private readonly string name;

        private readonly bool includeSubTypes;

        /// <summary>
        /// Special kinds carry no name, and IncludeSubTypes is false.
        /// </summary>
        public DataCollectionClass(CollectionClassType classType)
        {
            this.classType = classType;
        }

        public DataCollectionClass(string name, bool includeSubTypes)
        {
            this.classType = CollectionClassType.Normal;
            this.name = name;
            this.includeSubTypes = includeSubTypes;
        }

        internal DataCollectionClass(BinaryReader reader)
        {
            this.classType = (CollectionClassType)reader.ReadInt32();
            // The presence flag lets a null name round-trip, because BinaryWriter.Write(string)
            // throws on null.
            this.name = reader.ReadBoolean() ? reader.ReadString() : null;
            this.includeSubTypes = reader.ReadBoolean();
        }

        /// <summary>
        /// The Kind cast assumes both CollectionClassType enums use the same numbers. ToSerialized
        /// relies on the same thing in reverse.
        /// </summary>
        internal DataCollectionClass(DataCollectionType serClass)
            : this((CollectionClassType)serClass.Kind)
        {
            this.name = serClass.Name;
            this.includeSubTypes = serClass.IncludeSubTypes;
        }

        public CollectionClassType ClassType
        {
            get { return this.classType; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public bool IncludeSubTypes
        {
            get { return this.includeSubTypes; }
        }

        internal DataCollectionType ToSerialized()
        {
            return new DataCollectionType
            {
                Kind = (GaltaVan.NetMemProfiler.Core.Serialization.CollectionClassType)this.classType,
                Name = this.name,
                IncludeSubTypes = this.includeSubTypes
            };
        }

        internal void Serialize(BinaryWriter writer)
        {
            writer.Write((int)this.classType);
            writer.Write(this.name != null);
            if (this.name != null)
            {
                writer.Write(this.name);
            }

            writer.Write(this.includeSubTypes);
        }

        /// <summary>
        /// Names are compared ordinally, which matches the default string hash used in GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            DataCollectionClass other = obj as DataCollectionClass;
            return other != null &&
                this.classType == other.classType &&
                this.includeSubTypes == other.includeSubTypes &&
                string.Equals(this.name, other.name, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // IncludeSubTypes is left out, so "Foo" and "Foo (and subtypes)" collide while staying
            // unequal.
            return (int)this.classType ^ (this.name != null ? this.name.GetHashCode() : 0);
        }

        public override string ToString()
        {
            switch (this.classType)
            {
                case CollectionClassType.Normal:
                    return this.includeSubTypes ? this.name + " (and subtypes)" : this.name;
                case CollectionClassType.Any:
                    return "<Any>";
                case CollectionClassType.Array:
                    return "<Array>";
                case CollectionClassType.ValueTypeArray:
                    return "<Value type array>";
                case CollectionClassType.ReferenceArray:
                    return "<Reference array>";
                case CollectionClassType.String:
                    return "<String>";
                default:
                    // A kind with no label here shows its enum member name.
                    return this.classType.ToString();
            }
        }
    }
}
