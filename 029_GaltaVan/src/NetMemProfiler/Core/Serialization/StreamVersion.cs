/*
 * Pairs a stream name with a version number; SessionFileHeader keeps an array of these.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
   [Serializable()]
   [SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance" )]
   public class StreamVersion
   {
      public string StreamName;

      public int Version;
   }
}
