/*
 * Reports string instances that are referred to by a pinned object array which has a single
 * GC-handle root and refers only to strings, raising an information-level "Interned string" issue
 * for each. The static constructor registers the issue definition. Initialize must run before
 * Analyse: it finds the String and Object[] types and turns the analyser on only when both exist.
 * Analyse walks every referrer of each string and asks IsInternTable about it. IsInternTable
 * stores its verdict for qualifying pinned arrays in internedStates, so each such array is
 * inspected only once.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace A
{
    // The following information issue is implemented here:
    //
    // Interned strings (Information)

    internal class TypeNameSet
    {
        public readonly string[] TypeNames;
        public readonly bool FirstFlag;
        public readonly bool SecondFlag;
        public readonly bool ThirdFlag;
        /// <summary>
        /// The array reference is stored as given, so later changes to the caller's array show
        /// through TypeNames.
        /// </summary>
        internal TypeNameSet(string[] typeNames, bool firstFlag, bool secondFlag, bool thirdFlag)
        {
            TypeNames = typeNames;
            FirstFlag = firstFlag;
            SecondFlag = secondFlag;
            ThirdFlag = thirdFlag;
        }
    }

    internal class InternedStringsAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Only the reference identity of this object matters; it pairs RegisterInstancesTypes in
        /// Initialize with GetInstances in Analyse.
        /// </summary>
        private static readonly object StringInstancesKey;
        private bool isEnabled;
        private MatchedType objectArrayType;
        /// <summary>
        /// Keyed by referrer instance. It holds entries only for pinned instances that passed the
        /// state check, whether they were judged intern tables or not.
        /// </summary>
        private Dictionary<TypeInstanceId, bool> internedStates = new Dictionary<TypeInstanceId, bool>();
        public InternedStringsAnalyser()
            : base("Interned strings")
        { }
        static InternedStringsAnalyser()
        {
            StringInstancesKey = new object();
            AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.InternedString, AnalysisInfoLevel.Information, 59, "Interned string", new AnalysisIssueDescription("There are strings that have been interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected.\r\nInvestigate the String type for more information.", "There are strings that have been interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected.\r\nInvestigate the String type for more information."), new AnalysisIssueDescription("One string has been interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected. Investigate the instance below for more information.", "{1} strings have been interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected. Investigate the instances below for more information.", false), new AnalysisIssueDescription("This string is interned. Interning a string may avoid duplication, but will prevent the string from ever being garbage collected.", false), true));
        }
        protected override void Initialize()
        {
            MatchedType stringType = WX("System.String,mscorlib");
            objectArrayType = WX("System.Object[],mscorlib");
            // Both types are required. If either is missing, Analyse returns at once without
            // reporting anything.
            isEnabled = stringType != null && objectArrayType != null;
            if (isEnabled)
            {
                RegisterInstancesTypes(StringInstancesKey, stringType, false);
            }
        }
        public override void Analyse()
        {
            if (!isEnabled)
            {
                return;
            }
            GZ filterSource = base.Comparison.HB;
            // Stays null when the comparison supplies no filter source, and that null is passed to
            // both enumerator calls below.
            ReferencesFilter filter = null;
            if (filterSource != null)
            {
                filter = filterSource.PM;
            }
            WXN references = base.Comparison.SB;
            WXN.FIN referrers = references.YP(filter);
            WXN.SIN referees = references.HP(filter);
            // The issue is added once per qualifying referrer, not once per string. A string held
            // by two such arrays leads to two AddInstanceIssue calls.
            foreach (TypeInstanceId stringInstance in GetInstances(StringInstancesKey))
            {
                referrers.G(stringInstance);
                while (referrers.MoveNext())
                {
                    TypeInstanceId referrer = referrers.Current;
                    if (IsInternTable(referrer, referees))
                    {
                        AddInstanceIssue(InstanceIssueIds.InternedString, stringInstance);
                    }
                }
            }
        }
        private bool IsInternTable(TypeInstanceId instanceId, WXN.SIN referees)
        {
            bool isInternTable = false;
            // A cached verdict is returned before any accessor or type lookups are made.
            if (this.internedStates.TryGetValue(instanceId, out isInternTable))
            {
                return isInternTable;
            }
            TypeInstanceAccessor accessor = GetTypeInstanceAccessor(instanceId);
            InstanceState state = accessor.State;
            ProfilerComparison comparison = base.Comparison;
            // The instance must carry the Pinned flag, and the comparison's check on its state
            // must also pass. Otherwise false is returned and nothing is cached.
            if ((state & InstanceState.Pinned) != 0 && comparison.VW(state))
            {
                GaltaVan.Profiler.ProfiledProcess process = Process;
                GaltaVan.Metadata.Managed.ManagedType managedType = process.GetManagedType(accessor.TypeId);
                if (objectArrayType.W(managedType))
                {
                    DON<RootReferrer> roots = comparison.EB.R(instanceId.ToValue());
                    // An array with exactly one root is needed, and that root must be a GC handle.
                    // For example, an array with two roots is rejected.
                    if (roots.Count == 1 && roots[0].RootType == RootType.GCHandle)
                    {
                        // Starts as true and is cleared at the first referee that is not a string.
                        // An array with no referees therefore counts as an intern table.
                        isInternTable = true;
                        referees.G(instanceId);
                        while (referees.MoveNext())
                        {
                            TypeInstanceId current = referees.Current;
                            TypeInstanceAccessor instanceAccessor = GetTypeInstanceAccessor(current);
                            GaltaVan.Metadata.Managed.RuntimeType type = process.GetRuntimeType(instanceAccessor.TypeId);
                            // A referee whose runtime type cannot be found is treated as not a
                            // string.
                            if (type == null || type.CorElementType != GaltaVan.Metadata.Managed.CorElementType.STRING)
                            {
                                isInternTable = false;
                                break;
                            }
                        }
                    }
                }
                // Add would throw on a duplicate key, but the TryGetValue check at the top returns
                // early for ids already stored.
                this.internedStates.Add(instanceId, isInternTable);
            }
            return isInternTable;
        }
    }
}
