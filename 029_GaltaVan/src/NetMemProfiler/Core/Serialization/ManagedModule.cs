/*
 * Managed module record: it adds a scope name and an assembly id to the name and id it inherits
 * from ModuleBase, and has no logic of its own.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.galtavan.se/memprofiler")]
    public class ManagedModule : ModuleBase {
        
        private string scopeNameField;
        
        /// <summary>
        /// Written as a child element, unlike the inherited Id, which ModuleBase maps to an XML
        /// attribute.
        /// </summary>
        private uint assemblyIdField;
        
        public string ScopeName {
            get {
                return this.scopeNameField;
            }
            set {
                this.scopeNameField = value;
            }
        }
        
        public uint AssemblyId {
            get {
                return this.assemblyIdField;
            }
            set {
                this.assemblyIdField = value;
            }
        }
    }
}
