/*
 * Common base for the module records in a profiler session, holding a name and a numeric id. The
 * XmlInclude attributes register NativeModule and ManagedModule, so XmlSerializer can read and
 * write those subclasses wherever ModuleBase is the declared type.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(NativeModule))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ManagedModule))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.galtavan.se/memprofiler")]
    public class ModuleBase {
        
        private string nameField;
        
        private uint idField;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <summary>
        /// Written as an XML attribute on the module element, while Name is written as a child
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
