using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GaltaVan.Metadata;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The user's choices that hold for every session: theme, defaults for new starts, where
    /// filters and ignore rules go, and how names and roots are shown. Every change raises
    /// PropertyChanged and then PreferencesChanged.
    /// </summary>
    public class UserPreferences : INotifyPropertyChanged
    {
        private string theme;
        /// <summary>
        /// MatchVsTheme and EnableGCHandleIdentification default to true. The other bools default
        /// to false.
        /// </summary>
        private bool matchVsTheme = true;
        private bool anyCPUAs32bit;
        private bool enableGCHandleIdentification = true;
        private bool treatAllocedGCHandleRootsAsIdentified;
        private DuplicateAnalysisLevel autoDetectDuplicates = DuplicateAnalysisLevel.OnlyTrivial;
        private AllowedProcess defaultAllowedExecutableProcesses = AllowedProcess.FirstManaged;
        private AllowedProcess defaultAllowedServiceProcesses = AllowedProcess.FirstManaged;
        private UnitTestFramework defaultUnitTestFramework = UnitTestFramework.VsTest;
        private ProfilerStorageType defaultFilterStorage = ProfilerStorageType.Default;
        private IgnoreRuleDestination defaultIgnoreRuleDestination = IgnoreRuleDestination.AllSessions;
        private SyntaxLanguage syntaxLanguage = SyntaxLanguage.CSharp;
        private string typeDetailsMaximizedPanel = "";
        private string typeInstanceDetailsMaximizedPanel = "";
        /// <summary>
        /// Starts as NameProvider.Default to match the CSharp default of syntaxLanguage. The two
        /// are kept in step only through the SyntaxLanguage setter.
        /// </summary>
        private NameProvider nameProvider = NameProvider.Default;
        private InstanceGraphAnimation instanceGraphAnimation = InstanceGraphAnimation.DisabledInRemote;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PreferencesChanged;

        /// <summary>
        /// The theme of the profiler's windows; null for the default theme.
        /// </summary>
        public string Theme { get => this.theme; set => this.Set(ref this.theme, value); }

        /// <summary>
        /// Inside Visual Studio, use the theme matching the IDE's instead of Theme.
        /// </summary>
        public bool MatchVsTheme { get => this.matchVsTheme; set => this.Set(ref this.matchVsTheme, value); }

        public bool AnyCPUAs32bit { get => this.anyCPUAs32bit; set => this.Set(ref this.anyCPUAs32bit, value); }

        public bool EnableGCHandleIdentification { get => this.enableGCHandleIdentification; set => this.Set(ref this.enableGCHandleIdentification, value); }

        public bool TreatAllocedGCHandleRootsAsIdentified { get => this.treatAllocedGCHandleRootsAsIdentified; set => this.Set(ref this.treatAllocedGCHandleRootsAsIdentified, value); }

        public DuplicateAnalysisLevel AutoDetectDuplicates { get => this.autoDetectDuplicates; set => this.Set(ref this.autoDetectDuplicates, value); }

        public AllowedProcess DefaultAllowedExecutableProcesses { get => this.defaultAllowedExecutableProcesses; set => this.Set(ref this.defaultAllowedExecutableProcesses, value); }

        public AllowedProcess DefaultAllowedServiceProcesses { get => this.defaultAllowedServiceProcesses; set => this.Set(ref this.defaultAllowedServiceProcesses, value); }

        public UnitTestFramework DefaultUnitTestFramework { get => this.defaultUnitTestFramework; set => this.Set(ref this.defaultUnitTestFramework, value); }

        public ProfilerStorageType DefaultFilterStorage { get => this.defaultFilterStorage; set => this.Set(ref this.defaultFilterStorage, value); }

        public IgnoreRuleDestination DefaultIgnoreRuleDestination { get => this.defaultIgnoreRuleDestination; set => this.Set(ref this.defaultIgnoreRuleDestination, value); }

        public InstanceGraphAnimation InstanceGraphAnimation { get => this.instanceGraphAnimation; set => this.Set(ref this.instanceGraphAnimation, value); }

        public string TypeDetails_MaximizedPanel { get => this.typeDetailsMaximizedPanel; set => this.Set(ref this.typeDetailsMaximizedPanel, value); }

        public string TypeInstanceDetails_MaximizedPanel { get => this.typeInstanceDetailsMaximizedPanel; set => this.Set(ref this.typeInstanceDetailsMaximizedPanel, value); }

        /// <summary>
        /// The language type and member names are written in; NameProvider follows it.
        /// </summary>
        public SyntaxLanguage SyntaxLanguage
        {
            get => this.syntaxLanguage;
            set
            {
                // NameProvider is rebuilt before Set raises its events, so a listener to the
                // SyntaxLanguage change already reads the new provider. NameProvider has no change
                // event of its own.
                if (this.syntaxLanguage != value)
                    this.nameProvider = value == SyntaxLanguage.CSharp ? NameProvider.Default : new NameProvider(value, true);
                this.Set(ref this.syntaxLanguage, value);
            }
        }

        public NameProvider NameProvider => this.nameProvider;

        /// <summary>
        /// A copy without the event handlers of this instance.
        /// </summary>
        public UserPreferences Clone()
        {
            // MemberwiseClone is shallow: the clone shares the NameProvider instance and the
            // strings. It also copies the event fields, so they are cleared. Otherwise edits to
            // the clone would reach the original's subscribers.
            var clone = (UserPreferences)this.MemberwiseClone();
            clone.PropertyChanged = null;
            clone.PreferencesChanged = null;
            return clone;
        }

        /// <summary>
        /// Takes the values of other; the changed ones are announced.
        /// </summary>
        public void Assign(UserPreferences other)
        {
            // Each value goes through its setter. Every changed value raises its own
            // PropertyChanged and PreferencesChanged, so three differing values give three
            // PreferencesChanged. Unchanged values raise nothing, and a null other throws.
            this.Theme = other.Theme;
            this.MatchVsTheme = other.MatchVsTheme;
            this.AnyCPUAs32bit = other.AnyCPUAs32bit;
            this.EnableGCHandleIdentification = other.EnableGCHandleIdentification;
            this.TreatAllocedGCHandleRootsAsIdentified = other.TreatAllocedGCHandleRootsAsIdentified;
            this.AutoDetectDuplicates = other.AutoDetectDuplicates;
            this.DefaultAllowedExecutableProcesses = other.DefaultAllowedExecutableProcesses;
            this.DefaultAllowedServiceProcesses = other.DefaultAllowedServiceProcesses;
            this.DefaultUnitTestFramework = other.DefaultUnitTestFramework;
            this.DefaultFilterStorage = other.DefaultFilterStorage;
            this.DefaultIgnoreRuleDestination = other.DefaultIgnoreRuleDestination;
            this.TypeDetails_MaximizedPanel = other.TypeDetails_MaximizedPanel;
            this.TypeInstanceDetails_MaximizedPanel = other.TypeInstanceDetails_MaximizedPanel;
            // The setter rebuilds NameProvider from the language; other's provider instance is not
            // taken.
            this.SyntaxLanguage = other.SyntaxLanguage;
            this.InstanceGraphAnimation = other.InstanceGraphAnimation;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static Equals compares by value for strings and boxed enums, so assigning the
            // same value raises no event.
            if (Equals(field, value))
                return;

            field = value;
            // PropertyChanged is always raised before PreferencesChanged.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            this.PreferencesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
