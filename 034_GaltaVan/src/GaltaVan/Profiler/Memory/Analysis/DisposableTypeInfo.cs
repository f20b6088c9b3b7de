using System;
using System.Xml;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// What disposing the instances of one disposable type does (releases a resource, detaches
    /// events, ...), as a disposable types definition file tells it or as found by scanning the
    /// type's assembly; an entry of the <see cref="DisposableTypeCatalog"/>. In a definition file
    /// it is one DisposableTypeInfo element, its facts as attributes.
    /// </summary>
    internal class DisposableTypeInfo
    {
        private const string ElementName = "DisposableTypeInfo";

        private static readonly string[] FlagNames = new string[]
        {
            "ReleaseResource", "DetachEvents", "RemoveFromCollection", "DisposeOther", "ClearReferences",
            "CommitAction", "ReleaseCOM", "SuppressFinalize", "PooledInstance"
        };

        private readonly string assemblyName;
        private readonly string typeName;
        private Version version;
        private readonly bool[] flags = new bool[FlagNames.Length];
        private string additionalDisposeMethods = string.Empty;
        private string substituteDisposeMethods = string.Empty;

        /// <summary>
        /// Reads the DisposableTypeInfo element at the reader's position, of a type of the given
        /// assembly; a fact missing from the element is false (or no methods).
        /// </summary>
        internal DisposableTypeInfo(HierarchicalReader reader, string assemblyName)
        {
            XmlReader xmlReader = reader.Reader;
            if (!xmlReader.IsStartElement(ElementName))
                throw new XmlException("Expected a " + ElementName + " element.");

            this.assemblyName = assemblyName;
            this.typeName = xmlReader.GetAttribute("TypeName") ?? string.Empty;
            string versionText = xmlReader.GetAttribute("Version");
            this.version = string.IsNullOrEmpty(versionText) ? null : new Version(versionText);
            for (int i = 0; i < FlagNames.Length; i++)
                this.flags[i] = xmlReader.GetAttribute(FlagNames[i]) is string flag && XmlConvert.ToBoolean(flag);
            this.additionalDisposeMethods = xmlReader.GetAttribute("AdditionalDisposeMethods") ?? string.Empty;
            this.substituteDisposeMethods = xmlReader.GetAttribute("SubstituteDisposeMethods") ?? string.Empty;

            bool isEmpty = xmlReader.IsEmptyElement;
            xmlReader.ReadStartElement();
            if (!isEmpty)
                xmlReader.ReadEndElement();
        }

        /// <summary>
        /// A type found by scanning an assembly: nothing is known of what its disposal does.
        /// </summary>
        internal DisposableTypeInfo(string assemblyName, string typeName, Version version)
        {
            this.assemblyName = assemblyName;
            this.typeName = typeName;
            this.version = version;
        }

        private DisposableTypeInfo(DisposableTypeInfo info)
            : this(info.assemblyName, info.typeName, info.version)
        {
            Array.Copy(info.flags, this.flags, this.flags.Length);
            this.additionalDisposeMethods = info.additionalDisposeMethods;
            this.substituteDisposeMethods = info.substituteDisposeMethods;
        }

        public string AssemblyName
        {
            get { return this.assemblyName; }
        }

        public string TypeName
        {
            get { return this.typeName; }
        }

        public bool ReleaseResource
        {
            get { return this.flags[0]; }
        }

        public bool DetachEvents
        {
            get { return this.flags[1]; }
        }

        public bool RemoveFromCollection
        {
            get { return this.flags[2]; }
        }

        public bool DisposeOther
        {
            get { return this.flags[3]; }
        }

        public bool ClearReferences
        {
            get { return this.flags[4]; }
        }

        public bool CommitAction
        {
            get { return this.flags[5]; }
        }

        public bool ReleaseCOM
        {
            get { return this.flags[6]; }
        }

        public bool SuppressFinalize
        {
            get { return this.flags[7]; }
        }

        public bool PooledInstance
        {
            get { return this.flags[8]; }
        }

        /// <summary>
        /// Further methods that dispose an instance, ';'-separated, such as "Close()"; empty when
        /// none.
        /// </summary>
        public string AdditionalDisposeMethods
        {
            get { return this.additionalDisposeMethods; }
        }

        /// <summary>
        /// Methods that replace Dispose for this type, ';'-separated; empty when none.
        /// </summary>
        public string SubstituteDisposeMethods
        {
            get { return this.substituteDisposeMethods; }
        }

        /// <summary>
        /// The info now stands for the given version of the type's assembly.
        /// </summary>
        internal void Assign(Version version)
        {
            this.version = version;
        }

        /// <summary>
        /// The info of this type completed by that of a base type: what disposing the base does is
        /// done by the derived type's disposal too, and so are the base's dispose methods.
        /// </summary>
        internal DisposableTypeInfo MergeBaseTypeInfo(DisposableTypeInfo baseInfo)
        {
            var merged = new DisposableTypeInfo(this);
            for (int i = 0; i < merged.flags.Length; i++)
                merged.flags[i] |= baseInfo.flags[i];
            merged.additionalDisposeMethods = JoinMethods(this.additionalDisposeMethods, baseInfo.additionalDisposeMethods);
            merged.substituteDisposeMethods = JoinMethods(this.substituteDisposeMethods, baseInfo.substituteDisposeMethods);
            return merged;
        }

        private static string JoinMethods(string methods, string baseMethods)
        {
            if (methods.Length == 0)
                return baseMethods;
            return baseMethods.Length == 0 ? methods : methods + ";" + baseMethods;
        }

        /// <summary>
        /// Writes the info as the element that the reading constructor reads; the assembly name is
        /// written only with includeAssemblyName, since a definition file groups types by assembly.
        /// </summary>
        internal void WriteXml(XmlWriter writer, bool includeAssemblyName)
        {
            writer.WriteStartElement(ElementName);
            writer.WriteAttributeString("TypeName", this.typeName);
            if (includeAssemblyName)
                writer.WriteAttributeString("AssemblyName", this.assemblyName);
            if (this.version != null)
                writer.WriteAttributeString("Version", this.version.ToString());
            for (int i = 0; i < FlagNames.Length; i++)
            {
                if (this.flags[i])
                    writer.WriteAttributeString(FlagNames[i], XmlConvert.ToString(true));
            }
            if (this.additionalDisposeMethods.Length > 0)
                writer.WriteAttributeString("AdditionalDisposeMethods", this.additionalDisposeMethods);
            if (this.substituteDisposeMethods.Length > 0)
                writer.WriteAttributeString("SubstituteDisposeMethods", this.substituteDisposeMethods);
            writer.WriteEndElement();
        }
    }
}
