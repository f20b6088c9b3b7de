/*
 * Per-process part of a snapshot header, readable by both XmlSerializer and
 * DataContractSerializer. It carries the same counts, instance id range, sizes and finalizer flags
 * as SnapshotHeader, which holds an array of these in its Processes member. Every member is a
 * plain auto-property or public field with no checks.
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
   public class ProcessSnapshotHeader
   {
      [DataMember()]
      public int ProcessId
      {
         get;
         set;
      }

      [DataMember()]
      public int ReportedInstancesCount;

      [DataMember()]
      public long InstanceDataSize
      {
         get;
         set;
      }

      [DataMember()]
      public uint MinInstanceId;

      [DataMember()]
      public uint MaxInstanceId;

      /// <summary>
      /// DefaultValue(0) only makes XmlSerializer omit a zero. DataContractSerializer still writes
      /// the zero, because EmitDefaultValue is not turned off.
      /// </summary>
      [DataMember()]
      [DefaultValue( 0 )]
      public int MaxDuplicatesDepth;

      [DataMember()]
      public long SnapshotSize
      {
         get;
         set;
      }

      [DataMember()]
      public string AccumulatedRuntime
      {
         get;
         set;
      }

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

   }
}
