using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Writes a session file: a zip archive of the session's parts, named as in a live session
    /// (index.xml with the session flags, snapshot headers, filters and ignored issues,
    /// metadata.bin with the types, callstacks.bin with the modules and functions of the
    /// instances' allocation call stacks (only when an instance has one), and per snapshot process
    /// "snapshot_{n}\process_{p}\" with snapshotdata.bin (the instances), rootsandreferences.bin
    /// (the roots), instancedata.bin (the field values, only when the snapshot is saved with its
    /// instance data) and instancecallstacks.bin (the call tree of the instances' call stacks and
    /// each instance's call stack, only when an instance has one)). The filters and ignored issues
    /// are written as the project file writes them (FilterDefinitions, and the ignored issues'
    /// own XML). SessionFileReader reads it back.
    /// </summary>
    internal class SessionFileWriter
    {
        /// <summary>
        /// These entry names are the names SessionFileReader looks up; renaming one makes files
        /// written before the rename unreadable.
        /// </summary>
        internal const string IndexPath = "index.xml";
        internal const string MetadataPath = "metadata.bin";
        internal const string SnapshotDataPath = "snapshotdata.bin";
        internal const string RootsAndReferencesPath = "rootsandreferences.bin";
        internal const string InstanceDataPath = "instancedata.bin";
        internal const string CallStacksPath = "callstacks.bin";
        internal const string InstanceCallStacksPath = "instancecallstacks.bin";

        // Tags of the stored field values (see InstanceSnapshot.SetFieldValues).
        internal const byte NullValue = 0, InstanceIdValue = 1, StructValue = 2, StringValue = 3, BooleanValue = 4,
            CharValue = 5, SByteValue = 6, ByteValue = 7, Int16Value = 8, UInt16Value = 9, Int32Value = 10,
            UInt32Value = 11, Int64Value = 12, UInt64Value = 13, SingleValue = 14, DoubleValue = 15, DecimalValue = 16,
            IntPtrValue = 17, UIntPtrValue = 18;

        // Tags of the stored root referrers.
        internal const byte StaticFieldRoot = 1, GCHandleRoot = 2;

        // Kinds of the stored modules and call stack functions.
        internal const byte OtherModule = 0, ManagedModuleKind = 1, UnmanagedModuleKind = 2;
        /// <summary>
        /// The tag and kind values above are stored in the files; changing a value changes the
        /// meaning of data already saved.
        /// </summary>
        internal const byte ManagedMethodKind = 1, SpecialFunctionKind = 2, NativeFunctionKind = 3, TypeFunctionKind = 4, ModuleFunctionKind = 5;

        /// <summary>
        /// Built once and shared by every write.
        /// </summary>
        internal static readonly XmlSerializer FiltersSerializer = new XmlSerializer(typeof(GaltaVan.NetMemProfiler.Core.Serialization.FilterDefinitions));
        internal static readonly XmlSerializer IgnoredIssuesSerializer = new XmlSerializer(typeof(IgnoredIssuesCollection));

        private readonly List<ManagedRuntime> runtimes = new List<ManagedRuntime>();
        private readonly List<ManagedAssembly> assemblies = new List<ManagedAssembly>();
        private readonly List<ManagedType> managedTypes = new List<ManagedType>();
        private readonly List<RuntimeType> runtimeTypes = new List<RuntimeType>();
        private readonly List<TypeField> fields = new List<TypeField>();
        private readonly List<ModuleBase> modules = new List<ModuleBase>();
        private readonly List<FunctionBase> functions = new List<FunctionBase>();
        /// <summary>
        /// Holds runtimes, assemblies, managed types, runtime types, fields, modules and functions
        /// together. Each value is the item's position in the list of its own kind. It is -1 while
        /// the item's dependencies are still being added, and that -1 also stops endless recursion
        /// through cyclic references.
        /// </summary>
        private readonly Dictionary<object, int> indices = new Dictionary<object, int>();

        /// <summary>
        /// Writes the snapshots of session to fileName: the selected ones under their selected
        /// names and comments, or all of them, with their instance data, when selections is null.
        /// </summary>
        internal static void Write(ProfilerSession session, string fileName, SnapShotSaveSelection[] selections, OpInfoToken opInfo)
        {
            // A null selection saves every snapshot under its current name and comment, with its
            // instance data.
            if (selections == null)
            {
                selections = session.SessionFile.GetSnapshotHeaders()
                    .Select(h => new SnapShotSaveSelection(h, h.Name, h.Comment, true))
                    .ToArray();
            }

            // One writer collects the metadata of every selected snapshot before any entry is
            // written. metadata.bin and callstacks.bin come before the snapshot parts, and the
            // snapshot records refer to their items by these shared indices.
            var writer = new SessionFileWriter();
            foreach (SnapShotSaveSelection selection in selections)
            {
                foreach (ProcessSnapshotHeader process in selection.SnapshotHeader.Processes)
                    writer.AddTypes(process.Instances);
            }

            // File.Create replaces an existing file. In Create mode the archive allows only one
            // open entry at a time, so each entry is written and closed before the next one is
            // created.
            using (var archive = new ZipArchive(File.Create(fileName), ZipArchiveMode.Create))
            {
                WriteEntry(archive, IndexPath, stream => GetIndex(session, selections).Save(stream));
                WriteEntry(archive, MetadataPath, stream => writer.WriteMetadata(stream));
                // The function list is empty when no instance has a call stack, or when none of
                // its frames has a function.
                if (writer.functions.Count > 0)
                    WriteEntry(archive, CallStacksPath, stream => writer.WriteFunctions(stream));
                foreach (SnapShotSaveSelection selection in selections)
                {
                    // Cancellation is checked only between snapshots. A request made while a
                    // snapshot is being written takes effect at the next snapshot.
                    opInfo.CheckCancelled();
                    foreach (ProcessSnapshotHeader process in selection.SnapshotHeader.Processes)
                    {
                        // Entry names contain backslashes, as GetSnapshotDir builds them.
                        string dir = GetSnapshotDir(selection.SnapshotHeader.SnapShotNumber, process.ProcessId);
                        InstanceSnapshot instances = process.Instances;
                        WriteEntry(archive, dir + SnapshotDataPath, stream => writer.WriteInstances(stream, instances));
                        WriteEntry(archive, dir + RootsAndReferencesPath, stream => writer.WriteRoots(stream, instances));
                        if (selection.IncludeInstanceData)
                            WriteEntry(archive, dir + InstanceDataPath, stream => writer.WriteFieldValues(stream, instances));
                        // This is the same test that AddCallStack relies on, so every function
                        // named in the entry was collected.
                        if (instances.Instances.Any(i => i.CallStack != null))
                            WriteEntry(archive, dir + InstanceCallStacksPath, stream => writer.WriteCallStacks(stream, instances));
                    }
                }
            }
        }

        /// <summary>
        /// The directory of a snapshot process's parts, e.g. "snapshot_3\process_2\".
        /// </summary>
        internal static string GetSnapshotDir(int snapshotNumber, SessionProcessId processId)
        {
            // With the invariant culture the numbers never get culture-specific digits or
            // separators. For example, snapshot 3 of process 2 gives "snapshot_3\process_2\".
            return string.Format(CultureInfo.InvariantCulture, "snapshot_{0}\\process_{1}\\", snapshotNumber, processId.ToValue());
        }

        private static void WriteEntry(ZipArchive archive, string path, Action<Stream> write)
        {
            // Disposing the entry stream finishes the entry. The BinaryWriters leave the stream
            // open so that this using closes it.
            using (Stream stream = archive.CreateEntry(path).Open())
                write(stream);
        }

        private static XDocument GetIndex(ProfilerSession session, SnapShotSaveSelection[] selections)
        {
            // XElement skips null content, so StartTime and Comment are left out when they have no
            // value. A null process or snapshot name is written as an empty string. Times are
            // stored as ticks, and enums as their int values.
            return new XDocument(new XElement("Session",
                new XAttribute("IsAttached", session.IsAttached),
                new XAttribute("InstanceTracking", (int)session.InstanceTracking),
                new XAttribute("TrackHeapUtilization", session.TrackHeapUtilization),
                new XAttribute("DisposeTrackerEnabled", session.DisposeTrackerEnabled),
                new XAttribute("ResourceTrackerEnabled", session.ResourceTrackerEnabled),
                new XAttribute("CollectRealTime", session.CollectRealTime),
                new XAttribute("InstanceAddressesIncluded", session.InstanceAddressesIncluded),
                new XAttribute("AppDomainThreadTracking", (int)session.AppDomainThreadTracking),
                session.SessionFile.SessionStartTime.HasValue ? new XAttribute("StartTime", session.SessionFile.SessionStartTime.Value.Ticks) : null,
                session.GetProfiledProcesses().Select(process => new XElement("ProcessHeader",
                    new XAttribute("Id", process.Id.ToValue()),
                    new XAttribute("Pid", process.Header.OsPid),
                    new XAttribute("Name", process.Header.ProcessName ?? string.Empty),
                    new XAttribute("Primary", process.Header.IsPrimaryProcess))),
                selections.Select(selection => new XElement("Snapshot",
                    new XAttribute("Number", selection.SnapshotHeader.SnapShotNumber),
                    new XAttribute("Name", selection.Name ?? string.Empty),
                    selection.Comment != null ? new XAttribute("Comment", selection.Comment) : null,
                    new XAttribute("SnapshotGC", (int)selection.SnapshotHeader.SnapshotGC),
                    new XAttribute("Time", selection.SnapshotHeader.SnapshotTime.Ticks),
                    selection.SnapshotHeader.Processes.Select(process => new XElement("Process",
                        new XAttribute("Id", process.ProcessId.ToValue()),
                        new XAttribute("AccumulatedRuntime", process.AccumulatedRuntime.Ticks),
                        new XAttribute("InstanceData", selection.IncludeInstanceData))))),
                ToElement(FiltersSerializer, new GaltaVan.NetMemProfiler.Core.Serialization.FilterDefinitions { Filters = session.Filters.ToArray<object>() }),
                ToElement(IgnoredIssuesSerializer, session.IgnoredIssues)));
        }

        private static XElement ToElement(XmlSerializer serializer, object value)
        {
            // The XmlWriter must be disposed before Root is read, so that everything it serialized
            // is in the document.
            var document = new XDocument();
            using (XmlWriter writer = document.CreateWriter())
                serializer.Serialize(writer, value);
            return document.Root;
        }

        private void AddTypes(InstanceSnapshot instances)
        {
            foreach (TypeInstance instance in instances.Instances)
            {
                this.AddType(instance.RuntimeType);
                this.AddCallStack(instance.CallStack);
                // Static-root fields are collected here because WriteRoots writes their indices.
                foreach (RootReferrer root in instances.GetRootReferrers(instance.InstanceId.ToValue()))
                {
                    if (root is StaticRootReferrer staticRoot)
                        this.AddField(staticRoot.Field);
                }
            }
        }

        /// <summary>
        /// Adds a type after its base type, its managed type and the types of its fields, so that
        /// the reader finds each type that a record names already read.
        /// </summary>
        private void AddType(RuntimeType type)
        {
            // A null base type ends the chain. A type already present, even one still marked -1,
            // is not added again.
            if (type == null || this.indices.ContainsKey(type))
                return;
            // The placeholder comes before the recursion so that a cycle back to this type stops
            // here.
            this.indices.Add(type, -1);
            this.AddType(type.BaseType);
            this.AddManagedType(type.ManagedType);
            if (!this.indices.ContainsKey(type.Runtime))
            {
                this.indices.Add(type.Runtime, this.runtimes.Count);
                this.runtimes.Add(type.Runtime);
            }
            // The index is assigned after the base type, managed type and runtime are in place, so
            // each of them gets a lower index. Fields are added afterwards, so a field whose type
            // is this type finds it already indexed.
            this.indices[type] = this.runtimeTypes.Count;
            this.runtimeTypes.Add(type);
            foreach (TypeField field in type.EnumFields())
                this.AddField(field);
        }

        /// <summary>
        /// Declaring types and assemblies come before the type, so the reader meets them first.
        /// </summary>
        private void AddManagedType(ManagedType type)
        {
            if (type == null || this.indices.ContainsKey(type))
                return;
            this.indices.Add(type, -1);
            this.AddManagedType(type.DeclaringType);
            this.AddAssembly(type.Assembly);
            this.indices[type] = this.managedTypes.Count;
            this.managedTypes.Add(type);
        }

        private void AddAssembly(ManagedAssembly assembly)
        {
            if (assembly != null && !this.indices.ContainsKey(assembly))
            {
                this.indices.Add(assembly, this.assemblies.Count);
                this.assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// Adds the functions of the frames of a call stack, with the types they name.
        /// </summary>
        private void AddCallStack(CallStack callStack)
        {
            // Instances without a call stack add nothing.
            if (callStack == null)
                return;
            foreach (KeyValuePair<CallStackId, CallTreeNode> node in GetCallTree(callStack))
                this.AddFunction(callStack.Process.GetFrame(node.Value.FrameIndex).Function);
        }

        /// <summary>
        /// The nodes of a call stack in its process's call tree, from the call stack's own up to
        /// the outermost frame.
        /// </summary>
        private static IEnumerable<KeyValuePair<CallStackId, CallTreeNode>> GetCallTree(CallStack callStack)
        {
            ProfiledProcess process = callStack.Process;
            for (CallStackId id = callStack.CallStackId; ; )
            {
                CallTreeNode node = process.GetCallTreeNode(id);
                // The node without a frame ends the walk and is never returned. Its id still
                // appears as the parent of the outermost frame's node.
                if (!node.HasFrame)
                    yield break;
                yield return new KeyValuePair<CallStackId, CallTreeNode>(id, node);
                id = node.ParentId;
            }
        }

        private void AddFunction(FunctionBase function)
        {
            if (function == null || this.indices.ContainsKey(function))
                return;
            // The module, and before it the module's assembly, get their indices before the
            // function.
            this.indices.Add(function, -1);
            if (function.Module != null && !this.indices.ContainsKey(function.Module))
            {
                this.AddAssembly((function.Module as ManagedModule)?.Assembly);
                this.indices.Add(function.Module, this.modules.Count);
                this.modules.Add(function.Module);
            }
            if (function is ManagedMethod method)
            {
                // The declaring type, parameter types and generic arguments are collected because
                // WriteFunctions writes their indices.
                this.AddManagedType(method.DeclaringType);
                foreach (ManagedParameter parameter in method.Parameters)
                    this.AddManagedType(parameter.ParameterType);
                foreach (ManagedType type in method.GenericTypeArguments)
                    this.AddManagedType(type);
            }
            else if (function is TypeFunction typeFunction)
                this.AddManagedType(typeFunction.Type);
            this.indices[function] = this.functions.Count;
            this.functions.Add(function);
        }

        private void AddField(TypeField field)
        {
            // The field must not be null, because a null dictionary key throws.
            if (this.indices.ContainsKey(field))
                return;
            // AddType of the declaring type enumerates its fields and so can reach this field
            // again. The placeholder keeps it from being added twice.
            this.indices.Add(field, -1);
            this.AddType(field.DeclaringType);
            this.AddType(field.FieldType);
            this.indices[field] = this.fields.Count;
            this.fields.Add(field);
        }

        private int IndexOf(object item)
        {
            // Null becomes -1. An item that was never collected throws KeyNotFoundException, so
            // everything written must have been reached from AddTypes.
            return item != null ? this.indices[item] : -1;
        }

        private void WriteMetadata(Stream stream)
        {
            // BinaryWriter writes ints little-endian and strings length-prefixed in UTF-8.
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // Each section is prefixed with its count. The sections are ordered so that a
                // record refers only to items in its own section with lower indices or to earlier
                // sections.
                writer.Write(this.runtimes.Count);
                foreach (ManagedRuntime runtime in this.runtimes)
                    writer.Write(runtime.Version.ToString());
                writer.Write(this.assemblies.Count);
                foreach (ManagedAssembly assembly in this.assemblies)
                    writer.Write(assembly.FullName);
                writer.Write(this.managedTypes.Count);
                foreach (ManagedType type in this.managedTypes)
                {
                    writer.Write(type.Id.ToUInt32());
                    writer.Write(type.Namespace ?? string.Empty);
                    writer.Write(type.Name ?? string.Empty);
                    writer.Write(type.IsPublic);
                    writer.Write((int)type.CorElementType);
                    writer.Write(type.IsResolved);
                    writer.Write(type.IsInterface);
                    writer.Write((int)type.SpecialType);
                    writer.Write(this.IndexOf(type.Assembly));
                    writer.Write(this.IndexOf(type.DeclaringType));
                }
                writer.Write(this.runtimeTypes.Count);
                foreach (RuntimeType type in this.runtimeTypes)
                {
                    writer.Write(this.IndexOf(type.Runtime));
                    writer.Write(type.Id.ToUInt32());
                    writer.Write(this.IndexOf(type.ManagedType));
                    writer.Write(this.IndexOf(type.BaseType));
                    writer.Write(type.TypeHandle);
                }
                writer.Write(this.fields.Count);
                foreach (TypeField field in this.fields)
                {
                    writer.Write(field.Id);
                    writer.Write(this.IndexOf(field.DeclaringType));
                    // True only when the declaring type enumerates the field, and false when the
                    // field has no declaring type.
                    writer.Write(field.DeclaringType != null && field.DeclaringType.EnumFields().Contains(field));
                    writer.Write(field.Name ?? string.Empty);
                    writer.Write((int)field.Attributes);
                    writer.Write(field.MetadataToken);
                    writer.Write((int)field.ElementType);
                    writer.Write(this.IndexOf(field.FieldType));
                    writer.Write(field.IsPseudoField);
                    writer.Write(field.IsWeakPseudoField);
                }
            }
        }

        private void WriteInstances(Stream stream, InstanceSnapshot instances)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // InstancesCount must equal the number of items in Instances, or the reader falls
                // out of step.
                writer.Write(instances.InstancesCount);
                foreach (TypeInstance instance in instances.Instances)
                {
                    writer.Write(instance.InstanceId.ToValue());
                    writer.Write(this.IndexOf(instance.RuntimeType));
                    writer.Write(instance.Size);
                    writer.Write((ushort)instance.State);
                    writer.Write(instance.AllocationGcCount);
                    writer.Write(instance.InstanceAddress);
                    writer.Write(instance.AppDomainId);
                    // References to unreachable instances are kept as well.
                    TypeInstanceId[] references = instance.GetReferences(ReferencesOption.IncludeUnreachable);
                    writer.Write(references.Length);
                    foreach (TypeInstanceId reference in references)
                        writer.Write(reference.ToValue());
                }
            }
        }

        private void WriteRoots(Stream stream, InstanceSnapshot instances)
        {
            // The roots are gathered first because their count is written before them.
            var roots = new List<KeyValuePair<TypeInstanceId, RootReferrer>>();
            foreach (TypeInstance instance in instances.Instances)
            {
                foreach (RootReferrer root in instances.GetRootReferrers(instance.InstanceId.ToValue()))
                    roots.Add(new KeyValuePair<TypeInstanceId, RootReferrer>(instance.InstanceId, root));
            }

            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(roots.Count);
                foreach (KeyValuePair<TypeInstanceId, RootReferrer> pair in roots)
                {
                    writer.Write(pair.Key.ToValue());
                    if (pair.Value is StaticRootReferrer staticRoot)
                    {
                        writer.Write(StaticFieldRoot);
                        writer.Write(this.IndexOf(staticRoot.Field));
                    }
                    else
                    {
                        // Any referrer that is not a static root is taken to be a GC handle root.
                        // Any other kind throws InvalidCastException.
                        var handleRoot = (GCHandleRootReferrer)pair.Value;
                        writer.Write(GCHandleRoot);
                        writer.Write((int)handleRoot.RootFlags);
                        writer.Write(handleRoot.GcHandleInstanceId.ToValue());
                    }
                }
            }
        }

        /// <summary>
        /// Writes the modules and the functions of the call stacks; their source information is not
        /// kept.
        /// </summary>
        private void WriteFunctions(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(this.modules.Count);
                foreach (ModuleBase module in this.modules)
                {
                    writer.Write(module is ManagedModule ? ManagedModuleKind : module is UnmanagedModule ? UnmanagedModuleKind : OtherModule);
                    writer.Write(module.Id);
                    // BinaryWriter throws on a null string, so this name, and the method and
                    // parameter names below, must be set.
                    writer.Write(module.FullyQualifiedName);
                    writer.Write(module.HasSource);
                    writer.Write(this.IndexOf((module as ManagedModule)?.Assembly));
                }
                writer.Write(this.functions.Count);
                foreach (FunctionBase function in this.functions)
                {
                    switch (function)
                    {
                        case ManagedMethod method:
                            WriteFunctionHeader(writer, ManagedMethodKind, function);
                            writer.Write(method.MethodToken);
                            writer.Write(this.IndexOf(method.DeclaringType));
                            writer.Write(method.Name);
                            writer.Write(method.IsExternallyVisible);
                            writer.Write(method.HasArgumentInfo);
                            writer.Write(method.Parameters.Count);
                            foreach (ManagedParameter parameter in method.Parameters)
                            {
                                writer.Write(parameter.Name);
                                writer.Write(this.IndexOf(parameter.ParameterType));
                            }
                            writer.Write(method.GenericTypeArguments.Count);
                            foreach (ManagedType type in method.GenericTypeArguments)
                                writer.Write(this.IndexOf(type));
                            break;
                        case SpecialFunction _:
                            WriteFunctionHeader(writer, SpecialFunctionKind, function);
                            break;
                        case NativeFunction native:
                            WriteFunctionHeader(writer, NativeFunctionKind, function);
                            writer.Write(native.Name ?? string.Empty);
                            NativeParameterInfo[] parameters = native.GetParameters();
                            writer.Write(parameters.Length);
                            foreach (NativeParameterInfo parameter in parameters)
                            {
                                writer.Write(parameter.Name ?? string.Empty);
                                writer.Write((int)parameter.ParameterType.BaseType);
                                writer.Write(parameter.StoreWithResource);
                            }
                            break;
                        case TypeFunction typeFunction:
                            WriteFunctionHeader(writer, TypeFunctionKind, function);
                            writer.Write(this.IndexOf(typeFunction.Type));
                            break;
                        case ModuleFunction _:
                            WriteFunctionHeader(writer, ModuleFunctionKind, function);
                            break;
                        default:
                            throw new NotSupportedException("A call stack function of type " + function.GetType() + " cannot be saved.");
                    }
                }
            }
        }

        /// <summary>
        /// Every function record starts with its kind, its id and its module index, or -1 when it
        /// has no module.
        /// </summary>
        private void WriteFunctionHeader(BinaryWriter writer, byte kind, FunctionBase function)
        {
            writer.Write(kind);
            writer.Write(function.Id);
            writer.Write(this.IndexOf(function.Module));
        }

        /// <summary>
        /// Writes the call tree nodes of the instances' call stacks (each node once), then the call
        /// stack of each instance that has one.
        /// </summary>
        private void WriteCallStacks(Stream stream, InstanceSnapshot instances)
        {
            var nodes = new Dictionary<CallStackId, KeyValuePair<ProfiledProcess, CallTreeNode>>();
            // The list is kept so that both loops below cover the same instances in the same
            // order.
            var stacks = instances.Instances.Where(i => i.CallStack != null).ToList();
            foreach (TypeInstance instance in stacks)
            {
                foreach (KeyValuePair<CallStackId, CallTreeNode> node in GetCallTree(instance.CallStack))
                {
                    // A known node already had all of its ancestors added when it was first
                    // reached, so the walk can stop here. This writes each node once. For example,
                    // two stacks that share their outer frames store those frames only once.
                    if (nodes.ContainsKey(node.Key))
                        break;
                    nodes.Add(node.Key, new KeyValuePair<ProfiledProcess, CallTreeNode>(instance.CallStack.Process, node.Value));
                }
            }

            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(nodes.Count);
                foreach (KeyValuePair<CallStackId, KeyValuePair<ProfiledProcess, CallTreeNode>> node in nodes)
                {
                    ProfiledProcess process = node.Value.Key;
                    CallStackFrame frame = process.GetFrame(node.Value.Value.FrameIndex);
                    writer.Write(node.Key.Value);
                    writer.Write(this.IndexOf(frame.Function));
                    writer.Write(frame.LineNumber);
                    // For the outermost frame the parent is the frameless node, which is not
                    // written as a record.
                    writer.Write(node.Value.Value.ParentId.Value);
                    writer.Write((byte)process.GetCallContext(node.Key));
                }
                writer.Write(stacks.Count);
                foreach (TypeInstance instance in stacks)
                {
                    writer.Write(instance.InstanceId.ToValue());
                    writer.Write(instance.CallStack.CallStackId.Value);
                }
            }
        }

        private void WriteFieldValues(Stream stream, InstanceSnapshot instances)
        {
            // Only instances with stored field values are written. The rest are left out, not
            // written as empty.
            var stored = instances.Instances.Where(i => instances.GetFieldValues(i.InstanceId) != null).ToList();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(stored.Count);
                foreach (TypeInstance instance in stored)
                {
                    writer.Write(instance.InstanceId.ToValue());
                    WriteValues(writer, instances.GetFieldValues(instance.InstanceId));
                }
            }
        }

        private static void WriteValues(BinaryWriter writer, object[] values)
        {
            writer.Write(values.Length);
            foreach (object value in values)
                WriteValue(writer, value);
        }

        private static void WriteValue(BinaryWriter writer, object value)
        {
            switch (value)
            {
                case null: writer.Write(NullValue); break;
                case TypeInstanceId id: writer.Write(InstanceIdValue); writer.Write(id.ToValue()); break;
                // A struct's field values are written recursively as a nested list.
                case object[] values: writer.Write(StructValue); WriteValues(writer, values); break;
                case string s: writer.Write(StringValue); writer.Write(s); break;
                case bool b: writer.Write(BooleanValue); writer.Write(b); break;
                // A char is stored as its UTF-16 code unit.
                case char c: writer.Write(CharValue); writer.Write((ushort)c); break;
                case sbyte sb: writer.Write(SByteValue); writer.Write(sb); break;
                case byte by: writer.Write(ByteValue); writer.Write(by); break;
                case short i16: writer.Write(Int16Value); writer.Write(i16); break;
                case ushort u16: writer.Write(UInt16Value); writer.Write(u16); break;
                case int i32: writer.Write(Int32Value); writer.Write(i32); break;
                case uint u32: writer.Write(UInt32Value); writer.Write(u32); break;
                case long i64: writer.Write(Int64Value); writer.Write(i64); break;
                case ulong u64: writer.Write(UInt64Value); writer.Write(u64); break;
                case float f: writer.Write(SingleValue); writer.Write(f); break;
                case double d: writer.Write(DoubleValue); writer.Write(d); break;
                case decimal m: writer.Write(DecimalValue); writer.Write(m); break;
                // Pointers are widened to 64 bits, so the record has the same size whatever the
                // process's bitness.
                case IntPtr p: writer.Write(IntPtrValue); writer.Write(p.ToInt64()); break;
                case UIntPtr up: writer.Write(UIntPtrValue); writer.Write(up.ToUInt64()); break;
                default: throw new NotSupportedException("A field value of type " + value.GetType() + " cannot be saved.");
            }
        }
    }
}
