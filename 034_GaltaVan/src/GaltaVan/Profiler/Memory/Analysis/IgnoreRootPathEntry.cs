using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// An entry of an ignored root path: the name of the entry's type and the full names of the
    /// fields through which it holds the next entry.
    /// </summary>
    public class IgnoreRootPathEntry
    {
        internal const string ElementName = "Entry";

        private readonly string type;
        private readonly string[] fields;

        public IgnoreRootPathEntry(string type, string[] fields)
        {
            this.type = type;
            this.fields = fields;
        }

        /// <summary>
        /// Reads an entry in the project file's form: its Type and its Fields (left out when
        /// there are none).
        /// </summary>
        internal IgnoreRootPathEntry(HierarchicalReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement(ElementName);
            this.fields = new string[0];
            if (isEmpty)
                return;
            if (reader.IsStartElement("Type"))
                this.type = reader.ReadString("Type");
            if (reader.IsStartElement("Fields"))
            {
                if (reader.IsEmptyElement)
                    reader.ReadEmptyElement();
                else
                    this.fields = reader.ReadStringArray("Fields", "Field");
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// The name an entry stores for its type, as IgnoreRootPathEntrySelector names it.
        /// </summary>
        internal static string GetTypeName(ManagedType type, bool includeAllInstantiations)
        {
            return type.ToString(SyntaxLanguage.CSharp, includeAllInstantiations ? TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments : TypeNameOptions.IncludeNamespaceAndName);
        }

        /// <summary>
        /// True when an instance of <paramref name="type"/> is this entry: of its type and, if
        /// this entry names fields, holding the next one through one of <paramref name="fields"/>.
        /// </summary>
        internal bool Matches(ManagedType type, IEnumerable<StructuredField> fields, bool includeAllInstantiations)
        {
            if (type == null || GetTypeName(type, includeAllInstantiations) != this.type)
                return false;
            return this.fields.Length == 0 || fields.Any(f => this.fields.Contains(f.GetFullName(SyntaxLanguage.CSharp)));
        }

        internal void Write(HierarchicalWriter writer)
        {
            writer.WriteStartElement(ElementName);
            if (this.type != null)
                writer.Write("Type", this.type);
            writer.WriteStringArrayElement(this.fields, "Fields", "Field");
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return this.fields.Length == 0 ? this.type : this.type + " (" + string.Join(", ", this.fields) + ")";
        }
    }
}
