/*
 * Flags describing what a profiled session collected, stored in a ProfilerSession document. The
 * class carries no DataContract, only XmlType. Each DefaultValue keeps a member that equals that
 * value out of the XML.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class SessionProperties
   {
      [DefaultValue( false )]
      public bool DisposeTrackerEnabled { get; set; }

      [DefaultValue( false )]
      public bool RealTimeCollected { get; set; }

      [DefaultValue( false )]
      public bool HeapUtilizationTrackerEnabled { get; set; }

      [DefaultValue( false )]
      public bool ResourceTrackerEnabled { get; set; }

      [DefaultValue( false )]
      public bool AppDomainsTracked { get; set; }

      [DefaultValue( false )]
      public bool ThreadsTracked { get; set; }

      [DefaultValue( false )]
      public bool IsAttached { get; set; }

      [DefaultValue( false )]
      public bool Is64Bit { get; set; }

      [DefaultValue( InstanceTracking.Full )]
      public InstanceTracking InstanceTracking { get; set; }

      [DefaultValue( false )]
      public bool CallStacksEnabled { get; set; }

      /// <summary>
      /// An empty string is left out of the XML, and a missing element leaves the property null
      /// when read.
      /// </summary>
      [DefaultValue( "" )]
      public string AbsoluteProjectPath { get; set; }

      [DefaultValue( "" )]
      public string RelativeProjectPath { get; set; }
   }
}
