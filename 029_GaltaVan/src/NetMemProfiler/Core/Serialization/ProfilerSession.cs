/*
 * Root XML document for a session: its loaded modules and its property flags.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [XmlRoot( Namespace = "http://schemas.galtavan.se/memprofiler", IsNullable = false )]
   [Serializable()]
   public class ProfilerSession
   {
      /// <summary>
      /// With two typed XmlElement attributes and no wrapper element, each module is written
      /// directly under the root as a ManagedModule or NativeModule element, chosen by its runtime
      /// type.
      /// </summary>
      [XmlElement( "ManagedModule", typeof( ManagedModule ) )]
      [XmlElement( "NativeModule", typeof( NativeModule ) )]
      public ModuleBase[] Modules
      {
         get;
         set;
      }

      public SessionProperties SessionProperties
      {
         get;
         set;
      }
    }
}
