/*
 * Presentation options for a real-time layout: optional accumulation settings and an end-time
 * flag.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel;
using GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class RealTimePresentationSettings
   {
      /// <summary>
      /// When null, the element is left out of the XML and reads back as null.
      /// </summary>
      [DataMember()]
      [DefaultValue( null )]
      public AccumulationSettings AccumulationSettings
      {
         get;
         set;
      }

      [DataMember()]
      public Boolean UseEndTimes
      {
            get;
            set;
      }
   }
}
