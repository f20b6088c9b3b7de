/*
 * Holds the ids that select an execution context: a process id plus runtime, app domain and thread
 * ids. SessionExecutionContextFilterDefinition keeps an array of these.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [System.Runtime.Serialization.DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class ProcessExecutionContextFilterDefinition
   {
      /// <summary>
      /// The only member written as an XML attribute; the three uint ids are written as child
      /// elements.
      /// </summary>
      [XmlAttribute]
      [System.Runtime.Serialization.DataMember()]
      public int ProcessId
      {
         get;
         set;
      }

      [System.Runtime.Serialization.DataMember()]
      public uint RuntimeId
      {
         get;
         set;
      }

      [System.Runtime.Serialization.DataMember()]
      public uint AppDomainId
      {
         get;
         set;
      }

      [System.Runtime.Serialization.DataMember()]
      public uint ThreadId
      {
         get;
         set;
      }
   }
}
