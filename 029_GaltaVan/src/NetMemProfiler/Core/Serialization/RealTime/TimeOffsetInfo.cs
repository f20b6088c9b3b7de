/*
 * Used for the origin and end times of a real-time source item. It holds a category and a text,
 * each with an integer index, and does nothing to keep the strings and indices in step.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GaltaVan;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class TimeOffsetInfo
   {
      [DataMember()]
      public string Category
      {
         get;
         set;
      }

      [DataMember()]
      public string Text
      {
         get;
         set;
      }
      [DataMember()]
      public int TextIndex
      {
         get;
         set;
      }

      [DataMember()]
      public int CategoryIndex
      {
         get;
         set;
      }
   }
}
