/*
 * Display options for a real-time graph, kept as plain auto-properties with no defaults or
 * validation. With no DefaultValue attributes, XmlSerializer writes every member. A new instance
 * has false flags and zero sizes until a caller sets them.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class RealTimeGraphSettings
   {
      [DataMember()]
      public bool ShowRecentDataGraph
      {
         get;
         set;
      }

      [DataMember()]
      public bool IncludeZero
      {
         get;
         set;
      }

      [DataMember()]
      public bool TimeMarkerVisible
      {
         get;
         set;
      }

      /// <summary>
      /// No range is enforced here; zero or negative values pass through unchanged.
      /// </summary>
      [DataMember()]
      public double RecentDataLength
      {
         get;
         set;
      }

      [DataMember()]
      public bool UseSeparateRecentDataAxis
      {
         get;
         set;
      }

      [DataMember()]
      public AxisAutoscale Autoscale
      {
         get;
         set;
      }

      [DataMember()]
      public double RecentGraphRelativeSize
      {
         get;
         set;
      }
   }
}
