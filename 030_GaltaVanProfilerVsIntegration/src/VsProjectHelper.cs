/*
 * Asks a Visual Studio project's debug launch providers what a profiler launch should start. Both
 * async methods resolve the DTE project to an UnconfiguredProject, take its suggested
 * configuration, collect the exported launch target providers, sort them and read the active
 * launch profile. CanGetProjectLaunchSettingsAsync only reports whether a provider accepts that
 * profile. TryGetProjectLaunchSettingsAsync clones the profile with the profiler environment
 * merged in, converts the provider's debug targets, and records provider, options and profile in
 * fields. OnAfterLaunchAsync later hands these back to that provider and clears them.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ProjectSystem.Debug;
using Microsoft.VisualStudio.ProjectSystem.VS.Debug;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.VsIntegration
{
    public class VsProjectHelper : IVsProjectHelper
    {
        /// <summary>
        /// Mutable copy of a launch profile, so the profiler's environment can be added without
        /// changing the profile held in the project's launch settings.
        /// </summary>
        public class LaunchProfile : ILaunchProfile
        {
            /// <summary>
            /// Copies each member from other; the two dictionaries are immutable, so replacing them
            /// on the copy later never alters other.
            /// </summary>
            public LaunchProfile( ILaunchProfile other)
            {
                this.Name = other.Name;
                this.CommandName = other.CommandName;
                this.ExecutablePath = other.ExecutablePath;
                this.CommandLineArgs = other.CommandLineArgs;
                this.WorkingDirectory = other.WorkingDirectory;
                this.LaunchBrowser = other.LaunchBrowser;
                this.LaunchUrl = other.LaunchUrl;
                this.EnvironmentVariables = other.EnvironmentVariables;
                this.OtherSettings = other.OtherSettings;
            }


            public string Name { get; set; }

            public string CommandName { get; set; }

            public string ExecutablePath { get; set; }

            public string CommandLineArgs { get; set; }

            public string WorkingDirectory { get; set; }

            public bool LaunchBrowser { get; set; }

            public string LaunchUrl { get; set; }

            public System.Collections.Immutable.ImmutableDictionary<string, string> EnvironmentVariables { get; set; }

            public System.Collections.Immutable.ImmutableDictionary<string, object> OtherSettings { get; set; }
        }

        /// <summary>
        /// Constant true, independent of any project.
        /// </summary>
        public bool CanGetProjectLaunchSettings
        {
            get { return true; }
        }

        /// <summary>
        /// Any exception from the capability check is swallowed and reported as no match.
        /// </summary>
        public bool IsCapabilityMatch(IVsHierarchy vsProject, string capabilities)
        {
            try
            {
                return Microsoft.VisualStudio.Shell.PackageUtilities.IsCapabilityMatch( vsProject, capabilities);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Runs the same lookup as TryGetProjectLaunchSettingsAsync up to the provider match, but
        /// changes no fields and turns every failure (no project system context, no providers, no
        /// active profile, any exception) into false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CanGetProjectLaunchSettingsAsync(EnvDTE.Project dteProject)
        {
            try
            {
                var unconfiguredProject = this.GetUnconfiguredProject(dteProject);

                if (unconfiguredProject == null)
                    return false;

                var configuredProject = await unconfiguredProject.GetSuggestedConfiguredProjectAsync();

                if (unconfiguredProject == null)
                    return false;

                // Providers come from the configured project's MEF export provider; an empty set
                // means the project cannot be launched this way.
                var launchTargetsProviders = configuredProject.Services.ExportProvider.GetExportedValues<IDebugProfileLaunchTargetsProvider>().ToArray();
                if (launchTargetsProviders.Length == 0)
                {
                    return false;
                }

                // Sorts by OrderAttribute.OrderPrecedence descending, counting a missing attribute
                // as Int32.MaxValue; providers with precedences 100 and 200 plus one without the
                // attribute end up ordered: unattributed, 200, 100.
                Array.Sort(launchTargetsProviders, (p1, p2) =>
                {
                    int p1Order = p1.GetType().GetCustomAttribute<Microsoft.VisualStudio.ProjectSystem.OrderAttribute>()?.OrderPrecedence ?? Int32.MaxValue;
                    int p2Order = p2.GetType().GetCustomAttribute<Microsoft.VisualStudio.ProjectSystem.OrderAttribute>()?.OrderPrecedence ?? Int32.MaxValue;
                    return -p1Order.CompareTo(p2Order);
                });

                var settingsProvider = configuredProject.Services.ExportProvider.GetExportedValue<ILaunchSettingsProvider>();
                // Waits up to 5000 ms for the first launch settings snapshot; a null snapshot or a
                // missing active profile gives false.
                var projectLaunchSettings = await settingsProvider.WaitForFirstSnapshot(5000);
                var storedProfile = projectLaunchSettings?.ActiveProfile;

                if (storedProfile == null)
                    return false;

                // True as soon as any provider, in sorted order, accepts the active profile.
                foreach (var provider in launchTargetsProviders)
                {
                    if (provider.SupportsProfile(storedProfile))
                        return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Set together by TryGetProjectLaunchSettingsAsync and read then reset by
        /// OnAfterLaunchAsync, so the after-launch call reaches the same provider with the same
        /// options and profile; a second launch before OnAfterLaunchAsync overwrites them.
        /// </summary>
        private IDebugProfileLaunchTargetsProvider activeLaunchProvider;
        private DebugLaunchOptions activeLaunchOptions;
        private LaunchProfile activeLaunchProfile;

        /// <summary>
        /// Returns null when the project has no project system context or no launch providers, and
        /// throws ProjectLaunchException when there is no active profile, no provider accepts it,
        /// or the changed profile is rejected. On success it returns one entry per debug target,
        /// possibly none.
        /// </summary>
        public async Task<IReadOnlyList<ProjectLaunchSettings>> TryGetProjectLaunchSettingsAsync(EnvDTE.Project dteProject, IDictionary<string, string> profilerEnvironment, bool isDebugging)
        {
            try
            {
                List<ProjectLaunchSettings> projectLaunchSettings = new List<ProjectLaunchSettings>();
                var unconfiguredProject = this.GetUnconfiguredProject(dteProject);

                if (unconfiguredProject == null)
                    return null;

                var configuredProject = await unconfiguredProject.GetSuggestedConfiguredProjectAsync();

                if (unconfiguredProject == null)
                    return null;

                var launchTargetsProviders = configuredProject.Services.ExportProvider.GetExportedValues<IDebugProfileLaunchTargetsProvider>().ToArray();
                if (launchTargetsProviders.Length == 0)
                {
                    return null;
                }

                // Same ordering as in CanGetProjectLaunchSettingsAsync, so both methods test
                // providers in the same sequence.
                Array.Sort(launchTargetsProviders, (p1, p2) =>
                {
                    int p1Order = p1.GetType().GetCustomAttribute<Microsoft.VisualStudio.ProjectSystem.OrderAttribute>()?.OrderPrecedence ?? Int32.MaxValue;
                    int p2Order = p2.GetType().GetCustomAttribute<Microsoft.VisualStudio.ProjectSystem.OrderAttribute>()?.OrderPrecedence ?? Int32.MaxValue;
                    return -p1Order.CompareTo(p2Order);
                });

                var settingsProvider = configuredProject.Services.ExportProvider.GetExportedValue<ILaunchSettingsProvider>();
                var launchSettings = await settingsProvider.WaitForFirstSnapshot(5000);
                var storedProfile = launchSettings?.ActiveProfile;

                if (storedProfile == null)
                    throw new ProjectLaunchException( "Failed to retrieve active profile for project '" + dteProject.Name + "'.");

                bool success = false;
                // Only the first provider that supports the stored profile is used; the break
                // after it ends the search even if later providers would also match.
                foreach (var provider in launchTargetsProviders)
                {
                    if (provider.SupportsProfile(storedProfile))
                    {
                        var newProfile = new LaunchProfile( storedProfile);

                        // A profile without environment variables gets an empty dictionary so
                        // SetItems has something to merge into.
                        if (newProfile.EnvironmentVariables == null)
                            newProfile.EnvironmentVariables = System.Collections.Immutable.ImmutableDictionary.Create<string, string>();
                        // SetItems adds the profiler entries and overwrites same-named keys:
                        // project A=1 merged with profiler A=2, B=3 gives A=2, B=3, while the
                        // stored profile keeps A=1.
                        newProfile.EnvironmentVariables = newProfile.EnvironmentVariables.SetItems(profilerEnvironment);

                        // The provider is asked again with the changed profile; the launch
                        // continues only if it still accepts it.
                        if (provider.SupportsProfile(newProfile))
                        {
                            // Options always include AttachToProcess; NoDebug is added when the
                            // caller is not debugging.
                            var options = DebugLaunchOptions.AttachToProcess;
                            if (!isDebugging)
                                options |= DebugLaunchOptions.NoDebug;

                            // Lets the provider prepare before targets are queried;
                            // OnAfterLaunchAsync completes this pairing with the same options and
                            // profile.
                            await provider.OnBeforeLaunchAsync(options, newProfile);

                            // Providers implementing the second interface are queried through
                            // QueryDebugTargetsForDebugLaunchAsync; others fall back to
                            // QueryDebugTargetsAsync.
                            var targetsProvider2 = provider as IDebugProfileLaunchTargetsProvider2;
                            IReadOnlyList<IDebugLaunchSettings> projectTargetSettings;
                            if (targetsProvider2 != null)
                            {
                                projectTargetSettings = await targetsProvider2.QueryDebugTargetsForDebugLaunchAsync(options, newProfile);
                            }
                            else
                            {
                                projectTargetSettings = await provider.QueryDebugTargetsAsync(options, newProfile);
                            }

                            // Stored only after the targets are obtained, so a failure in
                            // OnBeforeLaunchAsync or the query leaves earlier values in place.
                            this.activeLaunchProvider = provider;
                            this.activeLaunchOptions = options;
                            this.activeLaunchProfile = newProfile;

                            foreach (var projectTarget in projectTargetSettings)
                            {
                                projectLaunchSettings.Add( ToProjectLaunchSettings(projectTarget));
                            }
                        }
                        else
                        {
                            throw new ProjectLaunchException( "Failed to update launch profile.");
                        }

                        success = true;
                        break;
                    }
                }

                if (!success)
                {
                    throw new ProjectLaunchException( "Failed to find a launch provider for project '" + dteProject.Name + "'.");
                }
                else
                {
                    return projectLaunchSettings;
                }
            }
            catch (Exception x)
            {
                // Out-of-memory, thread aborts and ProjectLaunchException pass through unchanged;
                // any other exception is wrapped with the project name, keeping the original as
                // inner exception.
                if (x is OutOfMemoryException || x is System.Threading.ThreadAbortException || x is ProjectLaunchException)
                    throw;

                throw new ProjectLaunchException( "Failed to launch project '" + dteProject.Name + "'.", x);
            }
        }

        /// <summary>
        /// Needs state recorded by a successful TryGetProjectLaunchSettingsAsync; without it,
        /// throws InvalidOperationException.
        /// </summary>
        public async Task OnAfterLaunchAsync()
        {
            if (this.activeLaunchProvider == null)
                throw new InvalidOperationException("OnAfterLaunch should only be called after GetProjectLaunchSettingsAsync");

            try
            {
                await this.activeLaunchProvider.OnAfterLaunchAsync(this.activeLaunchOptions, this.activeLaunchProfile);
            }
            finally
            {
                // Cleared in finally even when the provider throws, so a repeated call without a
                // new launch fails rather than repeating the callback.
                this.activeLaunchProvider = null;
                this.activeLaunchProfile = null;
                this.activeLaunchOptions = 0;
            }
        }

        /// <summary>
        /// Copies each IDebugLaunchSettings member into the program's own type; the two enum casts
        /// keep numeric values, so ProjectLaunchOperation and ProjectLaunchOptions must match the
        /// project system enums value for value.
        /// </summary>
        internal static ProjectLaunchSettings ToProjectLaunchSettings(IDebugLaunchSettings settings)
        {
            var projectLaunchSettings = new ProjectLaunchSettings();
            projectLaunchSettings.AdditionalDebugEngines = settings.AdditionalDebugEngines;
            projectLaunchSettings.AppPackageLaunchInfo = settings.AppPackageLaunchInfo;
            projectLaunchSettings.Arguments = settings.Arguments;
            projectLaunchSettings.CurrentDirectory = settings.CurrentDirectory;
            projectLaunchSettings.Environment = settings.Environment;
            projectLaunchSettings.Executable = settings.Executable;
            projectLaunchSettings.LaunchDebugEngineGuid = settings.LaunchDebugEngineGuid;
            projectLaunchSettings.LaunchOperation = (ProjectLaunchOperation)settings.LaunchOperation;
            projectLaunchSettings.LaunchOptions = (ProjectLaunchOptions)settings.LaunchOptions;
            projectLaunchSettings.Options = settings.Options;
            projectLaunchSettings.PortName = settings.PortName;
            projectLaunchSettings.PortSupplierGuid = settings.PortSupplierGuid;
            projectLaunchSettings.ProcessId = settings.ProcessId;
            projectLaunchSettings.ProcessLanguageGuid = settings.ProcessLanguageGuid;
            projectLaunchSettings.Project = settings.Project;
            projectLaunchSettings.RemoteMachine = settings.RemoteMachine;
            projectLaunchSettings.SendToOutputWindow = settings.SendToOutputWindow;
            projectLaunchSettings.StandardErrorHandle = settings.StandardErrorHandle;
            projectLaunchSettings.StandardInputHandle = settings.StandardInputHandle;
            projectLaunchSettings.StandardOutputHandle = settings.StandardOutputHandle;
            projectLaunchSettings.Unknown = settings.Unknown;

            return projectLaunchSettings;
        }

        /// <summary>
        /// Finds the project system context on the hierarchy itself or, failing that, via the root
        /// item's extensibility object when it is an EnvDTE.Project; returns null when neither
        /// yields one, including for a null hierarchy.
        /// </summary>
        private Microsoft.VisualStudio.ProjectSystem.UnconfiguredProject GetUnconfiguredProject(IVsHierarchy project)
        {
            var browseObject = project as Microsoft.VisualStudio.ProjectSystem.Properties.IVsBrowseObjectContext;

            if (browseObject == null && project != null)
            {
                object obj;
                if (ErrorHandler.Succeeded(project.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ExtObject, out obj)))
                {
                    if (obj is EnvDTE.Project visualStudioProject)
                    {
                        browseObject = visualStudioProject.Object as Microsoft.VisualStudio.ProjectSystem.Properties.IVsBrowseObjectContext;
                    }
                }
            }

            if (browseObject == null)
                return null;

            return browseObject.UnconfiguredProject;
        }

        /// <summary>
        /// Same lookup for a DTE project: the project itself or its Object must implement
        /// IVsBrowseObjectContext, otherwise null, which both callers treat as not launchable.
        /// </summary>
        private Microsoft.VisualStudio.ProjectSystem.UnconfiguredProject GetUnconfiguredProject(EnvDTE.Project project)
        {
            var browseObject = project as Microsoft.VisualStudio.ProjectSystem.Properties.IVsBrowseObjectContext;

            if (browseObject == null && project != null)
            {
                browseObject = project.Object as Microsoft.VisualStudio.ProjectSystem.Properties.IVsBrowseObjectContext;
            }

            if (browseObject == null)
                return null;

            return browseObject.UnconfiguredProject;
        }
    }
}
