/*
 * Registers five finalizer-related issue kinds once and, in Analyse, flags analysed,
 * non-resurrected, strongly rooted instances that have a finalizer root referrer. The issue kind
 * for those instances depends on the snapshot's finalizer info: a timed-out finalizer gives
 * FinalizerTimout, missing info on a detached full-GC snapshot gives FinalizerUnknown, and every
 * other case gives FinalizerPending. In the first two cases the analyser also asks the comparison
 * for the instances held by the queued set and flags each analysed one that is not itself queued
 * as IndirectFinalizer, linking up to IndirectFinalizerInstanceLimit of the queued instances.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.Memory.Analysis;

namespace A
{
    /// <summary>
    /// Implements issue analyser for finalizer info issues.
    /// </summary>
    class FinalizerIssueAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Caps how many queued instances are linked from each indirect issue; the full count is
        /// still reported separately.
        /// </summary>
        private const int IndirectFinalizerInstanceLimit = 1000;

        /// <summary>
        /// A static constructor runs once, before the type is first used, so each issue id is
        /// registered a single time however many analysers are created.
        /// </summary>
        static FinalizerIssueAnalyser()
        {
            // The three descriptions give singular and plural text for the summary, the per-type
            // level and the per-instance level, with {0} and {1:N0} placeholders. FinalizerTimout
            // and FinalizerUnknown share their texts and differ in id, level and title.
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.FinalizerTimout,
                    AnalysisInfoLevel.SeriousWarning,
                    60,
                    "Instances queued for finalization (excessive finalization or finalizer stuck)",
                    new AnalysisIssueDescription("One type has instances that are queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.\r\n"
                    + "Investigate the type below for more information.",
                    "{0} types have instances that are queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.\r\n"
                    + "Investigate the types below for more information."),
                    new AnalysisIssueDescription("This {0} has one instance that is queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.",
                    "This {0} has {1:N0} instances that are queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.", false),
                    new AnalysisIssueDescription("This instance is queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.",
                    true),
                    true));
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.FinalizerUnknown,
                    AnalysisInfoLevel.Warning,
                    60,
                    "Instances queued for finalization",
                    new AnalysisIssueDescription("One type has instances that are queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.\r\n"
                    + "Investigate the type below for more information.",
                    "{0} types have instances that are queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.\r\n"
                    + "Investigate the types below for more information."),
                    new AnalysisIssueDescription("This {0} has one instance that is queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.",
                    "This {0} has {1:N0} instances that are queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.", false),
                    new AnalysisIssueDescription("This instance is queued for finalization. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.",
                    true),
                    true));
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.FinalizerPending,
                    AnalysisInfoLevel.Information,
                    60,
                    "Instances queued for finalization (pending finalizer)",
                    new AnalysisIssueDescription("One type has instances that are queued for finalization. \r\n"
                    + "Investigate the type below for more information.",
                    "{0} types have instances that are queued for finalization. \r\n"
                    + "Investigate the types below for more information."),
                    new AnalysisIssueDescription("This {0} has one instance that is queued for finalization. ",
                    "This {0} has {1:N0} instances that are queued for finalization.", false),
                    new AnalysisIssueDescription("This instance is queued for finalization.",
                    true),
                    true));
            // Registered for the instances reached from queued ones; its instance text points the
            // reader to the directly queued instances passed as links.
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.IndirectFinalizer,
                    AnalysisInfoLevel.IndirectWarning,
                    60,
                    "Instance indirectly rooted by finalizer queue",
                    new AnalysisIssueDescription("One type has instances that are indirectly rooted by the finalizer queue. "
                    + "This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.\r\n"
                    + "Investigate the type below for more information.",
                    "{0} types have instances that are indirectly rooted by the finalizer queue. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.\r\n"
                    + "Investigate the types below for more information."),
                    new AnalysisIssueDescription("This {0} has one instance that is indirectly rooted by the finalizer queue. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.",
                    "This {0} has {1:N0} instances that are indirectly rooted by the finalizer queue. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.", false),
                    new AnalysisIssueDescription("This instance is indirectly rooted by the finalizer queue. This can indicate that a Finalizer method is stuck, "
                    + "which will prevent instances from being finalized and cause memory leaks.\r\n"
                    + "The instances below are directly rooted by the finalizer queue. Investigate them to get more information about this issue.",
                    true),
                    true));
            // Registered here, but Analyse uses IsResurrected only to leave resurrected instances
            // out of the finalizer-queue issues.
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.ResurrectedInstance,
                    AnalysisInfoLevel.Information,
                    61,
                    "Resurrected instances",
                    new AnalysisIssueDescription("One type has instances that have been resurrected after finalization by a call to ReRegisterForFinalize.\r\n"
                    + "Investigate the type below for more information.",
                    "{0} types have instances that have been resurrected after finalization by a call to ReRegisterForFinalize.\r\n"
                    + "Investigate the types below for more information."),
                    new AnalysisIssueDescription("This {0} has one instance that has been resurrected after finalization by a call to ReRegisterForFinalize.",
                    "This {0} has {1:N0} instances that have been resurrected after finalization by a call to ReRegisterForFinalize.", false),
                    new AnalysisIssueDescription("This instance has been resurrected after finalization by a call to ReRegisterForFinalize.",
                    true),
                    true));
        }

        public FinalizerIssueAnalyser() : base("Finalizer queue")
        {
        }

        public override void Analyse()
        {
            AnalysisIssueId mainIssueId;
            // Stays Empty in the pending cases, which skips the whole indirect pass below.
            AnalysisIssueId extraIssueId = AnalysisIssueId.Empty;

            GaltaVan.Profiler.FinalizersInfo finalizersInfo = this.Comparison.PrimarySnapshot.FinalizersInfo;
            if (finalizersInfo != null)
            {
                // Either timeout flag counts; FinalizerPending is used only when finalizer info
                // exists and reports no timeout.
                if (finalizersInfo.FinalizersTimedout || finalizersInfo.SingleFinalizerTimedout)
                {
                    mainIssueId = InstanceIssueIds.FinalizerTimout;
                    extraIssueId = InstanceIssueIds.IndirectFinalizer;
                }
                else
                {
                    mainIssueId = InstanceIssueIds.FinalizerPending;
                }
            }
            else
            {
                // Without finalizer info, an attached session or a snapshot not taken after a full
                // GC is reported as pending, and only a detached full-GC snapshot raises
                // FinalizerUnknown with the indirect pass.
                if (this.Session.IsAttached || Comparison.PrimarySnapshot.Snapshot.SnapshotGC != GaltaVan.Profiler.SnapshotCollection.FullGC)
                {
                    mainIssueId = InstanceIssueIds.FinalizerPending;
                }
                else
                {
                    mainIssueId = InstanceIssueIds.FinalizerUnknown;
                    extraIssueId = InstanceIssueIds.IndirectFinalizer;
                }
            }

            GaltaVan.Profiler.Memory.TypeInstanceId[] roots = this.Comparison.GetRootInstances(GaltaVan.Profiler.Memory.RootClassification.StrongIdentified, false);
            HashSet<GaltaVan.Profiler.Memory.TypeInstanceId> finalizable = new HashSet<GaltaVan.Profiler.Memory.TypeInstanceId>();
            foreach (GaltaVan.Profiler.Memory.TypeInstanceId instanceId in roots)
            {
                if (Comparison.IsAnalysedInstance(instanceId))
                {
                    GaltaVan.Profiler.Memory.TypeInstance instance = Comparison.GetTypeInstance(instanceId);
                    foreach (GaltaVan.Profiler.Memory.RootReferrer rootReferrer in instance.GetIdentifiedRootReferrers())
                    {
                        // An instance with several finalizer root referrers calls AddInstanceIssue
                        // once per referrer; the HashSet keeps a single copy, and an instance
                        // enters it only when AddInstanceIssue returns true.
                        if (rootReferrer.RootType == GaltaVan.Profiler.Memory.RootType.Finalizer && !instance.IsResurrected)
                        {
                            if (AddInstanceIssue(mainIssueId, instanceId))
                                finalizable.Add(instanceId);
                        }
                    }
                }
            }

            if (extraIssueId != AnalysisIssueId.Empty)
            {
                IssueLink[] directLinks = null;
                // With no queued instances, directLinks stays null and the indirect issues carry
                // no links.
                if (finalizable.Count > 0)
                {
                    int directSize = finalizable.Count;
                    // Example: 2500 queued instances give a 1000-slot array; the loop below stops
                    // at i = 1000, and HashSet enumeration order decides which instances are
                    // linked.
                    if (directSize > IndirectFinalizerInstanceLimit)
                    {
                        // Ensure that we only show the limit
                        directSize = IndirectFinalizerInstanceLimit;
                        directLinks = new IssueLink[directSize];
                    }
                    else
                    {
                        directLinks = new IssueLink[directSize];
                    }

                    int i = 0;
                    foreach (GaltaVan.Profiler.Memory.TypeInstanceId instanceId in finalizable)
                    {
                        if (i >= Math.Min(finalizable.Count, IndirectFinalizerInstanceLimit))
                            break;

                        directLinks[i] = new InstanceIssueLink(instanceId, false);

                        i++;
                    }
                }

                GaltaVan.Profiler.Memory.InstanceSet indirectFinalizableInstances = this.CreateInstanceSet();
                // finalizable is the input and indirectFinalizableInstances receives the result;
                // the task is waited on synchronously with the operation token.
                this.Comparison.CalculateHeldBytesAsync(finalizable, indirectFinalizableInstances, this.OpToken).GetAwaiter().GetResult();

                // Stops here if the operation was cancelled during the calculation, before any
                // indirect issue is added.
                CheckCancelled();

                foreach (GaltaVan.Profiler.Memory.TypeInstanceId instanceId in indirectFinalizableInstances)
                {
                    // Queued instances already carry the main issue, so only instances reached
                    // from them get the indirect one.
                    if (!finalizable.Contains(instanceId))
                    {
                        if (Comparison.IsAnalysedInstance(instanceId))
                        {
                            // Every indirect issue shares the same directLinks array, and
                            // finalizable.Count is passed as the total, so 2500 queued instances
                            // report 2500 even though only 1000 are linked.
                            this.Result.AddInstanceIssue(extraIssueId, instanceId, null, directLinks, finalizable.Count, null);
                        }
                    }
                }
            }
        }
    }
}
