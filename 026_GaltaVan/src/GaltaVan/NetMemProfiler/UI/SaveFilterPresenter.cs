/*
 * Drives the dialog that saves a type-instance filter definition into one of three stores: the
 * global default filters, an open project that contains the current session, or the session
 * itself. The constructor picks the initial store from user preferences, gives the view its list
 * of destinations and hooks the view's Closing event. On closing, the name is validated and the
 * definition is renamed and added to the chosen collection. The default filters are then saved and
 * the chosen store is remembered. Dispose detaches the presenter from the view.
 */
#region Using

using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace GaltaVan.NetMemProfiler.UI
{
    internal sealed class SaveFilterPresenter : IDisposable
    {
        #region Instance Fields
        private SaveFilterView view;
        /// <summary>
        /// Settings object given to the view; its filter name and destination are read back when
        /// the view closes.
        /// </summary>
        private SaveFilterSettings viewModel;
        private UserPreferences userPreferences;
        #endregion

        #region Constructors
        private ProfilerComparison comparison;
        private ProfilerSession activeSession;
        /// <summary>
        /// Open projects that contain the active session; this list is empty outside the
        /// Professional edition.
        /// </summary>
        private IList<ProfilerProject> projects;

        private TypeInstancesFilterDefinition definition;

        internal SaveFilterPresenter( MainForm owner,
            GaltaVan.NetMemProfiler.UI.SaveFilterView view,
            ProfilerComparison comparison,
            TypeInstancesFilterDefinition definition,
            GaltaVan.NetMemProfiler.UserPreferences userPreferences )
        {
            P.Argument.CheckNotNull( view, "view" );
            P.Argument.CheckNotNull( definition, "definition" );

            this.view = view;
            this.userPreferences = userPreferences;
            this.comparison = comparison;
            // The comparison must have a primary session, otherwise construction fails with
            // InvalidOperationException.
            this.activeSession = comparison.PrimarySession;
            if( activeSession == null )
                throw new InvalidOperationException( "Comparison must have an active session." );

            this.userPreferences = userPreferences;
            this.definition = definition;

            this.projects = GetValidProjects( this.activeSession );

            // A remembered Project store with no eligible project becomes Default. A
            // session-specific filter can only go to the session, so a remembered Project
            // preference for such a filter ends as Session.
            ProfilerStorage destination = this.userPreferences.DefaultFilterStorage;
            if( destination == ProfilerStorage.Project && !HasProjects )
                destination = ProfilerStorage.Default;
            if( definition.IsSessionSpecific )
            {
                if( destination == ProfilerStorage.Default || destination == ProfilerStorage.Project )
                    destination = ProfilerStorage.Session;
            }
            // Never null here, because Project is kept only when a project exists, and then the
            // first eligible project is chosen.
            ProfilerStorageItem destinationItem = GetDatabase( destination, true );

            viewModel = new SaveFilterSettings( definition.Name, destinationItem );

            // Must run after projects and definition are set, since both decide which destinations
            // are offered and enabled.
            InitDestinations();

            view.Settings = viewModel;
            // Saving happens in the Closing handler, so it runs each time the view starts to
            // close.
            view.Closing += new System.ComponentModel.CancelEventHandler( view_Closing );
        }

        /// <summary>
        /// Failed validation cancels the close and keeps the dialog open. On success, the
        /// definition object itself is renamed and added.
        /// </summary>
        void view_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            if( ValidateForm() )
            {
                FilterDefinitionCollection filters = GetFilterDefinitions( viewModel.DestinationItem );
                this.definition.Name = viewModel.FilterName;
                filters.Add( this.definition );

                // The default filters are saved even when the chosen store is a session or a
                // project.
                UserInterface.Default.SaveDefaultFilters();

                // The remembered store sets the initial choice the next time the constructor runs.
                userPreferences.DefaultFilterStorage = viewModel.DestinationItem.Destination;
            }
            else
                e.Cancel = true;
        }
        #endregion

        /// <summary>
        /// A null or empty name shows a warning and rejects the close.
        /// </summary>
        private bool ValidateForm()
        {
            if( string.IsNullOrEmpty( viewModel.FilterName ) )
            {
                UserInterface.Default.ShowMessage( "Filter message must be specified", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the chosen destination to its filter collection; for Project, the stored object is
        /// cast back to the project picked in the list.
        /// </summary>
        private FilterDefinitionCollection GetFilterDefinitions( ProfilerStorageItem destination )
        {
            switch( destination.Destination )
            {
                case ProfilerStorage.Default:
                    return UserInterface.Default.DefaultFilters;
                case ProfilerStorage.Session:
                    return activeSession.Filters;
                case ProfilerStorage.Project:
                    return ( (ProfilerProject)destination.ActualDestination ).Filters;
                default:
                    throw new ArgumentException( "Invalid SaveFilterDestinationItem", "destination" );
            }
        }

        /// <summary>
        /// Returns null when no store exists for that kind, which in this class happens only for
        /// Project when there are no projects.
        /// </summary>
        private ProfilerStorageItem GetDatabase( ProfilerStorage destination, bool enabled )
        {
            object db = GetProfilerStorage( destination );
            if( db == null )
                return null;

            string description = GetDestinationDescription( db );
            return new ProfilerStorageItem( description, destination, db, enabled );
        }

        /// <summary>
        /// The label is chosen by the runtime type of the store object; any other type throws
        /// ArgumentException.
        /// </summary>
        private static string GetDestinationDescription( object destination )
        {
            if( destination is UserInterface )
                return "Default filters";
            else if( destination is ProfilerSession )
                return "Current session";
            else if( destination is ProfilerProject )
                return string.Format( CultureInfo.InvariantCulture, "Project: {0}", ( (ProfilerProject)destination ).NameWithoutExtension );
            else
                throw new ArgumentException( "Invalid rule destination." );
        }

        /// <summary>
        /// Offers the default store first, then each eligible project, then the session. For a
        /// session-specific filter, only the session entry stays enabled.
        /// </summary>
        private void InitDestinations()
        {
            List<ProfilerStorageItem> destinations = new List<ProfilerStorageItem>();

            string description = GetDestinationDescription( UserInterface.Default );
            destinations.Add( new ProfilerStorageItem( description, ProfilerStorage.Default, UserInterface.Default, !definition.IsSessionSpecific ) );

            foreach( ProfilerProject project in this.projects )
            {
                description = GetDestinationDescription( project );
                destinations.Add( new ProfilerStorageItem( description, ProfilerStorage.Project, project, !definition.IsSessionSpecific ) );
            }

            destinations.Add( new ProfilerStorageItem( GetDestinationDescription( this.activeSession ), ProfilerStorage.Session, this.activeSession, true ) );

            view.SetDestinations( destinations.ToArray() );
        }

        /// <summary>
        /// Project resolves to the first eligible project, or to null when there is none.
        /// </summary>
        private object GetProfilerStorage( ProfilerStorage destination )
        {
            switch( destination )
            {
                case ProfilerStorage.Default:
                    return UserInterface.Default;
                case ProfilerStorage.Session:
                    return activeSession;
                case ProfilerStorage.Project:
                    if( this.projects.Count > 0 )
                        return this.projects[0];
                    else
                        return null;
                default:
                    throw new ArgumentException( "Invalid destination", "destination" );
            }
        }

        /// <summary>
        /// Outside the Professional edition no projects are offered, so a Project preference falls
        /// back as described in the constructor.
        /// </summary>
        private static IList<ProfilerProject> GetValidProjects( ProfilerSession activeSession )
        {
            if( ProfilerSettings.Edition == ProfilerEdition.Professional )
            {
                List<ProfilerProject> validProjects = new List<ProfilerProject>();

                ProfilerProject[] projects = UserInterface.Default.GetOpenProjects();
                foreach( ProfilerProject project in projects )
                {
                    if( project.Contains( activeSession ) )
                        validProjects.Add( project );
                }

                return validProjects;
            }
            else
                return ArrayUtilities<ProfilerProject>.Empty;
        }

        private bool HasProjects
        {
            get
            {
                return projects.Count > 0;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Removing a newly created delegate works because delegates compare by target and method,
        /// so the handler added in the constructor is detached.
        /// </summary>
        public void Dispose()
        {
            view.Settings = null;
            view.Closing -= new System.ComponentModel.CancelEventHandler( view_Closing );
        }

        #endregion
    }
}
