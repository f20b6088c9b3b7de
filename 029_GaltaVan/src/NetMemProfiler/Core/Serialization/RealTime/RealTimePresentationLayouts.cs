/*
 * Root document for the saved real-time layouts. It is written as a RealTimeLayouts element that
 * holds the layouts and the name of the selected one.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [XmlRoot( ElementName = "RealTimeLayouts", Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class RealTimePresentationLayouts
   {
      /// <summary>
      /// Stores a name only; nothing here checks that it matches a Name in Layouts.
      /// </summary>
      [DataMember()]
      public string SelectedLayout
      {
         get;
         set;
      }

      [XmlArrayItem( ElementName = "Layout" )]
      [DataMember()]
      public RealTimePresentationLayout[] Layouts
      {
         get;
         set;
      }
   }
}
