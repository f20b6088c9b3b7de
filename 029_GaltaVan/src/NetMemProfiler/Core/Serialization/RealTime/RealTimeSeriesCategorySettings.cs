/*
 * Settings for one category of real-time series: two identifying strings, a display name, an
 * expanded flag, and its series and group items.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace="http://schemas.galtavan.se/memprofiler")]
   public class RealTimeSeriesCategorySettings
   {
      [DataMember()]
      public string FactoryId
      {
         get;
         set;
      }

      [DataMember()]
      public string CategoryKey
      {
         get;
         set;
      }

      [DataMember()]
      public string Name
      {
         get;
         set;
      }

      [DataMember()]
      public Boolean IsExpanded
      {
         get;
         set;
      }

      /// <summary>
      /// Inside the Items wrapper, each entry is written as Series or Group according to its
      /// runtime type. Only these two RealTimeItemSettings subtypes are mapped here.
      /// </summary>
      [XmlArrayItem("Series", typeof(RealTimeSeriesSettings))]
      [XmlArrayItem("Group", typeof(RealTimeGroupSettings))]
      [DataMember()]
      public RealTimeItemSettings[] Items
      {
         get;
         set;
      }
   }
}
