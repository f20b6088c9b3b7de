/*
 * Runs a save-filter dialog. The constructor picks a starting destination from the user's stored
 * default, the session's projects and whether the filter is session-specific, then fills the view
 * model with settings, the possible destinations and a save command. Saving checks the name, adds
 * the filter definition to the chosen destination's collection, saves the default filters and
 * stores the chosen type as the next default. Disposing detaches the settings from the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.UI;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Storage;

namespace GaltaVan.NetMemProfiler.Presenters
{
    using ViewModels;

    class SaveFilterPresenter : IDisposable
    {
        private ProfilerSession m_session;
        private IList<ProfilerProject> m_sessionProjects;

        private readonly ProfilerApplication application;
        private SaveFilterSettings m_settings;
        private UserPreferences m_preferences;
        private ProfilerComparison m_comparison;
        private TypeInstancesFilterDefinition m_filterDefinition;

        /// <summary>
        /// Requires a non-null definition and a comparison whose primary session is set; it throws
        /// InvalidOperationException when that session is null.
        /// </summary>
        internal SaveFilterPresenter(ProfilerApplication application, ProfilerComparison comparison,
			TypeInstancesFilterDefinition definition,
            UserPreferences preferences)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(definition, nameof(definition));

            this.application = application;
            this.ViewModel = ViewModels.SaveFilterViewModel.Create();
            this.m_preferences = preferences;
            this.m_comparison = comparison;
            m_session = comparison.PrimarySession;
            if (m_session == null)
                throw new InvalidOperationException("Comparison must have an active session.");
            this.m_preferences = preferences;
            this.m_filterDefinition = definition;
            // Projects must be loaded before the destination is chosen, because HasProject reads
            // this list.
            this.m_sessionProjects = RetrieveSessionProjects(m_session);

            // Starts from the stored default and falls back from Project to Default when the
            // session is in no loaded project. For example, a stored Project with no project gives
            // Default, and a session-specific filter then turns Default or Project into Session.
            var destination = m_preferences.DefaultFilterStorage;
            if (destination == ProfilerStorageType.Project && !this.HasProject)
                destination = ProfilerStorageType.Default;

            if (definition.IsSessionSpecific)
            {
                if (destination == ProfilerStorageType.Default || destination == ProfilerStorageType.Project)
                    destination = ProfilerStorageType.Session;
            }
            // The fallback above keeps Project from arriving here without a project, which is the
            // one case where this call returns null because no storage is found.
            var destinationItem = CreateFilterDestinationItem(destination, true);

            // The dialog opens with the definition's current name, which the user may change
            // before saving.
            m_settings = new SaveFilterSettings(definition.Name, destinationItem);
            this.UpdateFilterDestinations();
            this.ViewModel.Settings = this.m_settings;
            this.ViewModel.SaveCommand = new DelegateCommand(this.Save);
        }

        public SaveFilterViewModel ViewModel { get; }

        /// <summary>
        /// Nothing happens unless validation passes. On success the definition is renamed in place
        /// before it is added, so the stored object carries the entered name, and DialogResult is
        /// set to true only on this path.
        /// </summary>
        private void Save()
        {
            if (ValidateSettings())
            {
                var destination = m_settings.DestinationItem.Storage.Collection;

                this.m_filterDefinition.Name = m_settings.FilterName;
                destination.Add(m_filterDefinition);
                ((ProfilerApplicationCore)this.application).SaveDefaultFilters();
                // The chosen type becomes the stored default that the constructor reads the next
                // time the dialog opens.
                this.m_preferences.DefaultFilterStorage = m_settings.DestinationItem.Type;

                this.ViewModel.DialogResult = true;
            }
        }

        /// <summary>
        /// Checks only the name. A null or empty name shows a warning box and fails, while a name
        /// made only of spaces passes.
        /// </summary>
        private bool ValidateSettings()
        {
            bool validationOk = true;
            if (string.IsNullOrEmpty(m_settings.FilterName))
            {
                ProfilerApplication.Current.MessageBoxService.ShowMessage("Filter name must be specified", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                validationOk = false;
            }

            return validationOk;
        }

        /// <summary>
        /// Maps a storage type to a labelled item over its filter collection, using only the first
        /// session project for Project. It returns null when no storage is found, such as for
        /// Project with an empty project list, and throws for any other type.
        /// </summary>
        private ProfilerStorageItem<TypeInstancesFilterDefinition> CreateFilterDestinationItem(ProfilerStorageType destination, bool enabled)
        {
            string label = null;
            var storage = (ISessionStorage<TypeInstancesFilterDefinition>)null;
            switch (destination)
            {
                case ProfilerStorageType.Default:
                    label = GetFilterDestinationName(ProfilerApplication.Current);
                    storage = ProfilerApplication.Current.DefaultFilters;
                    break;
                case ProfilerStorageType.Session:
                    label = GetFilterDestinationName(m_session);
                    storage = m_session.Filters;
                    break;
                case ProfilerStorageType.Project:
                    var project = m_sessionProjects.Count > 0 ? m_sessionProjects[0] : null; ;
                    if (project != null)
                    {
                        label = GetFilterDestinationName(project);
                        storage = project.Filters;
                    }
                    break;
                default:
                    throw new ArgumentException("Invalid destination", nameof(destination));
            }

			if (storage != null)
				return new ProfilerStorageItem<TypeInstancesFilterDefinition>(label, destination, storage, enabled);
			else
				return null;
        }


        /// <summary>
        /// Chooses the label from the runtime type of the destination. A project named MyApp.prj,
        /// for example, would give "Project: MyApp" because the extension is dropped, and any other
        /// kind of object throws.
        /// </summary>
        private static string GetFilterDestinationName(object actualDestination)
        {
            if (actualDestination is ProfilerApplication)
                return "Default filters";
            else if (actualDestination is ProfilerSession)
                return "Current session";
            else if (actualDestination is ProfilerProject proj)
                return string.Format(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, "Project: {0}", proj.NameWithoutExtension);
            else
                throw new ArgumentException("Invalid rule destination.");
        }

        /// <summary>
        /// Updates the available filter destinations based on the active session and its projects.
        /// </summary>
        private void UpdateFilterDestinations()
        {
            // Builds the list in a fixed order: Default first, then one entry per session project
            // in the order found, and Session last. For example, two projects give four entries.
            var availableDestinations = new List<ProfilerStorageItem<TypeInstancesFilterDefinition>>();

            // Default filters
            var label = GetFilterDestinationName(ProfilerApplication.Current);
            // The Default entry is enabled only for a filter that is not session-specific.
            availableDestinations.Add(new ProfilerStorageItem<TypeInstancesFilterDefinition>(label,
                ProfilerStorageType.Default,
                ProfilerApplication.Current.DefaultFilters,
				this.m_filterDefinition.IsSessionSpecific == false));

            foreach (var project in m_sessionProjects)
            {
                label = GetFilterDestinationName(project);
                // Unlike the starting destination, which uses only the first project, every
                // project containing the session gets its own entry, enabled on the same rule as
                // Default.
                availableDestinations.Add(new ProfilerStorageItem<TypeInstancesFilterDefinition>(label,
                    ProfilerStorageType.Project, project.Filters, this.m_filterDefinition.IsSessionSpecific == false));
            }

            label = GetFilterDestinationName(m_session);
            // The Session entry is always enabled, so a session-specific filter still has one
            // valid destination.
            availableDestinations.Add(new ProfilerStorageItem<TypeInstancesFilterDefinition>(label,
                    ProfilerStorageType.Session, m_session.Filters, true));

			this.ViewModel.AvailableDestinations = new ReadOnlyCollection<ProfilerStorageItem<TypeInstancesFilterDefinition>>(
				availableDestinations.ToArray());
        }

        /// <summary>
        /// Uses the same mapping as CreateFilterDestinationItem but returns only the collection,
        /// giving null for Project when the session has no project and throwing for an unknown
        /// type.
        /// </summary>
        private ISessionStorage<TypeInstancesFilterDefinition> GetActualDestination(ProfilerStorageType destination)
        {
            switch (destination)
            {
                case ProfilerStorageType.Default:
                    return ProfilerApplication.Current.DefaultFilters;
                case ProfilerStorageType.Session:
                    return m_session.Filters;
                case ProfilerStorageType.Project:
                    if (m_sessionProjects.Count <= 0)
                        return null;
                    return m_sessionProjects[0].Filters;
                default:
                    throw new ArgumentException("Invalid destination", nameof(destination));
            }
        }

        private static IList<ProfilerProject> RetrieveSessionProjects(ProfilerSession session)
        {
            // The Standard edition never exposes projects, so Project destinations fall back to the
            // default filters there.
            if (ProfilerSettings.Edition != ProfilerEdition.Standard)
            {
                var sessionProjects = new List<ProfilerProject>();

                var projects = ProfilerApplication.Current.GetLoadedProjects();
                // In other editions, each loaded project that contains the session is kept, in the
                // order GetLoadedProjects returns them, and the result may be empty.
                foreach (var prj in projects)
                {
                    if (prj.Contains(session))
                        sessionProjects.Add(prj);
                }

                return sessionProjects;
            }
            else
            {
                return ArrayUtilities<ProfilerProject>.Empty;
            }
        }

        private bool HasProject => m_sessionProjects.Count > 0;

		/// <summary>
		/// Only detaches the settings from the view model; the definition and the destination list
		/// are left as they are.
		/// </summary>
		public void Dispose()
		{
			this.ViewModel.Settings = null;
		}
	}
}
