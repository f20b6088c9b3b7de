/*
 * One source entry in a real-time layout: a reference to a session and its filter, inclusion and
 * primary flags, and optional origin and end times.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class RealTimeSourceItem
   {
      /// <summary>
      /// IsPrimary starts true to match its DefaultValue(true). XmlSerializer omits a true value,
      /// and on reading, this constructor supplies it again.
      /// </summary>
      public RealTimeSourceItem()
      {
            IsPrimary = true;
      }

      [DataMember()]
      public Boolean IsIncluded
      {
         get;
         set;
      }

      [DataMember()]
      [DefaultValue( true )]
      public Boolean IsPrimary
      {
         get;
         set;
      }

      [DataMember()]
      public RealTimeSourceReference SourceReference
      {
         get;
         set;
      }
      [DataMember()]
      [DefaultValue( null )]
      public TimeOffsetInfo OriginTime
      {
         get;
         set;
      }

      [DataMember()]
      [DefaultValue( null )]
      public TimeOffsetInfo EndTime
      {
         get;
         set;
      }
   }
}
