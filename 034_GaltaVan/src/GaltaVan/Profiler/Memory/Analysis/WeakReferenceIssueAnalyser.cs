/*
 * Finds WeakReference instances whose GC handle no longer points at an instance and reports each
 * one as an empty weak reference issue. Initialize registers System.WeakReference and
 * System.WeakReference`1 from mscorlib under a private group key, and Analyse walks the instances
 * collected for that key. The static constructor registers the issue's level and texts with
 * AnalysisIssueManager once for the type.
 */
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Analysis
{
    class WeakReferenceIssueAnalyser : Memory.Analysis.IssueAnalyser
    {
        const string ISSUE_SORT_GROUP_WEAKREFS = "Weak references";

        public WeakReferenceIssueAnalyser()
            : base(ISSUE_SORT_GROUP_WEAKREFS)
        { }

        protected override void Initialize()
        {
            base.Initialize();

            List<RuntimeType> types = new List<RuntimeType>();
            types.AddRange(FindSystemTypes("System.WeakReference, mscorlib"));
            types.AddRange(FindSystemTypes("System.WeakReference`1, mscorlib"));

            // The group object serves only as an identity key, shared with GetInstances in
            // Analyse.
            RegisterInstancesTypes(emptyWeakReferenceGroup, types, false);
        }

        public override void Analyse()
        {
            var comparison = Comparison;
            foreach (TypeInstanceId instanceId in GetInstances(emptyWeakReferenceGroup))
            {
                TypeInstanceAccessor instance = GetTypeInstanceAccessor(instanceId);

                // An issue is added for each handle whose target resolves to TypeInstanceId.Empty.
                foreach (TypeInstanceId targetId in instance.HandleReferences(null))
                {
                    if(comparison.GetGCHandleTarget(targetId) == TypeInstanceId.Empty)
                    { 
                        AddInstanceIssue(InstanceIssueIds.EmptyWeakReference, instanceId);
                    }
                }
            }
        }

        private static readonly object emptyWeakReferenceGroup = new object();

        static WeakReferenceIssueAnalyser()
        {
            // Runs before the type is first used, so the issue definition exists before any
            // analyser instance can report it.
            AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.EmptyWeakReference,
                AnalysisInfoLevel.Information,
                60,
                "Empty weak reference",
                new AnalysisIssueDescription("The WeakReference type has instances that are no longer alive.\r\nInvestigate the WeakReference type for more information.", "The WeakReference type has instances that are no longer alive.\r\nInvestigate the WeakReference type for more information."),
                new AnalysisIssueDescription("One WeakReference instance is no longer alive. Investigate the instance below for more information.", "{1} WeakReference instances are no longer alive. Investigate the instances below for more information.", false),
                new AnalysisIssueDescription("This WeakReference instance is no longer alive", false),
                true));
        }
    }
}
