/*
 * Keeps an ordered list of instance data collection rules together with two flags, and keeps each
 * rule's ParentRules pointing at the collection that currently holds it. Inserting, replacing and
 * removing a rule raise RulesChanged through OnRulesChanged. Reset and Assign raise
 * assignmentStackCount while they rebuild the list, so the per-item notifications are held back
 * and one event fires at the end. The collection can be deep-copied, read and written in a binary
 * layout, converted to and from a serialized object, and written as XML; the last two carry the
 * CollectInstanceData flag and the rules but not alwaysApplyRules.
 */
namespace GaltaVan.Profiler.Memory
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Xml;

    using GaltaVan.NetMemProfiler.Core.Serialization;

    /// <summary>
    /// A class representing a collection of custom instance data collection rule.
    /// </summary>
    public sealed class DataCollectionRuleCollection : Collection<DataCollectionRule>, ICloneable
    {
        /// <summary>
        /// Default maximum string size (<see cref="DefaultMaxStringSize"/>).
        /// </summary>
        public const int DefaultMaxStringSize = 500;

        /// <summary>
        /// Default maxium array size (<see cref="DefaultMaxArraySize"/>).
        /// </summary>
        public const int DefaultMaxArraySize = 1000;

        private bool collectInstanceData;

        private bool alwaysApplyRules;

        /// <summary>
        /// The collection starts with collectInstanceData true and alwaysApplyRules false; with
        /// initDefault false it stays empty, otherwise Reset fills in the three default rules.
        /// </summary>
        public DataCollectionRuleCollection(bool initDefault)
        {
            this.collectInstanceData = true;
            if (initDefault)
            {
                this.Reset();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCollectionRuleCollection"/> class, copying settings from <paramref name="other"/>.
        /// </summary>
        /// <param name="other">Another collection rule collection </param>
        DataCollectionRuleCollection(DataCollectionRuleCollection other)
        {
            this.collectInstanceData = other.collectInstanceData;
            this.alwaysApplyRules = other.alwaysApplyRules;
            // Each rule is copied through DataCollectionRule's copy constructor, so editing a rule
            // in the copy leaves the source unchanged, and Add gives every copy this collection as
            // its parent.
            for (int i = 0; i < other.Count; i++)
            {
                this.Add(new DataCollectionRule(other[i]));
            }
        }

        internal DataCollectionRuleCollection(BinaryReader reader)
        {
            // The read order (alwaysApplyRules, collectInstanceData, rule count, then each rule)
            // must match the write order in Serialize(BinaryWriter).
            this.alwaysApplyRules = reader.ReadBoolean();
            this.collectInstanceData = reader.ReadBoolean();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                this.Add(new DataCollectionRule(reader));
            }
        }

        /// <summary>
        /// alwaysApplyRules is not carried by the serialized form and stays false here.
        /// </summary>
        internal DataCollectionRuleCollection(InstanceDataCollectionRulesCollection serData)
        {
            this.collectInstanceData = serData.CollectInstanceData;
            // A null rule array is read as an empty list.
            foreach (InstanceDataCollectionRule serRule in serData.InstanceDataCollectionRules ?? new InstanceDataCollectionRule[0])
            {
                this.Add(new DataCollectionRule(serRule));
            }
        }

        public event EventHandler RulesChanged;

        internal InstanceDataCollectionRulesCollection ToSerialized()
        {
            List<InstanceDataCollectionRule> serRules = new List<InstanceDataCollectionRule>(this.Count);
            foreach (DataCollectionRule rule in this)
            {
                serRules.Add(rule.ToSerialized());
            }

            return new InstanceDataCollectionRulesCollection
            {
                CollectInstanceData = this.collectInstanceData,
                InstanceDataCollectionRules = serRules.ToArray()
            };
        }

        internal void Serialize(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Changing this order breaks the BinaryReader constructor, which reads the fields back
            // in this exact sequence.
            writer.Write(this.alwaysApplyRules);
            writer.Write(this.collectInstanceData);
            writer.Write(this.Count);
            for (int i = 0; i < this.Count; ++i)
            {
                this[i].Serialize(writer);
            }
        }

        internal void Serialize(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("InstanceDataCollectionRules");
            // bool.ToString writes the flag as "True" or "False".
            xmlWriter.WriteElementString("CollectInstanceData", this.collectInstanceData.ToString());
            for (int i = 0; i < this.Count; ++i)
            {
                this[i].Serialize(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }

        private void IncASCount()
        {
            // Calls can nest; events stay held back until every increment has been matched by a
            // decrement.
            this.assignmentStackCount++;
        }

        private void DecASCount()
        {
            this.assignmentStackCount--;
        }

        internal void OnRulesChanged()
        {
            // Handlers run only when no Reset or Assign is in progress, and they receive this
            // collection as the sender.
            if (this.assignmentStackCount == 0 && this.RulesChanged != null)
            {
                this.RulesChanged(this, EventArgs.Empty);
            }
        }

        protected override void ClearItems()
        {
            // Clearing only detaches the rules and raises no RulesChanged, so a plain Clear
            // outside Reset or Assign gives handlers no notice.
            foreach (DataCollectionRule rule in this)
            {
                rule.ParentRules = null;
            }

            base.ClearItems();
        }

        protected override void InsertItem(int index, DataCollectionRule item)
        {
            item.ParentRules = this;
            base.InsertItem(index, item);
            this.OnRulesChanged();
        }

        protected override void SetItem(int index, DataCollectionRule item)
        {
            item.ParentRules = this;
            base.SetItem(index, item);
            this.OnRulesChanged();
        }

        protected override void RemoveItem(int index)
        {
            // The rule has to be read and detached before base.RemoveItem, because after that call
            // this[index] no longer refers to it.
            this[index].ParentRules = null;
            base.RemoveItem(index);
            this.OnRulesChanged();
        }

        int assignmentStackCount;

        public bool CollectInstances
        {
            get
            {
                return this.collectInstanceData;
            }

            set
            {
                // Writing the value the flag already has raises no event.
                if (this.collectInstanceData != value)
                {
                    this.collectInstanceData = value;
                    this.OnRulesChanged();
                }
            }
        }

        public void Reset()
        {
            // Without the counter, the three Adds below would raise three events; with it,
            // handlers see a single event from the last line. The finally block lowers the counter
            // even if building a rule throws. alwaysApplyRules keeps its value.
            this.IncASCount();

            try
            {
                this.Clear();

                this.collectInstanceData = true;
                // The defaults cover strings with Size 500 and arrays with Size 1000, both using
                // AlwaysIfSizeLess, and then Any with Always.
                DataCollectionRule rule = new DataCollectionRule();
                rule.DataCollection = InstanceDataCollection.AlwaysIfSizeLess;
                rule.Size = DefaultMaxStringSize;
                rule.AddClass(new DataCollectionClass(CollectionClassType.String));
                this.Add(rule);

                rule = new DataCollectionRule();
                rule.DataCollection = InstanceDataCollection.AlwaysIfSizeLess;
                rule.Size = DefaultMaxArraySize;
                rule.AddClass(new DataCollectionClass(CollectionClassType.Array));
                this.Add(rule);

                rule = new DataCollectionRule();
                rule.DataCollection = InstanceDataCollection.Always;
                rule.AddClass(new DataCollectionClass(CollectionClassType.Any));
                this.Add(rule);
            }
            finally
            {
                this.DecASCount();
            }
            this.OnRulesChanged();
        }

        public void Assign(DataCollectionRuleCollection other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // A different count or a different flag is a change right away; otherwise the rules
            // are compared pairwise in order, so the same rules in a different order also count as
            // a change.
            bool changed = this.Count != other.Count ||
                this.collectInstanceData != other.collectInstanceData ||
                this.alwaysApplyRules != other.alwaysApplyRules;

            if (!changed)
            {
                for (int i = 0; i < other.Count; i++)
                {
                    if (!this[i].Equals(other[i]))
                    {
                        changed = true;
                        break;
                    }
                }
            }

            // When nothing differs, the list is left as it is and no event is raised.
            if (changed)
            {
                this.IncASCount();

                try
                {
                    this.Clear();

                    this.collectInstanceData = other.collectInstanceData;
                    this.alwaysApplyRules = other.alwaysApplyRules;

                    for (int i = 0; i < other.Count; i++)
                    {
                        // Rules are deep-copied, so later edits to other do not reach this
                        // collection.
                        this.Add(new DataCollectionRule(other[i]));
                    }
                }
                finally
                {
                    this.DecASCount();
                }
                this.OnRulesChanged();
            }
        }

        /// <summary>
        /// The clone is a deep copy of the flags and rules; RulesChanged subscribers are not
        /// carried over.
        /// </summary>
        public DataCollectionRuleCollection Clone()
        {
            return new DataCollectionRuleCollection(this);
        }

        object ICloneable.Clone()
        {
            return new DataCollectionRuleCollection(this);
        }
    }
}
