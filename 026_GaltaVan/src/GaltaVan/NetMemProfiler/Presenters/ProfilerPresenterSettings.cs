/*
 * Holds the display settings of a profiler session view. Most values are read and written by name
 * through the base class's Get and Set against the settings provider, with their defaults
 * registered in InitCore. Enum values are stored as int. The duplicate analysis level and the
 * field set are kept in fields of this class instead and are not registered with the provider.
 * Property change notifications and AssociateMemoryChanged go through the event invoker's
 * BeginInvokeIfRequired, so handlers may run after the setter has returned.
 */
using System;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presentation settings of a session view, shared by its details presenters. The display
    /// choices are kept by the settings provider; the field set and the duplicate analysis level
    /// are set by the main presenter for the current session. Changes are raised through the
    /// event invoker of the session's comparison.
    /// </summary>
    public class ProfilerPresenterSettings : PreferencesBase
    {
        /// <summary>
        /// Every notification raised by this class is dispatched through this invoker.
        /// </summary>
        private readonly EventInvoker eventInvoker;
        private DuplicateAnalysisLevel autoDetectDuplicates;
        private FieldSet fieldSet;
        /// <summary>
        /// Written only together with fieldSet, in SetFieldSet.
        /// </summary>
        private bool isSingleFieldSet;

        /// <summary>
        /// Occurs when <see cref="AssociateMemory"/> has changed.
        /// </summary>
        public event EventHandler AssociateMemoryChanged;

        public ProfilerPresenterSettings(EventInvoker eventInvoker, ProfilerSettingsProvider settingsProvider)
            : base(settingsProvider)
        {
            this.eventInvoker = eventInvoker;
        }

        public bool AssociateMemory
        {
            get { return (bool)Get(nameof(AssociateMemory)); }
            set
            {
                // The getter reads the stored value, so setting the current value again raises
                // nothing.
                if (value != this.AssociateMemory)
                {
                    Set(nameof(AssociateMemory), value);
                    // The handler is read inside the lambda, when the invoker runs it, not when
                    // the value is set.
                    this.eventInvoker.BeginInvokeIfRequired(() => this.AssociateMemoryChanged?.Invoke(this, EventArgs.Empty));
                }
            }
        }

        public FunctionVisibilityLevel FramesVisibilityLevel
        {
            // The value is stored as a boxed int (see InitCore), so it is unboxed as int and then
            // converted to the enum; the setter stores the int the same way.
            get { return (FunctionVisibilityLevel)(int)Get(nameof(FramesVisibilityLevel)); }
            set { Set(nameof(FramesVisibilityLevel), (int)value); }
        }

        public bool ShowConditionalFormatting
        {
            get { return (bool)Get(nameof(ShowConditionalFormatting)); }
            set { Set(nameof(ShowConditionalFormatting), value); }
        }

        public bool UseTotalsConditionalFormatting
        {
            get { return (bool)Get(nameof(UseTotalsConditionalFormatting)); }
            set { Set(nameof(UseTotalsConditionalFormatting), value); }
        }

        public bool ShowPerSec
        {
            get { return (bool)Get(nameof(ShowPerSec)); }
            set { Set(nameof(ShowPerSec), value); }
        }

        public bool ShowUtilPercent
        {
            get { return (bool)Get(nameof(ShowUtilPercent)); }
            set { Set(nameof(ShowUtilPercent), value); }
        }

        public bool IgnoreRuntimeIssues
        {
            get { return (bool)Get(nameof(IgnoreRuntimeIssues)); }
            set { Set(nameof(IgnoreRuntimeIssues), value); }
        }

        public bool OnlyNewIssues
        {
            get { return (bool)Get(nameof(OnlyNewIssues)); }
            set { Set(nameof(OnlyNewIssues), value); }
        }

        public bool SyncInstanceSelection
        {
            get { return (bool)Get(nameof(SyncInstanceSelection)); }
            set { Set(nameof(SyncInstanceSelection), value); }
        }

        public bool UseRawReferenceFields
        {
            get { return (bool)Get(nameof(UseRawReferenceFields)); }
            set { Set(nameof(UseRawReferenceFields), value); }
        }

        public bool UseClassFilter
        {
            get { return (bool)Get(nameof(UseClassFilter)); }
            set { Set(nameof(UseClassFilter), value); }
        }

        public ClassFilter ClassFilterSetting
        {
            get { return (ClassFilter)(int)Get(nameof(ClassFilterSetting)); }
            set { Set(nameof(ClassFilterSetting), (int)value); }
        }

        /// <summary>
        /// Gets or sets the duplicate analysis level of the session; it is taken from the user
        /// preferences when the view is created.
        /// </summary>
        public DuplicateAnalysisLevel AutoDetectDuplicates
        {
            get { return this.autoDetectDuplicates; }
            set
            {
                // Only a real change raises PropertyChanged; setting the same level is silent.
                if (value != this.autoDetectDuplicates)
                {
                    this.autoDetectDuplicates = value;
                    RaisePropertyChanged(nameof(AutoDetectDuplicates));
                }
            }
        }

        public FieldSet FieldSet
        {
            get { return this.fieldSet; }
            // The setter keeps the current single-field-set flag and changes only the field set.
            set { SetFieldSet(value, this.isSingleFieldSet); }
        }

        /// <summary>
        /// Gets whether the field set is the only one available to the session.
        /// </summary>
        public bool IsSingleFieldSet => this.isSingleFieldSet;

        public void SetFieldSet(FieldSet fieldSet, bool isSingleFieldSet)
        {
            // The comparison is made before the fields are overwritten. The flag is stored even
            // when the field set is unchanged, but then no event is raised: passing the current
            // field set with isSingleFieldSet true updates IsSingleFieldSet silently.
            bool changed = fieldSet != this.fieldSet;
            this.fieldSet = fieldSet;
            this.isSingleFieldSet = isSingleFieldSet;
            if (changed)
            {
                RaisePropertyChanged(nameof(FieldSet));
            }
        }

        /// <summary>
        /// Raises the change of the field set, for presenters whose columns depend on the session
        /// even when the field set itself is unchanged.
        /// </summary>
        internal void NotifyFieldSetChanged()
        {
            // Raised even when the field set is unchanged, unlike SetFieldSet.
            RaisePropertyChanged(nameof(FieldSet));
        }

        protected override void RaisePropertyChanged(string propertyName)
        {
            // Calls to RaisePropertyChanged made from this class come here and are handed to the
            // invoker. The lambda calls the base implementation, so it does not re-enter this
            // override.
            this.eventInvoker.BeginInvokeIfRequired(() => base.RaisePropertyChanged(propertyName));
        }

        protected override void InitCore(ProfilerSettingsProvider settingsProvider)
        {
            // Registers each provider-backed setting with its default. The enum settings are
            // registered as int, which the getters' (int) unboxing relies on: a value of another
            // boxed type would make the cast throw. Keys come from nameof, so each key matches its
            // property's name.
            settingsProvider.InitSettings(
                new ProfilerSettingsProvider.SettingsEntry(nameof(AssociateMemory), false),
                new ProfilerSettingsProvider.SettingsEntry(nameof(FramesVisibilityLevel), (int)FunctionVisibilityLevel.All),
                new ProfilerSettingsProvider.SettingsEntry(nameof(ShowConditionalFormatting), true),
                new ProfilerSettingsProvider.SettingsEntry(nameof(UseTotalsConditionalFormatting), false),
                new ProfilerSettingsProvider.SettingsEntry(nameof(ShowPerSec), false),
                new ProfilerSettingsProvider.SettingsEntry(nameof(ShowUtilPercent), false),
                new ProfilerSettingsProvider.SettingsEntry(nameof(IgnoreRuntimeIssues), true),
                new ProfilerSettingsProvider.SettingsEntry(nameof(OnlyNewIssues), false),
                new ProfilerSettingsProvider.SettingsEntry(nameof(SyncInstanceSelection), true),
                new ProfilerSettingsProvider.SettingsEntry(nameof(UseRawReferenceFields), false),
                new ProfilerSettingsProvider.SettingsEntry(nameof(UseClassFilter), false),
                new ProfilerSettingsProvider.SettingsEntry(nameof(ClassFilterSetting), (int)ClassFilter.None));
        }
    }
}
