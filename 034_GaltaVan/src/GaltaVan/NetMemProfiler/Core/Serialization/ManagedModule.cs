/*
 * Holds the XML-serialized description of a managed module: a scope name and an assembly id,
 * layered on the members it inherits from ModuleBase.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    public class ManagedModule : ModuleBase
    {
        private String scopeNameField;

        private UInt32 assemblyIdField;

        public String ScopeName
        {
            set
            {			
				this.scopeNameField=value;
			}
            get
            {
				return this.scopeNameField;
			}
        }
        
        /// <summary>
        /// Unsigned 32-bit, so it holds 0 to 4294967295 and can never be negative.
        /// </summary>
        public UInt32 AssemblyId
        {
            set
            {
				this.assemblyIdField=value;
			}
            get
            {
				return this.assemblyIdField;
			}
        }
    }
}
