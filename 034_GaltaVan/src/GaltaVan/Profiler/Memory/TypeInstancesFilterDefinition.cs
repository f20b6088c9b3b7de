using System;
using System.Collections.Generic;
using GaltaVan.Serialization;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    using Analysis;

    /// <summary>
    /// Describes a filter of type instances by its settings only, so it can be stored, compared
    /// and later turned into an <see cref="ITypeInstancesFilter"/> for a comparison.
    /// Two definitions are equal when they are of the same class and EqualsNoBase says so.
    /// </summary>
    public abstract class TypeInstancesFilterDefinition : ISessionStorableItem, System.Xml.Serialization.IXmlSerializable
    {
        private const string NameAttribute = "Name";

        private string m_name;

        static TypeInstancesFilterDefinition()
        {
            // ReadObject resolves the element name of a stored definition to its class, so every
            // definition class is registered before the first one is read.
            // Types that need a library which can't be loaded (WPF where it doesn't run) are left out.
            Type[] types;
            try
            {
                types = typeof(TypeInstancesFilterDefinition).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            foreach (Type type in types)
            {
                try
                {
                    if (type != null && !type.IsAbstract && typeof(TypeInstancesFilterDefinition).IsAssignableFrom(type))
                        SerializationTypeMapper.GetSerializationName(type);
                }
                catch (TypeLoadException)
                {
                }
            }
        }

        protected TypeInstancesFilterDefinition(string name)
        {
            m_name = name ?? string.Empty;
        }

        /// <summary>
        /// Reads a definition written by <see cref="Write"/>: the element carries the name as an
        /// attribute and the settings of the derived class as child elements (read by ReadCore).
        /// </summary>
        internal TypeInstancesFilterDefinition(HierarchicalReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            m_name = reader.ReadStartElementAndAttribute(reader.Reader.LocalName, NameAttribute);
            if (!isEmpty)
            {
                ReadCore(reader);
                reader.ReadEndElement();
            }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value ?? string.Empty; }
        }

        public abstract ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo);

        public virtual bool IsSingleType
        {
            get { return false; }
        }

        public virtual bool IsPersistable
        {
            get { return false; }
        }

        public virtual bool IsSessionSpecific
        {
            get { return false; }
        }

        public virtual bool RequiresAnalysisResult
        {
            get { return false; }
        }

        public virtual bool NeedAnalysisUpdate(ICollection<AnalysisIssueId> changedIssues)
        {
            return false;
        }

        public virtual bool HasOptimizedCombine(TypeInstancesFilterDefinition other)
        {
            return false;
        }

        protected virtual TypeInstancesFilterDefinition CombineWith(TypeInstancesFilterDefinition other, string combinedName)
        {
            return new CombinedTypeInstancesFilterDefinition(combinedName, this, other);
        }

        /// <summary>
        /// Returns a definition that includes only the instances included by both definitions. A
        /// null definition includes everything, so the other one is returned as it is.
        /// </summary>
        public static TypeInstancesFilterDefinition Combine(TypeInstancesFilterDefinition first, TypeInstancesFilterDefinition second)
        {
            if (first == null)
                return second;
            if (second == null || first.Equals(second))
                return first;

            string combinedName = first.Name + " of " + second.Name;
            if (first.HasOptimizedCombine(second))
                return first.CombineWith(second, combinedName);
            if (second.HasOptimizedCombine(first))
                return second.CombineWith(first, combinedName);

            return new CombinedTypeInstancesFilterDefinition(combinedName, first, second);
        }

        protected abstract bool EqualsNoBase(TypeInstancesFilterDefinition other);

        protected abstract int GetHashCodeNoBase();

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            if (obj == null || obj.GetType() != GetType())
                return false;
            return EqualsNoBase((TypeInstancesFilterDefinition)obj);
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode() ^ GetHashCodeNoBase();
        }

        public override string ToString()
        {
            return m_name;
        }

        internal void Write(HierarchicalWriter writer)
        {
            writer.WriteStartElement(SerializationTypeMapper.GetSerializationName(this));
            writer.WriteAttribute(NameAttribute, m_name);
            WriteCore(writer);
            writer.WriteEndElement();
        }

        internal virtual void WriteCore(HierarchicalWriter writer)
        {
        }

        // A project file's FilterDefinitions writes the element and reads it back through ReadObject.
        System.Xml.Schema.XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema() => null;

        void System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader reader) => throw new NotSupportedException();

        void System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
            var hierarchicalWriter = new HierarchicalWriter(writer);
            hierarchicalWriter.WriteAttribute(NameAttribute, m_name);
            WriteCore(hierarchicalWriter);
        }

        internal virtual void ReadCore(HierarchicalReader reader)
        {
        }
    }
}
