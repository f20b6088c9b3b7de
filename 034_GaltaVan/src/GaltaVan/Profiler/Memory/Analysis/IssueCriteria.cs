using System;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// One condition of an ignore rule: it is stored with its rule and, for a comparison, turned
    /// into an <see cref="ICriteriaEvaluator"/> that tells which issue sources it matches.
    /// In XML each criteria is an element named by SerializationTypeMapper.
    /// </summary>
    public abstract class IssueCriteria
    {
        static IssueCriteria()
        {
            // ReadObject resolves the element name of a stored criteria to its class, so every
            // criteria class is registered before the first one is read.
            // The criteria classes stand in this namespace. Only its types are checked, since other
            // types may fail to load (WPF ones under Mono).
            Type[] types;
            try
            {
                types = typeof(IssueCriteria).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type type in types)
            {
                if (type != null && type.Namespace == typeof(IssueCriteria).Namespace && !type.IsAbstract && typeof(IssueCriteria).IsAssignableFrom(type))
                    SerializationTypeMapper.GetSerializationName(type);
            }
        }

        protected IssueCriteria()
        {
        }

        /// <summary>
        /// Reads a criteria written by <see cref="Write"/>; its settings are the child elements
        /// read by ReadCore.
        /// </summary>
        internal IssueCriteria(HierarchicalReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
            {
                ReadCore(reader);
                reader.ReadEndElement();
            }
        }

        public abstract ICriteriaEvaluator CreateCriteriaEvaluator(ProfilerComparison comparison);

        internal static IssueCriteria Read(HierarchicalReader reader)
        {
            return (IssueCriteria)reader.ReadObject();
        }

        internal void Write(HierarchicalWriter writer)
        {
            writer.WriteStartElement(SerializationTypeMapper.GetSerializationName(this));
            WriteCore(writer);
            writer.WriteEndElement();
        }

        internal virtual void WriteCore(HierarchicalWriter writer)
        {
        }

        internal virtual void ReadCore(HierarchicalReader reader)
        {
        }
    }
}
