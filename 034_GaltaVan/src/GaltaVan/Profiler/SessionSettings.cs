using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The options of a profiling session, as edited by the user and kept in projects and
    /// session files. Every change raises PropertyChanged and then SettingsChanged.
    /// </summary>
    public class SessionSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults hold for new settings and, when reading data, for the options that data
        /// leaves null.
        /// </summary>
        private ProfilingLevel profilingLevel = ProfilingLevel.Custom;
        private InstanceTracking instanceTracking = InstanceTracking.Full;
        private bool collectRealTime = true;
        private bool enableDisposeTracker = true;
        private bool trackHeapUtilization = true;
        private bool enableAllocationCallStacks = true;
        private bool enableRootIdentification = true;
        private bool disableInlining;
        private bool enableResourceTracker;
        private bool enableNativeProfiling;
        private bool trackPeakMemory;
        private int? peakMemoryTreshold = 10;
        private AppDomainThreadTracking appDomainThreadTracking = AppDomainThreadTracking.None;
        private SessionEndAction sessionEndAction = SessionEndAction.AskUser;
        private MemoryLeakAction memLeakAction;
        private bool memLeakCollectFullSnapshot = true;
        private bool memLeakStartUI = true;
        private bool memLeakStopSession;
        private bool memLeakHaltThread = true;
        private string autosaveFilePattern = "Autosaved session (%DATE% %TIME%)";
        private string autosaveFolder = "";
        private SymbolLoad loadSymbols = SymbolLoad.Always;
        private bool automaticallySaveSnapShots = true;
        private bool includeInstanceData = true;
        private bool includeInstanceAddress;
        private bool selectSaveSnapShots = true;
        private bool autoCollectSnapshots;
        private int autoCollectInterval = 10;
        private int autoCollectStopCount = 1;
        private bool autoStopSession;
        private int maxTriggeredSnapShots = 10;
        private SendProfilerSession sendSessionForTestSession;
        private SendProfilerSession sendSessionForTestCase = SendProfilerSession.WhenFailed;
        private string testCaseSessionFilePath = "";
        private string testSessionFilePath = "";
        private string testSessionFileEvent = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler SettingsChanged;

        public SessionSettings()
        {
        }

        /// <summary>
        /// Settings read from a project or session file. Options left unset there keep the
        /// defaults of this class.
        /// </summary>
        public SessionSettings(Data.SessionSettings data)
        {
            // These casts, and those in ToSerialized, keep the numeric value, so each enum must
            // number its members the same way as its counterpart in Data.
            this.profilingLevel = (ProfilingLevel)data.ProfilingLevel;
            // A null InstanceTracking in data keeps the default Full.
            this.instanceTracking = data.InstanceTracking != null ? (InstanceTracking)data.InstanceTracking.Value : this.instanceTracking;
            this.collectRealTime = data.CollectRealTime ?? this.collectRealTime;
            this.enableDisposeTracker = data.EnableDisposeTracker ?? this.enableDisposeTracker;
            this.trackHeapUtilization = data.TrackHeapUtilization ?? this.trackHeapUtilization;
            this.enableAllocationCallStacks = data.EnableAllocationCallStacks ?? this.enableAllocationCallStacks;
            // Non-nullable values from data replace the defaults of this class unconditionally.
            this.enableRootIdentification = data.EnableRootIdentification;
            this.disableInlining = data.DisableInlining;
            this.enableResourceTracker = data.EnableResourceTracker;
            this.enableNativeProfiling = data.EnableNativeProfiling;
            this.trackPeakMemory = data.TrackPeakMemory;
            // Data carries this option under two spellings; PeakMemoryTreshold wins when set, and
            // PeakMemoryThreshold is the fallback.
            this.peakMemoryTreshold = data.PeakMemoryTreshold ?? data.PeakMemoryThreshold;
            this.appDomainThreadTracking = (AppDomainThreadTracking)data.AppDomainThreadTracking;
            this.sessionEndAction = (SessionEndAction)data.SessionEndAction;
            this.memLeakAction = (MemoryLeakAction)data.MemoryLeakAction;
            // This line and the next three follow one rule: the short name wins when set, and the
            // MemLeak name is the fallback.
            this.memLeakCollectFullSnapshot = data.CollectFullSnapshot ?? data.MemLeakCollectFullSnapshot;
            this.memLeakStartUI = data.StartUI ?? data.MemLeakStartUI;
            this.memLeakStopSession = data.StopSession ?? data.MemLeakStopSession;
            this.memLeakHaltThread = data.HaltThread ?? data.MemLeakHaltThread;
            this.autosaveFilePattern = data.AutosaveFilePattern;
            this.autosaveFolder = data.AutosaveFolder;
            this.loadSymbols = (SymbolLoad)data.LoadSymbols;
            this.automaticallySaveSnapShots = data.AutomaticallySaveSnapShots;
            this.includeInstanceData = data.IncludeInstanceData;
            this.includeInstanceAddress = data.IncludeInstanceAddress;
            this.selectSaveSnapShots = data.SelectSaveSnapShots;
            this.autoCollectSnapshots = data.AutoCollectSnapshots;
            this.autoCollectInterval = data.AutoCollectInterval;
            this.autoCollectStopCount = data.AutoCollectStopCount;
            this.autoStopSession = data.AutoStopSession;
            this.maxTriggeredSnapShots = data.MaxTriggeredSnapShots;
            this.sendSessionForTestSession = (SendProfilerSession)data.SendSessionForTestSession;
            this.sendSessionForTestCase = (SendProfilerSession)data.SendSessionForTestCase;
            this.testCaseSessionFilePath = data.TestCaseSessionFilePath;
            // Property initializers run before this body, so CallStacksSettings already exists
            // here.
            this.CallStacksSettings.PerformNativeStackWalk = data.PerformNativeStackWalk;
            // In data, int.MaxValue means no depth limit and becomes null here; a depth of 64
            // stays 64.
            this.CallStacksSettings.MaxStackDepth = data.MaxStackWalkDepth != int.MaxValue ? data.MaxStackWalkDepth : (int?)null;
        }

        /// <summary>
        /// Writes these settings into data, the form kept in project files; what data holds
        /// beyond them stays as it was.
        /// </summary>
        internal Data.SessionSettings ToSerialized(Data.SessionSettings data)
        {
            data.ProfilingLevel = (Data.ProfilingLevel)this.profilingLevel;
            // InstanceTracking and the four Boolean options below are written as values, so
            // reading this data back no longer falls back to the class defaults for them.
            data.InstanceTracking = (Data.InstanceTracking)this.instanceTracking;
            data.CollectRealTime = this.collectRealTime;
            data.EnableDisposeTracker = this.enableDisposeTracker;
            data.TrackHeapUtilization = this.trackHeapUtilization;
            data.EnableAllocationCallStacks = this.enableAllocationCallStacks;
            data.EnableRootIdentification = this.enableRootIdentification;
            data.DisableInlining = this.disableInlining;
            data.EnableResourceTracker = this.enableResourceTracker;
            data.EnableNativeProfiling = this.enableNativeProfiling;
            data.TrackPeakMemory = this.trackPeakMemory;
            data.PeakMemoryTreshold = this.peakMemoryTreshold;
            // A null threshold clears PeakMemoryTreshold but leaves PeakMemoryThreshold as it was,
            // so reading back takes the value held there.
            data.PeakMemoryThreshold = this.peakMemoryTreshold ?? data.PeakMemoryThreshold;
            data.AppDomainThreadTracking = (Data.AppDomainThreadTracking)this.appDomainThreadTracking;
            data.SessionEndAction = (Data.SessionEndAction)this.sessionEndAction;
            data.MemoryLeakAction = (Data.MemoryLeakAction)this.memLeakAction;
            // Both names of the option get the same value, so readers of either spelling agree.
            data.CollectFullSnapshot = data.MemLeakCollectFullSnapshot = this.memLeakCollectFullSnapshot;
            data.StartUI = data.MemLeakStartUI = this.memLeakStartUI;
            data.StopSession = data.MemLeakStopSession = this.memLeakStopSession;
            data.MemLeakHaltThread = this.memLeakHaltThread;
            data.AutosaveFilePattern = this.autosaveFilePattern;
            data.AutosaveFolder = this.autosaveFolder;
            data.LoadSymbols = (Data.SymbolLoad)this.loadSymbols;
            data.AutomaticallySaveSnapShots = this.automaticallySaveSnapShots;
            data.IncludeInstanceData = this.includeInstanceData;
            data.IncludeInstanceAddress = this.includeInstanceAddress;
            data.SelectSaveSnapShots = this.selectSaveSnapShots;
            data.AutoCollectSnapshots = this.autoCollectSnapshots;
            data.AutoCollectInterval = this.autoCollectInterval;
            data.AutoCollectStopCount = this.autoCollectStopCount;
            data.AutoStopSession = this.autoStopSession;
            data.MaxTriggeredSnapShots = this.maxTriggeredSnapShots;
            data.SendSessionForTestSession = (Data.SendProfilerSession)this.sendSessionForTestSession;
            data.SendSessionForTestCase = (Data.SendProfilerSession)this.sendSessionForTestCase;
            data.TestCaseSessionFilePath = this.testCaseSessionFilePath;
            data.PerformNativeStackWalk = this.CallStacksSettings.PerformNativeStackWalk;
            // No limit is stored as int.MaxValue, the inverse of the mapping in the constructor.
            data.MaxStackWalkDepth = this.CallStacksSettings.MaxStackDepth ?? int.MaxValue;
            return data;
        }

        /// <summary>
        /// Every setter goes through Set, so events are raised only when a value really changes.
        /// </summary>
        public ProfilingLevel ProfilingLevel { get => this.profilingLevel; set => this.Set(ref this.profilingLevel, value); }
        public InstanceTracking InstanceTracking { get => this.instanceTracking; set => this.Set(ref this.instanceTracking, value); }
        public bool CollectRealTime { get => this.collectRealTime; set => this.Set(ref this.collectRealTime, value); }
        public bool EnableDisposeTracker { get => this.enableDisposeTracker; set => this.Set(ref this.enableDisposeTracker, value); }
        public bool TrackHeapUtilization { get => this.trackHeapUtilization; set => this.Set(ref this.trackHeapUtilization, value); }
        public bool EnableAllocationCallStacks { get => this.enableAllocationCallStacks; set => this.Set(ref this.enableAllocationCallStacks, value); }

        /// <summary>
        /// How the allocation call stacks are walked and reduced.
        /// </summary>
        public CallStacksSettings CallStacksSettings { get; private set; } = new CallStacksSettings();
        public bool EnableRootIdentification { get => this.enableRootIdentification; set => this.Set(ref this.enableRootIdentification, value); }
        public bool DisableInlining { get => this.disableInlining; set => this.Set(ref this.disableInlining, value); }
        public bool EnableResourceTracker { get => this.enableResourceTracker; set => this.Set(ref this.enableResourceTracker, value); }
        public bool EnableNativeProfiling { get => this.enableNativeProfiling; set => this.Set(ref this.enableNativeProfiling, value); }
        public bool TrackPeakMemory { get => this.trackPeakMemory; set => this.Set(ref this.trackPeakMemory, value); }
        public int? PeakMemoryTreshold { get => this.peakMemoryTreshold; set => this.Set(ref this.peakMemoryTreshold, value); }
        public AppDomainThreadTracking AppDomainThreadTracking { get => this.appDomainThreadTracking; set => this.Set(ref this.appDomainThreadTracking, value); }
        public SessionEndAction SessionEndAction { get => this.sessionEndAction; set => this.Set(ref this.sessionEndAction, value); }
        public MemoryLeakAction MemLeakAction { get => this.memLeakAction; set => this.Set(ref this.memLeakAction, value); }
        public bool MemLeakCollectFullSnapshot { get => this.memLeakCollectFullSnapshot; set => this.Set(ref this.memLeakCollectFullSnapshot, value); }
        public bool MemLeakStartUI { get => this.memLeakStartUI; set => this.Set(ref this.memLeakStartUI, value); }
        public bool MemLeakStopSession { get => this.memLeakStopSession; set => this.Set(ref this.memLeakStopSession, value); }
        public bool MemLeakHaltThread { get => this.memLeakHaltThread; set => this.Set(ref this.memLeakHaltThread, value); }
        public string AutosaveFilePattern { get => this.autosaveFilePattern; set => this.Set(ref this.autosaveFilePattern, value); }
        public string AutosaveFolder { get => this.autosaveFolder; set => this.Set(ref this.autosaveFolder, value); }
        public SymbolLoad LoadSymbols { get => this.loadSymbols; set => this.Set(ref this.loadSymbols, value); }
        public bool AutomaticallySaveSnapShots { get => this.automaticallySaveSnapShots; set => this.Set(ref this.automaticallySaveSnapShots, value); }
        public bool IncludeInstanceData { get => this.includeInstanceData; set => this.Set(ref this.includeInstanceData, value); }
        public bool IncludeInstanceAddress { get => this.includeInstanceAddress; set => this.Set(ref this.includeInstanceAddress, value); }
        public bool SelectSaveSnapShots { get => this.selectSaveSnapShots; set => this.Set(ref this.selectSaveSnapShots, value); }
        public bool AutoCollectSnapshots { get => this.autoCollectSnapshots; set => this.Set(ref this.autoCollectSnapshots, value); }
        public int AutoCollectInterval { get => this.autoCollectInterval; set => this.Set(ref this.autoCollectInterval, value); }
        public int AutoCollectStopCount { get => this.autoCollectStopCount; set => this.Set(ref this.autoCollectStopCount, value); }

        /// <summary>
        /// Whether the session stops once AutoCollectStopCount snapshots have been auto-collected.
        /// </summary>
        public bool AutoStopSession { get => this.autoStopSession; set => this.Set(ref this.autoStopSession, value); }
        public int MaxTriggeredSnapShots { get => this.maxTriggeredSnapShots; set => this.Set(ref this.maxTriggeredSnapShots, value); }
        public SendProfilerSession SendSessionForTestSession { get => this.sendSessionForTestSession; set => this.Set(ref this.sendSessionForTestSession, value); }
        public SendProfilerSession SendSessionForTestCase { get => this.sendSessionForTestCase; set => this.Set(ref this.sendSessionForTestCase, value); }

        /// <summary>
        /// Where the session of each test case is written; empty when it is not.
        /// </summary>
        public string TestCaseSessionFilePath { get => this.testCaseSessionFilePath; set => this.Set(ref this.testCaseSessionFilePath, value); }
        public string TestSessionFilePath { get => this.testSessionFilePath; set => this.Set(ref this.testSessionFilePath, value); }
        /// <summary>
        /// When the test session file is written: Fixture, Case or Run.
        /// </summary>
        public string TestSessionFileEvent { get => this.testSessionFileEvent; set => this.Set(ref this.testSessionFileEvent, value); }

        /// <summary>
        /// A copy without the event handlers of this instance.
        /// </summary>
        public SessionSettings Clone()
        {
            // MemberwiseClone copies every field; only the event fields and CallStacksSettings
            // need handling below.
            SessionSettings clone = (SessionSettings)this.MemberwiseClone();
            // The delegate fields are copied too, so without these two lines changes to the clone
            // would notify this instance's subscribers.
            clone.PropertyChanged = null;
            clone.SettingsChanged = null;
            // The member-wise copy would share the call stack settings with this instance.
            clone.CallStacksSettings = new CallStacksSettings();
            clone.CallStacksSettings.Assign(this.CallStacksSettings);
            return clone;
        }

        /// <summary>
        /// Takes the values of other; the changed ones are announced.
        /// </summary>
        public void Assign(SessionSettings other)
        {
            // Every value goes through its setter, so each changed option raises its own pair of
            // events, and handlers can see the object partly assigned while this runs.
            this.ProfilingLevel = other.ProfilingLevel;
            this.InstanceTracking = other.InstanceTracking;
            this.CollectRealTime = other.CollectRealTime;
            this.EnableDisposeTracker = other.EnableDisposeTracker;
            this.TrackHeapUtilization = other.TrackHeapUtilization;
            this.EnableAllocationCallStacks = other.EnableAllocationCallStacks;
            // Copied into the existing instance rather than replaced, so references to this
            // CallStacksSettings held elsewhere stay current.
            this.CallStacksSettings.Assign(other.CallStacksSettings);
            this.EnableRootIdentification = other.EnableRootIdentification;
            this.DisableInlining = other.DisableInlining;
            this.EnableResourceTracker = other.EnableResourceTracker;
            this.EnableNativeProfiling = other.EnableNativeProfiling;
            this.TrackPeakMemory = other.TrackPeakMemory;
            this.PeakMemoryTreshold = other.PeakMemoryTreshold;
            this.AppDomainThreadTracking = other.AppDomainThreadTracking;
            this.SessionEndAction = other.SessionEndAction;
            this.MemLeakAction = other.MemLeakAction;
            this.MemLeakCollectFullSnapshot = other.MemLeakCollectFullSnapshot;
            this.MemLeakStartUI = other.MemLeakStartUI;
            this.MemLeakStopSession = other.MemLeakStopSession;
            this.MemLeakHaltThread = other.MemLeakHaltThread;
            this.AutosaveFilePattern = other.AutosaveFilePattern;
            this.AutosaveFolder = other.AutosaveFolder;
            this.LoadSymbols = other.LoadSymbols;
            this.AutomaticallySaveSnapShots = other.AutomaticallySaveSnapShots;
            this.IncludeInstanceData = other.IncludeInstanceData;
            this.IncludeInstanceAddress = other.IncludeInstanceAddress;
            this.SelectSaveSnapShots = other.SelectSaveSnapShots;
            this.AutoCollectSnapshots = other.AutoCollectSnapshots;
            this.AutoCollectInterval = other.AutoCollectInterval;
            this.AutoCollectStopCount = other.AutoCollectStopCount;
            this.AutoStopSession = other.AutoStopSession;
            this.MaxTriggeredSnapShots = other.MaxTriggeredSnapShots;
            this.SendSessionForTestSession = other.SendSessionForTestSession;
            this.SendSessionForTestCase = other.SendSessionForTestCase;
            this.TestCaseSessionFilePath = other.TestCaseSessionFilePath;
            this.TestSessionFilePath = other.TestSessionFilePath;
            this.TestSessionFileEvent = other.TestSessionFileEvent;
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the name of the calling setter, so Set must be
        /// called from the property whose field is passed.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static object.Equals handles null on either side and compares strings by value;
            // an unchanged value raises no event.
            if (Equals(field, value))
                return;

            field = value;
            // The field is set first so handlers read the new value, and PropertyChanged comes
            // before SettingsChanged; with no subscriber, the null-conditional call does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            this.SettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
