/*
 * Describes a warning-level memory analysis issue for instances that were disposed but not yet
 * garbage collected, passing its fixed id, level, counted title and three description texts to the
 * base issue, and builds the filter used to find such instances for a type.
 */
using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public class DisposedInstancesIssue : AnalysisIssue
    {
        /// <summary>
        /// Each description pairs a singular and a plural wording, and the {0} and {1} slots are
        /// format placeholders filled in from outside this class.
        /// </summary>
        internal DisposedInstancesIssue()
            : base(
            InstanceIssueIds.DisposedInstance,
			AnalysisInfoLevel.Warning,
			90, 
            new CountedText("Disposed instance", "Disposed instances"),
            new AnalysisIssueDescription(
                "One type has instances that have been disposed but not GCed. \r\nInvestigate the type below for more information.", 
                "{0} types have instances that have been disposed but not GCed. \r\nInvestigate the types below for more information."),
            new AnalysisIssueDescription(
                "This {0} has one instance that has been disposed but is still not GCed. Investigate the instance below for more information.", 
                "This {0} has {1} instances that have been disposed but are still not GCed. Investigate the instances below for more information.", false),
            new AnalysisIssueDescription($"This instance has been disposed but has still not been GCed. This might indicate a memory leak since disposed instances should normally no longer be used. The root paths will provide information about why this instance has not been GCed.", false),
            true)
        {
        }

        /// <summary>
        /// A new filter definition is created on every call and handed to HookupEvents together
        /// with the type, and whatever HookupEvents returns is returned.
        /// </summary>
        public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
        {
            return HookupEvents(new DisposedInstancesFilterDefinition(), type);
        }
    }
}
