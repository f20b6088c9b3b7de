/*
 * Header of a saved session file, readable by both XmlSerializer and DataContractSerializer. It
 * records file and project paths, version numbers, snapshot and process headers, and flags for
 * what was tracked. Members are public fields. Several carry EmitDefaultValue = false or
 * DefaultValue, so zero, false or null values are left out of the output. On reading, those
 * members fall back to the field initializer or the type default.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
   [Serializable()]
   [XmlRoot( Namespace = "http://schemas.galtavan.se/memprofiler", IsNullable = false )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance" )]
   public class SessionFileHeader
   {
      [DefaultValue(null)]
      [DataMember()]
      public string SessionId;

      [DataMember()]
      public string Version;
      [DataMember()]
      public int InternalVersion;

      /// <summary>
      /// EmitDefaultValue = false together with DefaultValue(0) keeps a zero out of both
      /// serializers' output, and a file without this member reads back as 0.
      /// </summary>
      [DataMember( EmitDefaultValue = false )]
      [DefaultValue(0)]
      public int OriginalInternalVersion = 0;

      /// <summary>
      /// XmlArray(IsNullable = true) lets XmlSerializer write a null array as a nil element instead
      /// of dropping it.
      /// </summary>
      [DataMember( EmitDefaultValue = false )]
      [XmlArray( IsNullable = true )]
      [DefaultValue( null )]
      public StreamVersion[] StreamVersions = null;


      [DataMember()]
      public string AbsolutePath;

      [DataMember()]
      public string RelativePath;

      [DataMember( EmitDefaultValue = false )]
      [DefaultValue(null)]
      public SnapshotHeader[] SnapshotHeaders;

      [DataMember( EmitDefaultValue = false )]
      [DefaultValue( null )]
      public ProcessHeader[] ProcessHeaders;

      [DataMember()]
      public bool DisposeTrackerEnabled;

      [DataMember()]
      public bool CollectRealTime;

      [DataMember()]
      public bool TrackHeapUtilization;

      [DataMember()]
      [DefaultValue( false )]
      public bool ResourceTrackerEnabled = false;

      [DataMember()]
      [DefaultValue( false )]
      public bool IsAttached = false;

      [DataMember()]
      [DefaultValue( false )]
      public bool Is64Bit = false;

      /// <summary>
      /// This member has no DefaultValue, so both serializers always write this enum.
      /// </summary>
      [DataMember()]
      public AppDomainThreadTracking AppDomainThreadTracking;

      [DataMember()]
      public InstanceTracking InstanceTracking;

      [DataMember()]
      public bool CallStacksEnabled;

      [DataMember( EmitDefaultValue = false )]
      [DefaultValue( false )]
      public bool HasInstanceAddress;

      [DataMember()]
      public string AbsoluteProjectPath;

      [DataMember()]
      public string RelativeProjectPath;

      [DataMember( EmitDefaultValue = false )]
      [DefaultValue( 0 )]
      public int Flags;

      [DataMember( EmitDefaultValue = false )]
      [DefaultValue( null )]
      public string SessionStartTime;
   }
}
