using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The stored type instance filters of the defaults, a project or a session. Every change
    /// raises Changed; between SuspendChange and ResumeChange the changes give one event. In XML
    /// each definition is an element named by SerializationTypeMapper, inside FilterDefinitions.
    /// </summary>
    [XmlRoot("FilterDefinitions")]
    public class FilterDefinitionCollection : Collection<TypeInstancesFilterDefinition>, ISessionStorage<TypeInstancesFilterDefinition>, IXmlSerializable
    {
        /// <summary>
        /// A nesting depth: Changed is held back until the count returns to zero, so each
        /// SuspendChange needs exactly one ResumeChange, as the try/finally blocks ensure.
        /// </summary>
        private int suspendChange;
        private bool pendingChange;

        public event EventHandler Changed;

        public ICollection<TypeInstancesFilterDefinition> Collection => this;

        /// <summary>
        /// Clear always marks a change, so an Assign outside any suspension raises exactly one
        /// Changed, even for an empty source.
        /// </summary>
        public void Assign(ISessionStorage<TypeInstancesFilterDefinition> other)
        {
            this.SuspendChange();
            try
            {
                this.Clear();
                foreach (TypeInstancesFilterDefinition definition in other.Collection)
                    this.Add(definition);
            }
            finally
            {
                this.ResumeChange();
            }
        }

        /// <summary>
        /// The definitions are shared: they are not changed after they are made.
        /// </summary>
        public ISessionStorage<TypeInstancesFilterDefinition> Clone()
        {
            // The clone has no Changed subscribers and no suspension state of its own.
            var clone = new FilterDefinitionCollection();
            foreach (TypeInstancesFilterDefinition definition in this)
                clone.Add(definition);
            return clone;
        }

        public void SuspendChange()
        {
            this.suspendChange++;
        }

        public void ResumeChange()
        {
            this.suspendChange--;
            if (this.suspendChange == 0 && this.pendingChange)
            {
                // The flag is cleared before the event, so a handler that changes the collection
                // raises a fresh event rather than being swallowed.
                this.pendingChange = false;
                this.Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void InsertItem(int index, TypeInstancesFilterDefinition item)
        {
            base.InsertItem(index, item);
            this.OnChanged();
        }

        protected override void SetItem(int index, TypeInstancesFilterDefinition item)
        {
            base.SetItem(index, item);
            this.OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.OnChanged();
        }

        private void OnChanged()
        {
            if (this.suspendChange == 0)
                this.Changed?.Invoke(this, EventArgs.Empty);
            else
                this.pendingChange = true;
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            this.SuspendChange();
            try
            {
                this.Clear();
                // The filter classes are registered for ReadObject by their base's static constructor.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TypeInstancesFilterDefinition).TypeHandle);
                // Must be read before ReadStartElement moves the reader on. An empty element has
                // no end tag to read.
                bool isEmpty = reader.IsEmptyElement;
                reader.ReadStartElement();
                if (!isEmpty)
                {
                    var hierarchicalReader = new HierarchicalReader(reader);
                    // Reads one definition per child element until the reader reaches the closing
                    // FilterDefinitions tag.
                    while (hierarchicalReader.IsStartElement())
                        this.Add((TypeInstancesFilterDefinition)hierarchicalReader.ReadObject());

                    reader.ReadEndElement();
                }
            }
            finally
            {
                this.ResumeChange();
            }
        }

        /// <summary>
        /// Writes only the children. The FilterDefinitions root element is written by
        /// XmlSerializer, per the IXmlSerializable contract.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            var hierarchicalWriter = new HierarchicalWriter(writer);
            foreach (TypeInstancesFilterDefinition definition in this)
                definition.Write(hierarchicalWriter);
        }
    }
}
