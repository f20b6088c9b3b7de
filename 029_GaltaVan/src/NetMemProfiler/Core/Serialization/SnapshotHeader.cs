/*
 * Header for one snapshot in a session file, listed in SessionFileHeader.SnapshotHeaders. It holds
 * a name, a comment, a snapshot number, instance counts and id range, sizes, a collection kind,
 * runtime and time strings, finalizer flags, and an optional per-process breakdown as
 * ProcessSnapshotHeader entries. Most value members carry DefaultValue, so XmlSerializer omits
 * zero, false or null, while DataContractSerializer still writes them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
   [Serializable()]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance" )]
   public class SnapshotHeader
   {
      [DataMember()]
      public string Name
      {
         get;
         set;
      }

      [DataMember()]
      public string Comment
      {
         get;
         set;
      }

      [DataMember()]
      public int SnapshotNo
      {
         get;
         set;
      }
      [DataMember()]
      [DefaultValue( 0 )]
      public int ReportedInstancesCount;

      [DataMember()]
      [DefaultValue((int)0)]
      public long InstanceDataSize
      {
         get;
         set;
      }

      [DataMember()]
      [DefaultValue( (uint) 0)]
      public uint MinInstanceId;

      [DataMember()]
      [DefaultValue( (uint) 0 )]
      public uint MaxInstanceId;

      [DataMember()]
      [DefaultValue( 0 )]
      public int MaxDuplicatesDepth;

      [DataMember()]
      [DefaultValue( 0 )]
      public long SnapshotSize
      {
         get;
         set;
      }

      /// <summary>
      /// Initialized to Undefined to match its DefaultValue, so an absent element reads back as
      /// Undefined with XmlSerializer.
      /// </summary>
      [DataMember()]
      [DefaultValue( SnapshotCollection.Undefined )]
      public SnapshotCollection SnapshotCollection = SnapshotCollection.Undefined;

      [DataMember()]
      [DefaultValue(null)]
      public string AccumulatedRuntime
      {
         get;
         set;
      }

      [DataMember()]
      public String SnapshotTime
      {
         get;
         set;
      }

      /// <summary>
      /// XmlIgnore and the lack of DataMember keep this out of both serializers. It exists only in
      /// memory and is null after any load.
      /// </summary>
      [XmlIgnore()]
      public int? GcCount
      {
         get;
         set;
      }

      /// <summary>
      /// Null means unknown; DefaultValue(null) keeps a null out of the XML.
      /// </summary>
      [DataMember()]
      [DefaultValue( null )]
      public bool? IsDebugSnapshot;

      [DataMember()]
      [DefaultValue( false )]
      public bool HasFinalizersInfo
      {
         get;
         set;
      }

      [DataMember()]
      [DefaultValue( false )]
      public bool FinalizersTimedOut
      {
         get;
         set;
      }

      [DataMember()]
      [DefaultValue( false )]
      public bool SingleFinalizerTimedOut
      {
         get;
         set;
      }

      /// <summary>
      /// Left out of the XML when null.
      /// </summary>
      [DataMember()]
      [DefaultValue( null )]
      public ProcessSnapshotHeader[] Processes
      {
         get;
         set;
      }
   }
}
