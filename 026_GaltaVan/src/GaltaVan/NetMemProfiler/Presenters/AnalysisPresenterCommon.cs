/*
 * Collects the loaded profiler projects that contain a given session, and from them each project's
 * ignored-issues collection, returned in project order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Mvvm;

using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal static class AnalysisPresenterCommon
    {
        /// <summary>
        /// Builds one entry per matching project, in the order RetrieveSessionProjects returns
        /// them; with no matching project or a lower edition the result is an empty array.
        /// </summary>
        internal static IgnoredIssuesCollection[] RetrieveSessionProjectIgnoredIssues(ProfilerSession session)
        {
            List<IgnoredIssuesCollection> issuesList = new List<IgnoredIssuesCollection>();
            foreach (ProfilerProject project in RetrieveSessionProjects(session))
            {
                issuesList.Add(project.IgnoredIssues);
            }

            return issuesList.ToArray();
        }

        internal static IList<ProfilerProject> RetrieveSessionProjects(ProfilerSession session)
        {
            // Projects are a Professional feature; other editions always get an empty list.
            if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
            {
                var projects = new List<ProfilerProject>();
                foreach (ProfilerProject project in ProfilerApplication.Current.GetLoadedProjects())
                {
                    // Only projects whose Contains check accepts the session are kept, so a
                    // session in no loaded project yields an empty list.
                    if (project.Contains(session))
                        projects.Add(project);
                }

                return projects;
            }

            return ArrayUtilities<ProfilerProject>.Empty;
        }
    }
}
