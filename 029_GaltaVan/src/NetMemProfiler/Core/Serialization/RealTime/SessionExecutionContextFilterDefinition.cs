/*
 * Filter over a session, made of per-process filter definitions.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class SessionExecutionContextFilterDefinition
   {
      /// <summary>
      /// XmlElement with no wrapper writes each entry as a repeated ProcessFilter element directly
      /// under this one.
      /// </summary>
      [XmlElement( ElementName="ProcessFilter" )]
      [DataMember()]
      public ProcessExecutionContextFilterDefinition[] ProcessFilters
      {
         get;
         set;
      }
   }
}
