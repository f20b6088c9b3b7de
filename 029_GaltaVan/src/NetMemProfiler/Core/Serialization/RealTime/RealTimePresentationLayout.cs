/*
 * One named real-time layout: its sources, its series categories, its presentation and graph
 * settings, and two expanded flags.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class RealTimePresentationLayout
   {

      /// <summary>
      /// Sets SourcesExpanded to true. XmlSerializer runs this constructor and skips a value equal
      /// to DefaultValue(true), so a missing element reads back as true. DataContractSerializer
      /// skips constructors, but it always emits this member, so the value still round-trips.
      /// </summary>
      public RealTimePresentationLayout()
      {
         SourcesExpanded = true;

      }
      [DataMember()]
      public string Name
      {
         get;
         set;
      }

      [DataMember()]
      [DefaultValue( true )]
      public bool SourcesExpanded
      {
         get;
         set;
      }

      [DataMember()]
      public Boolean SettingsExpanded
      {
         get;
         set;
      }

      /// <summary>
      /// Written as a Sources wrapper element that holds one Source element per item.
      /// </summary>
      [XmlArrayItem( ElementName = "Source" )]
      [DataMember()]
      public RealTimeSourceItem[] Sources
      {
         get;
         set;
      }

      [XmlArrayItem( ElementName="Category" )]
      [DataMember()]
      public RealTimeSeriesCategorySettings[] Categories
      {
         get;
         set;
      }

      [DataMember()]
      public RealTimePresentationSettings Settings
      {
         get;
         set;
      }

      [DataMember()]
      public RealTimeGraphSettings GraphSettings
      {
         get;
         set;
      }
   }
}
