/*
 * Profiling options for a session, written by XmlSerializer and DataContractSerializer. Most
 * members are public fields whose initializers match their DefaultValue, so XmlSerializer omits
 * values left at the default and restores them from the initializer on reading.
 * DataContractSerializer writes every DataMember unless EmitDefaultValue is false. Nullable
 * members are paired with ShouldSerialize methods, so null means unset and is not written. Five
 * nullable members lack DataMember and have ShouldSerialize methods that return false, so they can
 * be read from XML but are never written.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
   [Serializable()]
   [XmlType( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   [DataContract( Namespace = "http://schemas.galtavan.se/memprofiler" )]
   public class SessionSettings
   {
      [DataMember()]
      [DefaultValue( ProfilingLevel.Custom )]
      public ProfilingLevel ProfilingLevel = ProfilingLevel.Custom;

      /// <summary>
      /// Starts true, not null. An XML document without this element reads back as true, and
      /// setting it to null makes ShouldSerializeCollectRealTime drop it on write.
      /// </summary>
      [DataMember()]
      public bool? CollectRealTime = true;
      [DataMember()]
      [DefaultValue( true )]
      public bool EnableDelayedObjectCleanup = true;

      [DataMember()]
      public bool? EnableDisposeTracker;

      [DataMember()]
      [DefaultValue( true )]
      public bool EnableRootIdentification = true;

      /// <summary>
      /// Null means not set; ShouldSerializeInstanceTracking writes it only when it has a value.
      /// </summary>
      [DataMember()]
      public InstanceTracking? InstanceTracking;

      [DataMember()]
      public bool? TrackHeapUtilization;

      [DataMember()]
      public bool? EnableAllocationCallStacks;

      [DataMember()]
      [DefaultValue( 1024 )]
      public int MaxCollectedMemory = 1024;

      [DataMember()]
      [DefaultValue( 2048 )]
      public int MaxUncollectedMemory = 2048;

      [DataMember()]
      [DefaultValue( true )]
      public bool HookAllUnmanagedFunctions = true;

      [DataMember()]
      [DefaultValue( false)]
      public bool DisableInlining = false;

      [DataMember()]
      [DefaultValue( false )]
      public bool EnableResourceTracker = false;

      [DataMember()]
      [DefaultValue( CodeInjection.Always )]
      public CodeInjection UseCodeInjection = CodeInjection.Always;

      [DataMember()]
      [DefaultValue( false )]
      public bool EnableNativeProfiling = false;

      [DataMember()]
      [DefaultValue( "" )]
      public string AutosaveFilePattern = "Autosaved session (%DATE% %TIME%)";

      [DataMember()]
      [DefaultValue( SessionEndAction.AskUser )]
      public SessionEndAction SessionEndAction = SessionEndAction.AskUser;

      [DataMember()]
      [DefaultValue( "" )]
      public string AutosaveFolder = "";

      [DataMember()]
      public MemoryLeakAction MemoryLeakAction;

      /// <summary>
      /// An auto-property with no initializer, so it starts at the enum's zero value.
      /// </summary>
      [DataMember()]
      [DefaultValue(SendProfilerSession.Never)]
      public SendProfilerSession SendSessionForTestSession { get; set; }

      [DataMember()]
      [DefaultValue( SendProfilerSession.WhenFailed )]
      public SendProfilerSession SendSessionForTestCase { get; set; } = SendProfilerSession.WhenFailed ;


      [DataMember()]
      [DefaultValue( "" )]
      public string TestCaseSessionFilePath = "";

      [DataMember()]
      [DefaultValue( true )]
      public bool EnableLowTrust2 = true;

      [DataMember()]
      [DefaultValue( true )]
      public bool MemLeakCollectFullSnapshot = true;

      /// <summary>
      /// Not a DataMember, and ShouldSerializeCollectFullSnapshot returns false. XmlSerializer
      /// reads it when present but never writes it, and DataContractSerializer ignores it.
      /// </summary>
      public bool? CollectFullSnapshot;

      [DataMember()]
      [DefaultValue( true )]
      public bool MemLeakStartUI = true;

      [DefaultValue(null)]
      public bool? StartUI;

      [DefaultValue( null )]
      public bool? StopSession;

      [DataMember()]
      [DefaultValue( false )]
      public bool MemLeakStopSession = false;

      [DataMember()]
      [DefaultValue( true )]
      public bool MemLeakHaltThread = true;

      public bool? HaltThread;

      [DataMember()]
      [DefaultValue( SymbolLoad.Always )]
      public SymbolLoad LoadSymbols = SymbolLoad.Always;

      [DataMember()]
      [DefaultValue( true )]
      public bool AutomaticallySaveSnapShots = true;

      [DataMember()]
      [DefaultValue( true )]
      public bool IncludeInstanceData = true;

      [DataMember()]
      [DefaultValue( false )]
      public bool AutoCollectSnapshots = false;

      /// <summary>
      /// Defaults are at most 10 triggered snapshots, an interval of 10 and a stop count of 1. No
      /// range checks are applied to these integers.
      /// </summary>
      [DataMember()]
      [DefaultValue( 10 )]
      public int MaxTriggeredSnapShots = 10;

      [DataMember()]
      [DefaultValue( true )]
      public bool SelectSaveSnapShots = true;

      [DataMember()]
      [DefaultValue( 10 )]
      public int AutoCollectInterval = 10;

      [DataMember()]
      [DefaultValue( false )]
      public bool AutoStopSession = false;

      [DataMember()]
      [DefaultValue( 1 )]
      public int AutoCollectStopCount = 1;

      [DataMember()]
      [DefaultValue( false )]
      public bool TrackPeakMemory = false;

      [DataMember()]
      [DefaultValue( 10 )]
      public int PeakMemoryThreshold = 10;

      /// <summary>
      /// Separate from PeakMemoryThreshold above. It is never written and is filled only when an
      /// XML input contains it.
      /// </summary>
      public int? PeakMemoryTreshold;

      [DataMember()]
      [DefaultValue( true )]
      public bool PerformNativeStackWalk = true;

      [DataMember()]
      [DefaultValue( AppDomainThreadTracking.None )]
      public AppDomainThreadTracking AppDomainThreadTracking = AppDomainThreadTracking.None;

      /// <summary>
      /// Defaults to Int32.MaxValue; XmlSerializer omits the element while it stays at that value.
      /// </summary>
      [DataMember()]
      [DefaultValue( Int32.MaxValue )]
      public int MaxStackWalkDepth = Int32.MaxValue;

      [DataMember()]
      [DefaultValue( 1000 )]
      public int MaxStackDepth2 = 1000;

      [DataMember()]
      [DefaultValue( 1000000 )]
      public int MaxSkippableNodes = 1000000;

      [DataMember()]
      [DefaultValue(RemoveEmptyProcess.UnitTest)]
      public RemoveEmptyProcess RemoveEmptyProcess = RemoveEmptyProcess.UnitTest;

      /// <summary>
      /// EmitDefaultValue = false drops false from DataContractSerializer output too, and missing
      /// input reads as false with either serializer.
      /// </summary>
      [DataMember( EmitDefaultValue = false )]
      [DefaultValue( false )]
      public bool IncludeInstanceAddress = false;

      [DataMember()]
      [DefaultValue( false )]
      public bool PerformManagedEntryStackWalk = false;

      /// <summary>
      /// XmlSerializer calls this to decide whether to write CollectRealTime, and it returns true
      /// only when a value is set. For example, null writes nothing, while false writes the
      /// element.
      /// </summary>
      public bool ShouldSerializeCollectRealTime()
      {
         return CollectRealTime.HasValue;
      }

      public bool ShouldSerializeEnableDisposeTracker()
      {
         return EnableDisposeTracker.HasValue;
      }

      public bool ShouldSerializeInstanceTracking()
      {
         return InstanceTracking.HasValue;
      }


      public bool ShouldSerializeTrackHeapUtilization()
      {
         return TrackHeapUtilization.HasValue;
      }

      public bool ShouldSerializeEnableAllocationCallStacks()
      {
         return EnableAllocationCallStacks.HasValue;
      }

      /// <summary>
      /// Always returns false, so CollectFullSnapshot is never written whatever its value. The same
      /// holds for the four methods below.
      /// </summary>
      public bool ShouldSerializeCollectFullSnapshot()
      {
         return false;
      }


      public bool ShouldSerializeStartUI()
      {
         return false;
      }

      public bool ShouldSerializeStopSession()
      {
         return false;
      }

      public bool ShouldSerializeHaltThread()
      {
         return false;
      }

      public bool ShouldSerializePeakMemoryTreshold()
      {
         return false;
      }

   }
}
