using System;
using System.Collections.Generic;
using System.Reflection;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Base of the analysers that <see cref="ComparisonAnalyser"/> runs. An analyser registers the
    /// types whose instances it needs from <see cref="Initialize()"/>, gets them after the instance
    /// scan through <see cref="GetInstances"/>, and reports issues from <see cref="Analyse"/>.
    /// Analysers with a higher priority run first.
    /// </summary>
    internal abstract class IssueAnalyser : IDisposable
    {
        private readonly string description;

        private readonly int priority;

        private ComparisonAnalyser analyser;

        private OpInfoToken opToken;

        private bool isResumed;

        protected IssueAnalyser(string description)
            : this(description, 0)
        {
        }

        protected IssueAnalyser(string description, int priority)
        {
            this.description = description;
            this.priority = priority;
        }

        internal string Description
        {
            get { return this.description; }
        }

        internal int Priority
        {
            get { return this.priority; }
        }

        /// <summary>
        /// An analyser that can resume is run again after it has finished on the process, continuing
        /// from its saved state; others are skipped once finished.
        /// </summary>
        public virtual bool CanResume
        {
            get { return false; }
        }

        protected bool IsResumed
        {
            get { return this.isResumed; }
        }

        internal ComparisonAnalyser Analyser
        {
            get { return this.analyser; }
        }

        internal ProfilerComparison Comparison
        {
            get { return this.analyser.Comparison; }
        }

        internal ProfilerSession Session
        {
            get { return this.analyser.Comparison.PrimarySession; }
        }

        internal ProfiledProcess Process
        {
            get { return this.analyser.Comparison.PrimaryProcess; }
        }

        internal AnalysisResult Result
        {
            get { return this.analyser.Results; }
        }

        internal AnalysisSettings Settings
        {
            get { return this.analyser.Settings; }
        }

        /// <summary>
        /// The progress of this analyser's step, or of the whole analysis before the step starts.
        /// </summary>
        internal OpInfoToken OpToken
        {
            get { return this.opToken ?? this.analyser.ProgressToken; }
            set { this.opToken = value; }
        }

        /// <summary>
        /// Returns false when the analyser need not run: it has already finished on the primary
        /// process and cannot resume.
        /// </summary>
        internal bool Initialize(ComparisonAnalyser analyser, bool isFinished)
        {
            if (analyser == null)
                throw new ArgumentNullException("analyser");

            if (isFinished && !this.CanResume)
                return false;

            this.analyser = analyser;
            this.isResumed = isFinished;
            this.Initialize();
            return true;
        }

        /// <summary>
        /// Registers the instance types the analyser needs; called before the instance scan.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        public abstract void Analyse();

        public virtual void Dispose()
        {
        }

        protected void CheckCancelled()
        {
            this.analyser.CheckCancelled();
        }

        protected void SetStatusText(string text, bool forceNotify)
        {
            this.OpToken.SetText(text);
            this.analyser.OnProgress(forceNotify);
        }

        protected OpInfoToken CreateOp(string opName, bool allowCancel)
        {
            return this.OpToken.StartChildOp(opName, allowCancel);
        }

        #region Instance registration

        protected void RegisterInstancesTypes(object key, ICollection<RuntimeType> types, bool includeSubclasses)
        {
            this.analyser.RegisterFilter(key, types, includeSubclasses);
        }

        protected void RegisterInstancesTypes(object key, MatchedType type, bool includeSubclasses)
        {
            if (type != null)
                this.analyser.RegisterFilter(key, type.RuntimeTypes, includeSubclasses);
        }

        protected void RegisterInstancesType(object key, Type systemType, bool includeSubclasses)
        {
            this.analyser.RegisterFilter(key, this.FindSystemTypes(systemType), includeSubclasses);
        }

        /// <summary>
        /// The instances of the types registered under <paramref name="key"/>; empty when none were
        /// registered.
        /// </summary>
        protected ICollection<TypeInstanceId> GetInstances(object key)
        {
            return this.analyser.GetFilterResult(key);
        }

        #endregion

        #region Type lookup

        /// <summary>
        /// The runtime types of the process matching an assembly qualified name such as
        /// "System.WeakReference, mscorlib"; a generic definition ("System.WeakReference`1")
        /// matches all its instantiations.
        /// </summary>
        protected RuntimeType[] FindSystemTypes(string assemblyQualifiedName)
        {
            string typeName = assemblyQualifiedName;
            string assemblyName = null;
            int comma = assemblyQualifiedName.IndexOf(',');
            if (comma >= 0)
            {
                typeName = assemblyQualifiedName.Substring(0, comma).Trim();
                assemblyName = assemblyQualifiedName.Substring(comma + 1).Trim();
            }

            return this.Process.GetRuntimeTypes(type => IsTypeMatch(type, typeName, assemblyName));
        }

        protected RuntimeType[] FindSystemTypes(Type systemType)
        {
            return this.FindSystemTypes(systemType.FullName + ", " + systemType.Assembly.GetName().Name);
        }

        protected RuntimeType[] RetrieveRuntimeTypes(string assemblyQualifiedName)
        {
            return this.FindSystemTypes(assemblyQualifiedName);
        }

        /// <summary>
        /// The type matching <paramref name="assemblyQualifiedName"/> and its subclasses, or null when
        /// the process has no such type.
        /// </summary>
        protected MatchedType MatchType(string assemblyQualifiedName)
        {
            RuntimeType[] types = this.FindSystemTypes(assemblyQualifiedName);
            return types.Length > 0 ? new MatchedType(types) : null;
        }

        protected MatchedType MatchType(Type systemType)
        {
            return this.MatchType(systemType.FullName + ", " + systemType.Assembly.GetName().Name);
        }

        protected MatchedType RetrieveMatchedType(string assemblyQualifiedName)
        {
            return this.MatchType(assemblyQualifiedName);
        }

        private static bool IsTypeMatch(RuntimeType type, string typeName, string assemblyName)
        {
            string fullName = type.FullName;
            if (fullName == null)
                return false;

            bool nameMatch = string.Equals(fullName, typeName, StringComparison.Ordinal);
            if (!nameMatch && typeName.IndexOf('`') > 0)
            {
                // Instantiations of a generic definition carry their type arguments after the name.
                nameMatch = fullName.StartsWith(typeName, StringComparison.Ordinal) &&
                    fullName.Length > typeName.Length &&
                    (fullName[typeName.Length] == '[' || fullName[typeName.Length] == '<');
            }

            if (!nameMatch)
                return false;

            if (assemblyName == null)
                return true;

            ManagedAssembly assembly = type.Assembly;
            if (assembly == null)
                return false;

            // The core library is matched whatever its name in the profiled runtime.
            if (assembly.IsMsCorLib && string.Equals(assemblyName, "mscorlib", StringComparison.OrdinalIgnoreCase))
                return true;

            return assembly.AssemblyName != null &&
                string.Equals(assembly.AssemblyName.Name, assemblyName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The instance field <paramref name="name"/> of the first matched type that has it, declared
        /// by the type or one of its base types; null when the type or the field is not there.
        /// </summary>
        protected MatchedField GetField(MatchedType type, string name)
        {
            if (type == null)
                return null;

            foreach (RuntimeType runtimeType in type.RuntimeTypes)
            {
                for (RuntimeType t = runtimeType; t != null; t = t.BaseType)
                {
                    TypeField field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null)
                        return new MatchedField(t, field);
                }
            }
            return null;
        }

        /// <summary>
        /// The first instance field of the matched type (declared by it or a base type) that
        /// <paramref name="match"/> accepts; null when there is none.
        /// </summary>
        protected MatchedField GetField(MatchedType type, Predicate<StructuredField> match)
        {
            if (type == null)
                return null;

            foreach (RuntimeType runtimeType in type.RuntimeTypes)
            {
                for (RuntimeType t = runtimeType; t != null; t = t.BaseType)
                {
                    foreach (TypeField field in t.GetInstanceFields())
                    {
                        if (field.FieldType != null && match(new StructuredField(field, null)))
                            return new MatchedField(t, field);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The first instance field of <paramref name="type"/> whose declared type is
        /// <paramref name="fieldType"/> or derives from it.
        /// </summary>
        protected MatchedField GetField(MatchedType type, MatchedType fieldType)
        {
            if (fieldType == null)
                return null;
            return this.GetField(type, f => fieldType.IsMatch(f.Field.FieldType));
        }

        protected MatchedField GetField(Type type, Type fieldType)
        {
            return this.GetField(this.MatchType(type), this.MatchType(fieldType));
        }

        /// <summary>
        /// The instance that the reference <paramref name="field"/> of an instance points at, read from
        /// the instance data of the primary snapshot; Empty when the instance, its data or the field is
        /// missing, so that lookups can be chained.
        /// </summary>
        protected TypeInstanceId GetReferencedInstance(TypeInstanceId instanceId, MatchedField field)
        {
            if (field != null)
            {
                TypeInstance instance = this.Comparison.PrimarySnapshot.Instances.GetTypeInstance(instanceId);
                foreach (RetrievedFieldData data in new InstanceDataRetriever(this.Comparison).GetFields(instance?.RuntimeType, instanceId, int.MaxValue))
                {
                    if (data.Field == field.Field)
                        return data.InstanceId;
                }
            }
            return TypeInstanceId.Empty;
        }

        /// <summary>
        /// The instance that the reference field <paramref name="fieldName"/> of an instance (declared
        /// by its type or a base type) points at; Empty when the instance, its data or the field is missing.
        /// </summary>
        protected TypeInstanceId GetReferencedInstance(TypeInstanceId instanceId, string fieldName)
        {
            TypeInstance instance = this.Comparison.PrimarySnapshot.Instances.GetTypeInstance(instanceId);
            foreach (RetrievedFieldData data in new InstanceDataRetriever(this.Comparison).GetFields(instance?.RuntimeType, instanceId, int.MaxValue))
            {
                if (data.Field.Name == fieldName)
                    return data.InstanceId;
            }
            return TypeInstanceId.Empty;
        }

        /// <summary>
        /// Reads the instances that each of <paramref name="fields"/> points at into the same slot of
        /// <paramref name="referencedIds"/> (Empty where missing); false when the snapshot holds no
        /// instance data for the instance.
        /// </summary>
        protected bool GetReferencedInstances(TypeInstanceId instanceId, MatchedField[] fields, TypeInstanceId[] referencedIds)
        {
            if (this.Comparison.PrimarySnapshot.Instances.GetFieldValues(instanceId) == null)
                return false;

            for (int i = 0; i < fields.Length; i++)
                referencedIds[i] = this.GetReferencedInstance(instanceId, fields[i]);
            return true;
        }

        #endregion

        #region Issues

        protected bool IsIssueIgnored(AnalysisIssueId issueId)
        {
            return this.IsIssueIgnored(issueId, null);
        }

        /// <summary>
        /// True when the issue is ignored for <paramref name="scope"/> (or for all instances when
        /// null), so that the analyser can skip the work of finding it.
        /// </summary>
        protected bool IsIssueIgnored(AnalysisIssueId issueId, object scope)
        {
            return this.Result.IsIssueIgnored(issueId, scope);
        }

        /// <summary>
        /// Adds an instance issue; false when it was not added (ignored, or the result is full).
        /// </summary>
        protected bool AddInstanceIssue(AnalysisIssueId issueId, TypeInstanceId instanceId, params IssueLink[] links)
        {
            return this.Result.AddInstanceIssue(issueId, instanceId, links);
        }

        /// <summary>
        /// Adds a type issue, counted once for the type; false when it is ignored for the type.
        /// </summary>
        protected bool AddTypeIssue(AnalysisIssueId issueId, ManagedType type, CombinedIssueSource issueSource, params IssueLink[] links)
        {
            return this.Result.AddIssue(issueId, type, issueSource, links, 1, null);
        }

        #endregion

        #region Instances

        protected InstanceSet CreateInstanceSet()
        {
            return this.Comparison.CreateInstanceSet();
        }

        protected InstanceSet CreateInstanceSet(IEnumerable<TypeInstanceId> instanceIds)
        {
            return this.Comparison.CreateInstanceSet(instanceIds);
        }

        protected TypeInstanceAccessor GetTypeInstanceAccessor(TypeInstanceId instanceId)
        {
            return this.Comparison.GetTypeInstanceAccessor(instanceId);
        }

        #endregion
    }
}
