/*
 * Identifies a session by id plus absolute and relative paths; SessionFileHeader has the same
 * three fields. It can be a root element on its own or be nested in RealTimeSourceReference.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
   [Serializable()]
   [XmlRoot( Namespace = "http://schemas.galtavan.se/memprofiler", IsNullable = false )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance" )]
   public class SessionReference
   {
      [DefaultValue( null )]
      [DataMember()]
      public string SessionId;

      [DataMember()]
      public string AbsolutePath;

      [DataMember()]
      public string RelativePath;
   }
}
