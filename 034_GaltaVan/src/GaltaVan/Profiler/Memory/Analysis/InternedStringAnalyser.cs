/*
 * Finds string instances that are interned and reports an Information-level issue for each one.
 * Initialize matches the String and Object[] types and registers String instances. Analyse walks
 * the referrers of each registered string and reports the string when a referrer passes
 * IsPinnedInternedStringArray. That check caches its verdicts per referrer in mPinnedInternedDict
 * across calls.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// This class represents the analyser that finds interned strings. 
    /// </summary>
    /// <remarks>
    /// See <see cref="IssueAnalyser"/> and <see cref="AnalysisIssueManager"/> for more information about analysers and issue registration.
    /// </remarks>
    class InternedStringAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Key under which String instances are registered in Initialize and retrieved in Analyse.
        /// </summary>
        static readonly object mInternedStringMatcherId = new object();
        /// <summary>
        /// True only when both the String and Object[] types were matched; Analyse does nothing
        /// otherwise.
        /// </summary>
        bool mHasStringArrayType;
        MatchedType mStringArrayType;
        Dictionary<TypeInstanceId, bool> mPinnedInternedDict = new Dictionary<TypeInstanceId, bool>();

        public InternedStringAnalyser()
            : base("Interned strings")
        {
        }

        /// <summary>
        /// Runs once per type, so the issue is registered with AnalysisIssueManager before any
        /// instance of this analyser is used.
        /// </summary>
        static InternedStringAnalyser()
        {
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                   InstanceIssueIds.InternedString,
                   AnalysisInfoLevel.Information,
                   59,
                   "Interned string",
                   new AnalysisIssueDescription(
                       "There are strings that have been interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected.\r\n"
                       + "Investigate the String type for more information.",
                       "There are strings that have been interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected.\r\n"
                       + "Investigate the String type for more information."
                   ),
                   new AnalysisIssueDescription(
                       "One string has been interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected. "
                       + "Investigate the instance below for more information.",
                       "{1} strings have been interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected. "
                       + "Investigate the instances below for more information.",
                       false
                   ),
                   new AnalysisIssueDescription(
                       "This string is interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected.",
                       false
                   ),
                   true
               )
           );
        }

        protected override void Initialize()
        {
            var stringType = MatchType("System.String,mscorlib");
            mStringArrayType = MatchType("System.Object[],mscorlib");

            // String instances are registered only when both types resolve, because the array
            // check depends on mStringArrayType.
            mHasStringArrayType = stringType != null && mStringArrayType != null;

            if (mHasStringArrayType)
                RegisterInstancesTypes(mInternedStringMatcherId, stringType, false);
        }

        public override void Analyse()
        {
            if (!mHasStringArrayType)
                return; // Can't proceed without a string[] type

            ReferencesFilter referencesFilter = Comparison.ReferencesFilter;

            foreach (var item in GetInstances(mInternedStringMatcherId))
            {
                // A string is reported once for each qualifying referrer; with two such arrays,
                // AddInstanceIssue is called twice for it.
                foreach (TypeInstanceId internedRootId in GetTypeInstanceAccessor(item).GetReferrers(referencesFilter))
                {
                    // It could be a GC static which is contained in a array which is then referenced by a actual root.
                    if (IsPinnedInternedStringArray(internedRootId, referencesFilter))
                        AddInstanceIssue(InstanceIssueIds.InternedString, item);
                }
            }
        }

        /// <summary>
        /// Returns true for a pinned, reachable instance assignable to Object[] that has exactly
        /// one root, of type GCHandle, and whose filtered references all point to string instances;
        /// for example, an array referencing three strings and one other object yields false.
        /// </summary>
        bool IsPinnedInternedStringArray(TypeInstanceId typeInstance, ReferencesFilter referencesFilter)
        {
            bool result;
            if (mPinnedInternedDict.TryGetValue(typeInstance, out result))
                return result; // Return cached value.

            var item = GetTypeInstanceAccessor(typeInstance);

            var itemState = item.State;
            var compState = Comparison;

            // Check if instance is pinned and live (reachable)
            if ((itemState & InstanceState.Pinned) != 0 && item.IsReachable)
            {
                var manProcess = Process;
                var manType = manProcess.GetManagedType(item.TypeId);

                if (mStringArrayType.IsAssignableFrom(manType))
                {
                    // Root referrers are looked up in the primary snapshot's instances.
                    var referrers = compState.PrimaryInstances.GetRootReferrers(typeInstance.ToValue());

                    // Any other root count or root type leaves result false.
                    if (referrers.Count == 1 && referrers[0].RootType == RootType.GCHandle)
                    {
                        result = true;

                        // result starts true and is cleared by the first reference that is not a
                        // string, so an array with no references stays true.
                        foreach (TypeInstanceId internedRootId in item.GetReferences(referencesFilter))
                        {

                            var internedRootInfo = GetTypeInstanceAccessor(internedRootId);
                            var internedRootManType = manProcess.GetRuntimeType(internedRootInfo.TypeId);

                            // A reference whose runtime type cannot be resolved counts as not a
                            // string.
                            if (internedRootManType == null || internedRootManType.CorElementType != CorElementType.STRING)
                            {
                                result = false;
                                break;// Interned root is not a string type, ignore pinned instance.
                            }

                        }
                    }
                }

                // Both true and false verdicts are cached here, but instances that fail the
                // pinned-and-reachable test are never cached and are examined again on each call.
                mPinnedInternedDict.Add(typeInstance, result);
            }

            // result is still false when no branch set it.
            return result;
        }
    }
}
