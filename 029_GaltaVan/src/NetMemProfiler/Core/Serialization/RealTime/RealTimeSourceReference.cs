/*
 * Points a real-time source at a session through a SessionReference, paired with an
 * execution-context filter definition. Either member may be left null.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class RealTimeSourceReference
   {
      [DataMember()]
      public SessionReference Session
      {
         get;
         set;
      }
      [DataMember()]
      public SessionExecutionContextFilterDefinition Filter
      {
         get;
         set;
      }
   }
}
