using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The root that ends an ignored root path, in the project file's form: its kind (the
    /// element name: GCHandle, Finalizer, OtherRoot, StaticField or Method, the last one for
    /// arguments and locals as well), its flags and, for a static field, the field's type and
    /// name, for a method root the method's name.
    /// </summary>
    public class IgnoreRoot
    {
        private const string FlagsAttribute = "Flags";

        private readonly string kind;
        private readonly int flags;
        private readonly string typeName;
        private readonly string fieldName;
        private readonly string methodName;

        /// <summary>
        /// Argument, Local and Method roots all get the kind "Method". A rule made from one of them
        /// therefore also matches the other two when the flags and method name agree.
        /// </summary>
        public IgnoreRoot(RootReferrer root, bool includeAllInstantiations)
        {
            this.kind = GetKind(root.RootType);
            this.flags = (int)root.RootFlags;
            StaticRootReferrer staticRoot = root as StaticRootReferrer;
            if (staticRoot != null)
            {
                // A static root without a type leaves typeName null.
                this.typeName = staticRoot.Type != null ? IgnoreRootPathEntry.GetTypeName(staticRoot.Type, includeAllInstantiations) : null;
                this.fieldName = staticRoot.Field.Name;
            }
            MethodRootReferrer methodRoot = root as MethodRootReferrer;
            // Without a known function methodName stays null. Matches then only agrees with a rule
            // whose method name is also null.
            if (methodRoot != null && methodRoot.Function != null)
                this.methodName = NamedCallStack.GetFunctionName(methodRoot.Function, includeAllInstantiations);
        }

        private IgnoreRoot(string kind, int flags, string typeName, string fieldName, string methodName)
        {
            this.kind = kind;
            this.flags = flags;
            this.typeName = typeName;
            this.fieldName = fieldName;
            this.methodName = methodName;
        }

        internal static bool IsStartElement(HierarchicalReader reader)
        {
            // These names must stay the same as the strings GetKind returns and Write uses as
            // element names.
            return reader.IsStartElement("GCHandle") || reader.IsStartElement("Finalizer") || reader.IsStartElement("OtherRoot")
                || reader.IsStartElement("StaticField") || reader.IsStartElement("Method");
        }

        private static string GetKind(RootType rootType)
        {
            switch (rootType)
            {
                case RootType.StaticField:
                    return "StaticField";
                case RootType.Argument:
                case RootType.Local:
                case RootType.Method:
                    return "Method";
                case RootType.Finalizer:
                    return "Finalizer";
                case RootType.GCHandle:
                    return "GCHandle";
                default:
                    return "OtherRoot";
            }
        }

        internal static IgnoreRoot Read(HierarchicalReader reader)
        {
            string kind = reader.Reader.LocalName;
            // Taken before ReadStartElementAndAttributes, which moves past the start tag.
            bool isEmpty = reader.IsEmptyElement;
            // A missing Flags attribute comes back null and is read as 0.
            string flags = reader.ReadStartElementAndAttributes(kind, new[] { FlagsAttribute })[0];
            string typeName = null, fieldName = null, methodName = null;
            if (!isEmpty)
            {
                // Child elements are optional and are read in the order Write writes them: Type,
                // Field, Method. For a method root the child element is also named "Method".
                if (kind == "StaticField" && reader.IsStartElement("Type"))
                    typeName = reader.ReadString("Type");
                if (kind == "StaticField" && reader.IsStartElement("Field"))
                    fieldName = reader.ReadString("Field");
                if (kind == "Method" && reader.IsStartElement("Method"))
                    methodName = reader.ReadString("Method");
                reader.ReadEndElement();
            }
            return new IgnoreRoot(kind, flags != null ? System.Xml.XmlConvert.ToInt32(flags) : 0, typeName, fieldName, methodName);
        }

        /// <summary>
        /// True when <paramref name="root"/> is a root of this kind, with these flags and, for a
        /// static field or method root, the same field or method.
        /// </summary>
        internal bool Matches(RootReferrer root, bool includeAllInstantiations)
        {
            // The cheap kind and flags checks come first, before a second IgnoreRoot is built.
            if (root == null || GetKind(root.RootType) != this.kind || (int)root.RootFlags != this.flags)
                return false;
            // The root is converted with the same includeAllInstantiations, so its names take the
            // same form as the stored ones.
            IgnoreRoot other = new IgnoreRoot(root, includeAllInstantiations);
            return other.typeName == this.typeName && other.fieldName == this.fieldName && other.methodName == this.methodName;
        }

        internal void Write(HierarchicalWriter writer)
        {
            writer.WriteStartElement(this.kind);
            // Flags are always written, 0 included. Read turns a missing attribute into 0 as well.
            writer.WriteAttribute(FlagsAttribute, System.Xml.XmlConvert.ToString(this.flags));
            if (this.typeName != null)
                writer.Write("Type", this.typeName);
            if (this.fieldName != null)
                writer.Write("Field", this.fieldName);
            if (this.methodName != null)
                writer.Write("Method", this.methodName);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // A static field shows as "Type.Field". Otherwise the method name is shown, or the
            // kind when there is none.
            if (this.fieldName != null)
                return this.typeName + "." + this.fieldName;
            return this.methodName ?? this.kind;
        }
    }
}
