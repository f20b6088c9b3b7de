namespace GaltaVan.Profiler.Memory
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    using GaltaVan.NetMemProfiler.Core.Serialization;

    /// <summary>
    /// A custom instance data collection rule: what data to collect (<see cref="DataCollection"/>,
    /// with a size limit for the size-based kinds) for instances of the rule's classes.
    /// </summary>
    public sealed class DataCollectionRule
    {
        /// <summary>
        /// Order matters: Equals compares classes by position, and every serializer writes them in
        /// list order.
        /// </summary>
        private readonly List<DataCollectionClass> classes = new List<DataCollectionClass>();

        private InstanceDataCollection dataCollection;

        private int size;

        public DataCollectionRule()
        {
        }

        /// <summary>
        /// The copy gets its own list but shares the class objects, whose fields are readonly.
        /// ParentRules is not copied, so the copy notifies no one until a collection takes it.
        /// </summary>
        public DataCollectionRule(DataCollectionRule other)
        {
            this.dataCollection = other.dataCollection;
            this.size = other.size;
            this.classes.AddRange(other.classes);
        }

        internal DataCollectionRule(BinaryReader reader)
        {
            // Read in the order Serialize(BinaryWriter) writes: collection kind, size, classes.
            this.dataCollection = (InstanceDataCollection)reader.ReadInt32();
            this.size = reader.ReadInt32();
            // A zero or negative count reads no classes.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                this.classes.Add(new DataCollectionClass(reader));
            }
        }

        internal DataCollectionRule(InstanceDataCollectionRule serRule)
        {
            // This assumes both InstanceDataCollection enums use the same numbers.
            this.dataCollection = (InstanceDataCollection)serRule.DataCollection;
            this.size = serRule.Size;
            // Null DataCollectionTypes gives a rule with no classes.
            if (serRule.DataCollectionTypes != null)
            {
                foreach (DataCollectionType serClass in serRule.DataCollectionTypes)
                {
                    this.classes.Add(new DataCollectionClass(serClass));
                }
            }
        }

        /// <summary>
        /// The collection that holds this rule; set and cleared by the collection itself.
        /// </summary>
        internal DataCollectionRuleCollection ParentRules { get; set; }

        public InstanceDataCollection DataCollection
        {
            get { return this.dataCollection; }
            set
            {
                // Notifies the parent collection only when the value really changes.
                if (this.dataCollection != value)
                {
                    this.dataCollection = value;
                    this.OnRuleChanged();
                }
            }
        }

        public int Size
        {
            get { return this.size; }
            set
            {
                if (this.size != value)
                {
                    this.size = value;
                    this.OnRuleChanged();
                }
            }
        }

        /// <summary>
        /// Duplicates are not checked; adding the same class twice keeps both. Every add notifies
        /// the parent collection.
        /// </summary>
        public void AddClass(DataCollectionClass collectionClass)
        {
            if (collectionClass == null)
            {
                throw new ArgumentNullException(nameof(collectionClass));
            }

            this.classes.Add(collectionClass);
            this.OnRuleChanged();
        }

        /// <summary>
        /// Returns a copy; changing the array does not change the rule.
        /// </summary>
        public DataCollectionClass[] GetClasses()
        {
            return this.classes.ToArray();
        }

        private void OnRuleChanged()
        {
            if (this.ParentRules != null)
            {
                this.ParentRules.OnRulesChanged();
            }
        }

        internal InstanceDataCollectionRule ToSerialized()
        {
            DataCollectionType[] serClasses = new DataCollectionType[this.classes.Count];
            for (int i = 0; i < serClasses.Length; i++)
            {
                serClasses[i] = this.classes[i].ToSerialized();
            }

            return new InstanceDataCollectionRule
            {
                DataCollection = (GaltaVan.NetMemProfiler.Core.Serialization.InstanceDataCollection)this.dataCollection,
                Size = this.size,
                DataCollectionTypes = serClasses
            };
        }

        /// <summary>
        /// The order must match the BinaryReader constructor: kind, size, count, then each class.
        /// </summary>
        internal void Serialize(BinaryWriter writer)
        {
            writer.Write((int)this.dataCollection);
            writer.Write(this.size);
            writer.Write(this.classes.Count);
            foreach (DataCollectionClass collectionClass in this.classes)
            {
                collectionClass.Serialize(writer);
            }
        }

        internal void Serialize(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("InstanceDataCollectionRule");
            // Enums are written by member name. IncludeSubTypes is written as "True" or "False". A
            // null Name gets no element at all.
            xmlWriter.WriteElementString("DataCollection", this.dataCollection.ToString());
            xmlWriter.WriteElementString("Size", this.size.ToString(System.Globalization.CultureInfo.InvariantCulture));
            foreach (DataCollectionClass collectionClass in this.classes)
            {
                xmlWriter.WriteStartElement("DataCollectionType");
                xmlWriter.WriteElementString("Kind", collectionClass.ClassType.ToString());
                if (collectionClass.Name != null)
                {
                    xmlWriter.WriteElementString("Name", collectionClass.Name);
                }

                xmlWriter.WriteElementString("IncludeSubTypes", collectionClass.IncludeSubTypes.ToString());
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Two rules with the same classes in a different order are unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            DataCollectionRule other = obj as DataCollectionRule;
            if (other == null || other.dataCollection != this.dataCollection || other.size != this.size ||
                other.classes.Count != this.classes.Count)
            {
                return false;
            }

            for (int i = 0; i < this.classes.Count; i++)
            {
                if (!this.classes[i].Equals(other.classes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Only the class count is hashed, not the classes. Equal rules still hash equal.
            return (int)this.dataCollection ^ this.size ^ this.classes.Count;
        }
    }
}
