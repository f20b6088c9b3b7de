/*
 * Provides the General settings page and decides which of its options can be edited. UpdateState
 * recomputes the availability flags from the current settings, from whether a session is active,
 * and from the edition. When the edition is below Professional, the constructor adds a note to two
 * option labels. Instances are made through Create, which uses DevExpress ViewModelSource; that is
 * why the constructor is protected and the bindable properties are virtual.
 */
using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class GeneralSettingsViewModel : SessionSettingsViewModel
    {
        private const string ProfessionalEditionOnly = " (Professional edition only)";

        public string AppDomainTrackerText { get; private set; } = "Enable AppDomains tracker";

        public string ResourceTrackerText { get; private set; } = "Enable native resources tracker";

        protected GeneralSettingsViewModel()
        {
            this.Caption = "General";

            // Editions are compared by order, so Professional and any higher value count.
            bool isProfessional = ProfilerSettings.Edition >= ProfilerEdition.Professional;

            if(!isProfessional)
            {
                this.AppDomainTrackerText += ProfessionalEditionOnly;
                this.ResourceTrackerText += ProfessionalEditionOnly;
            }
        }

        public static GeneralSettingsViewModel Create()
        {
            return ViewModelSource.Create(() => new GeneralSettingsViewModel());
        }

        public virtual bool AppDomainTrackerAvailable { get; protected set; }

        public virtual bool ResourceTrackerAvailable { get; protected set; }

        public virtual bool CollectStacksAvailable { get; protected set; }

        public virtual bool CollectRealTimeAvailable { get; protected set; }

        public virtual bool DisposeTrackerAvailable { get; protected set; }

        public virtual bool IdentifyRootsAvailable { get; protected set; }

        public virtual bool DisableInlineAvailable { get; protected set; }

        public virtual bool HeapUtilizationAvailable { get; protected set; }

        protected override void UpdateState()
        {
            var settings = this.Settings;
            // With no settings, the flags keep their earlier values.
            if (settings != null)
            {
                bool isActiveSession = this.IsActiveSession;
                // Only full instance tracking enables the options that depend on tracked
                // instances.
                bool trackInstances = settings.InstanceTracking == InstanceTracking.Full;

                // While a session is active, every option here is unavailable.
                this.CollectStacksAvailable = !isActiveSession;

                this.CollectRealTimeAvailable = !isActiveSession;

                bool isProfessional = ProfilerSettings.Edition >= ProfilerEdition.Professional;
                this.DisposeTrackerAvailable = (trackInstances && !isActiveSession);

                this.IdentifyRootsAvailable = !isActiveSession;

                this.DisableInlineAvailable = !isActiveSession;

                this.HeapUtilizationAvailable = (trackInstances && !isActiveSession);

                this.ResourceTrackerAvailable = (isProfessional && !isActiveSession);

                // The AppDomains tracker needs all three conditions: Professional edition, full
                // instance tracking and no active session.
                this.AppDomainTrackerAvailable = isProfessional && trackInstances && !isActiveSession;
            }
        }
    }
}
