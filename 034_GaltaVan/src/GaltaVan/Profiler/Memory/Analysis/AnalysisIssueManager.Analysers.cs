using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public static partial class AnalysisIssueManager
    {
        private static Type[] analyserTypes;

        /// <summary>
        /// A new instance of every analyser built into the profiler (each non-abstract
        /// <see cref="IssueAnalyser"/> with a public parameterless constructor), highest priority
        /// first. Creating an analyser runs its static constructor, which registers its issues.
        /// </summary>
        internal static IList<IssueAnalyser> GetAnalysers(AnalyserProfilerSessionType sessionType)
        {
            lock (syncRoot)
            {
                if (analyserTypes == null)
                {
                    // Types that need a library which can't be loaded (the WPF assemblies where WPF
                    // doesn't run) are left out.
                    Type[] assemblyTypes;
                    try
                    {
                        assemblyTypes = typeof(IssueAnalyser).Assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        assemblyTypes = e.Types;
                    }

                    List<Type> types = new List<Type>();
                    foreach (Type type in assemblyTypes)
                    {
                        try
                        {
                            if (type != null && !type.IsAbstract && typeof(IssueAnalyser).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                                types.Add(type);
                        }
                        catch (TypeLoadException)
                        {
                        }
                    }

                    types.Sort((t1, t2) => string.CompareOrdinal(t1.FullName, t2.FullName));
                    analyserTypes = types.ToArray();
                }
            }

            List<IssueAnalyser> analysers = new List<IssueAnalyser>(analyserTypes.Length);
            foreach (Type type in analyserTypes)
                analysers.Add((IssueAnalyser)Activator.CreateInstance(type));

            // OrderByDescending is stable, so analysers of equal priority keep their name order.
            return analysers.OrderByDescending(analyser => analyser.Priority).ToList();
        }
    }
}
