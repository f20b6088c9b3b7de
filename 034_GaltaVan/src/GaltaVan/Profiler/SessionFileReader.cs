using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Reads a session file written by SessionFileWriter into a session that holds its snapshots:
    /// each snapshot process's instances, roots and (when saved) field values and call stacks are
    /// read into its InstanceSnapshot, the call stacks' frames into the process's call tree; the
    /// session's filters and ignored issues are read back with them.
    /// </summary>
    internal class SessionFileReader
    {
        private readonly List<ManagedRuntime> runtimes = new List<ManagedRuntime>();
        private readonly List<ManagedAssembly> assemblies = new List<ManagedAssembly>();
        private readonly List<ManagedType> managedTypes = new List<ManagedType>();
        private readonly List<RuntimeType> runtimeTypes = new List<RuntimeType>();
        private readonly List<TypeField> fields = new List<TypeField>();
        private readonly List<ModuleBase> modules = new List<ModuleBase>();
        private readonly List<FunctionBase> functions = new List<FunctionBase>();
        private readonly Dictionary<ProfiledProcess, Dictionary<uint, CallStack>> callStacks = new Dictionary<ProfiledProcess, Dictionary<uint, CallStack>>();

        /// <summary>
        /// Reads the session kept in sessionFile.
        /// </summary>
        /// <exception cref="ProfilerException">The file is no session file, or it is damaged.</exception>
        internal static ProfilerSession Read(SessionFileHeader sessionFile)
        {
            return Read(sessionFile, true);
        }

        /// <summary>
        /// Reads only the index of sessionFile: its processes and snapshot headers, with no instances.
        /// </summary>
        internal static ProfilerSession ReadHeaders(SessionFileHeader sessionFile)
        {
            return Read(sessionFile, false);
        }

        private static ProfilerSession Read(SessionFileHeader sessionFile, bool withInstances)
        {
            try
            {
                using (var archive = new ZipArchive(File.OpenRead(sessionFile.FilePath), ZipArchiveMode.Read))
                {
                    var reader = new SessionFileReader();
                    XElement index;
                    using (Stream stream = OpenEntry(archive, SessionFileWriter.IndexPath))
                        index = XDocument.Load(stream).Root;
                    if (withInstances)
                    {
                        using (Stream stream = OpenEntry(archive, SessionFileWriter.MetadataPath))
                            reader.ReadMetadata(stream);
                    }

                    var session = new StoredSession(sessionFile, index);
                    if (withInstances && archive.GetEntry(SessionFileWriter.CallStacksPath) != null)
                    {
                        using (Stream stream = OpenEntry(archive, SessionFileWriter.CallStacksPath))
                            reader.ReadFunctions(stream);
                    }
                    foreach (XElement snapshotElement in index.Elements("Snapshot"))
                    {
                        int number = (int)snapshotElement.Attribute("Number");
                        var snapshot = new SnapshotHeader(session, number, (string)snapshotElement.Attribute("Name"),
                            (SnapshotCollection)(int)snapshotElement.Attribute("SnapshotGC"));
                        snapshot.Comment = (string)snapshotElement.Attribute("Comment");
                        snapshot.SnapshotTime = new DateTime((long)snapshotElement.Attribute("Time"));
                        foreach (XElement processElement in snapshotElement.Elements("Process"))
                        {
                            var processId = new SessionProcessId((int)processElement.Attribute("Id"));
                            string dir = SessionFileWriter.GetSnapshotDir(number, processId);
                            var instances = new InstanceSnapshot();
                            if (withInstances)
                            {
                                Dictionary<uint, CallStack> instanceCallStacks = null;
                                if (archive.GetEntry(dir + SessionFileWriter.InstanceCallStacksPath) != null)
                                {
                                    using (Stream stream = OpenEntry(archive, dir + SessionFileWriter.InstanceCallStacksPath))
                                        instanceCallStacks = reader.ReadCallStacks(stream, session.GetProcess(processId));
                                }
                                using (Stream stream = OpenEntry(archive, dir + SessionFileWriter.SnapshotDataPath))
                                    reader.ReadInstances(stream, instances, instanceCallStacks);
                                using (Stream stream = OpenEntry(archive, dir + SessionFileWriter.RootsAndReferencesPath))
                                    reader.ReadRoots(stream, instances);
                                if ((bool)processElement.Attribute("InstanceData"))
                                {
                                    using (Stream stream = OpenEntry(archive, dir + SessionFileWriter.InstanceDataPath))
                                        ReadFieldValues(stream, instances);
                                }
                                AddTypes(session.GetProcess(processId), instances);
                            }
                            snapshot.AddProcess(processId, instances).AccumulatedRuntime =
                                new TimeSpan((long)processElement.Attribute("AccumulatedRuntime"));
                        }
                        session.SessionFile.AddSnapshot(snapshot);
                    }
                    session.ClearModified();
                    return session;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is XmlException
                || ex is FormatException || ex is ArgumentException || ex is InvalidCastException)
            {
                throw new ProfilerException("The session file '" + sessionFile.FilePath + "' cannot be read.");
            }
        }

        /// <summary>
        /// Puts the types of a process's instances, with their base types, in the process's type
        /// list, where the analysers look for types.
        /// </summary>
        internal static void AddTypes(ProfiledProcess process, InstanceSnapshot instances)
        {
            foreach (TypeInstance instance in instances.Instances)
            {
                for (RuntimeType type = instance.RuntimeType; type != null; type = type.BaseType)
                    process.AddManagedType(type.ManagedType);
            }
        }

        private static Stream OpenEntry(ZipArchive archive, string path)
        {
            ZipArchiveEntry entry = archive.GetEntry(path);
            if (entry == null)
                throw new InvalidDataException("The session file has no " + path + ".");
            return entry.Open();
        }

        private static BinaryReader CreateReader(Stream stream)
        {
            return new BinaryReader(stream, Encoding.UTF8, true);
        }

        private T Get<T>(List<T> items, int index) where T : class
        {
            return index >= 0 ? items[index] : null;
        }

        internal void ReadMetadata(Stream stream)
        {
            using (BinaryReader reader = CreateReader(stream))
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                    this.runtimes.Add(new ManagedRuntime(new Version(reader.ReadString())));
                for (int count = reader.ReadInt32(), i = 0; i < count; i++)
                    this.assemblies.Add(new ManagedAssembly(new AssemblyName(reader.ReadString()), i));
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var type = new StoredManagedType(new ManagedTypeId(reader.ReadUInt32()), reader.ReadString(), reader.ReadString(),
                        reader.ReadBoolean(), (CorElementType)reader.ReadInt32(), reader.ReadBoolean());
                    type.IsInterface = reader.ReadBoolean();
                    type.SpecialType = (SpecialType)reader.ReadInt32();
                    type.Assembly = this.Get(this.assemblies, reader.ReadInt32());
                    type.DeclaringType = this.Get(this.managedTypes, reader.ReadInt32());
                    this.managedTypes.Add(type);
                }
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    ManagedRuntime runtime = this.runtimes[reader.ReadInt32()];
                    var id = new RuntimeTypeId(reader.ReadUInt32());
                    ManagedType managedType = this.managedTypes[reader.ReadInt32()];
                    this.runtimeTypes.Add(new RuntimeType(runtime, id, managedType, this.Get(this.runtimeTypes, reader.ReadInt32())) { TypeHandle = reader.ReadUInt64() });
                }
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    uint id = reader.ReadUInt32();
                    RuntimeType declaringType = this.Get(this.runtimeTypes, reader.ReadInt32());
                    bool declared = reader.ReadBoolean();
                    var field = new TypeField(id, declaringType, reader.ReadString(), (FieldAttributes)reader.ReadInt32(), reader.ReadUInt32(),
                        (CorElementType)reader.ReadInt32(), this.Get(this.runtimeTypes, reader.ReadInt32()), reader.ReadBoolean(), reader.ReadBoolean());
                    if (declared)
                        declaringType.AddField(field);
                    this.fields.Add(field);
                }
            }
        }

        /// <summary>
        /// Reads the instances of a snapshot process; instanceCallStacks (null when none were saved)
        /// gives the call stack of each instance id that has one.
        /// </summary>
        internal void ReadInstances(Stream stream, InstanceSnapshot instances, IDictionary<uint, CallStack> instanceCallStacks = null)
        {
            using (BinaryReader reader = CreateReader(stream))
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var id = new TypeInstanceId(reader.ReadUInt32());
                    RuntimeType type = this.runtimeTypes[reader.ReadInt32()];
                    long size = reader.ReadInt64();
                    var state = (InstanceState)reader.ReadUInt16();
                    int allocationGcCount = reader.ReadInt32();
                    ulong address = reader.ReadUInt64();
                    uint appDomainId = reader.ReadUInt32();
                    var references = new TypeInstanceId[reader.ReadInt32()];
                    for (int i = 0; i < references.Length; i++)
                        references[i] = new TypeInstanceId(reader.ReadUInt32());
                    CallStack callStack = null;
                    instanceCallStacks?.TryGetValue(id.ToValue(), out callStack);
                    TypeInstance instance = instances.AddInstance(id, type, size, state, callStack, allocationGcCount, references);
                    instance.InstanceAddress = address;
                    instance.AppDomainId = appDomainId;
                }
            }
        }

        /// <summary>
        /// Reads the modules and functions of the call stacks (see SessionFileWriter.WriteFunctions).
        /// </summary>
        internal void ReadFunctions(Stream stream)
        {
            using (BinaryReader reader = CreateReader(stream))
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    byte kind = reader.ReadByte();
                    uint id = reader.ReadUInt32();
                    string name = reader.ReadString();
                    bool hasSource = reader.ReadBoolean();
                    ManagedAssembly assembly = this.Get(this.assemblies, reader.ReadInt32());
                    ModuleBase module = kind == SessionFileWriter.ManagedModuleKind ? new ManagedModule(id, name, assembly)
                        : kind == SessionFileWriter.UnmanagedModuleKind ? new UnmanagedModule(id, name) : new ModuleBase(id, name);
                    module.HasSource = hasSource;
                    this.modules.Add(module);
                }
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    byte kind = reader.ReadByte();
                    uint id = reader.ReadUInt32();
                    ModuleBase module = this.Get(this.modules, reader.ReadInt32());
                    switch (kind)
                    {
                        case SessionFileWriter.ManagedMethodKind:
                            int token = reader.ReadInt32();
                            ManagedType declaringType = this.Get(this.managedTypes, reader.ReadInt32());
                            string name = reader.ReadString();
                            bool isExternallyVisible = reader.ReadBoolean();
                            bool hasArgumentInfo = reader.ReadBoolean();
                            var parameters = new ManagedParameter[reader.ReadInt32()];
                            for (int i = 0; i < parameters.Length; i++)
                                parameters[i] = new ManagedParameter(reader.ReadString(), this.Get(this.managedTypes, reader.ReadInt32()));
                            var genericArguments = new ManagedType[reader.ReadInt32()];
                            for (int i = 0; i < genericArguments.Length; i++)
                                genericArguments[i] = this.Get(this.managedTypes, reader.ReadInt32());
                            this.functions.Add(new ManagedMethod(id, module, token, declaringType, name,
                                hasArgumentInfo ? parameters : null, genericArguments, isExternallyVisible, null));
                            break;
                        case SessionFileWriter.SpecialFunctionKind:
                            this.functions.Add(new[] { SpecialFunction.SkippedFrames, SpecialFunction.TruncatedFunction, SpecialFunction.MergedFunction }.FirstOrDefault(f => f.Id == id)
                                ?? throw new InvalidDataException("Unknown special function " + id + "."));
                            break;
                        case SessionFileWriter.NativeFunctionKind:
                            string functionName = reader.ReadString();
                            var nativeParameters = new NativeParameterInfo[reader.ReadInt32()];
                            for (int i = 0; i < nativeParameters.Length; i++)
                                nativeParameters[i] = new NativeParameterInfo(reader.ReadString(), new NativeType((NativeBaseType)reader.ReadInt32()), reader.ReadBoolean());
                            this.functions.Add(new NativeFunction(id, (UnmanagedModule)module, functionName, nativeParameters));
                            break;
                        case SessionFileWriter.TypeFunctionKind:
                            this.functions.Add(new TypeFunction(id, module, this.Get(this.managedTypes, reader.ReadInt32())));
                            break;
                        case SessionFileWriter.ModuleFunctionKind:
                            this.functions.Add(new ModuleFunction(null, module, (int)id));
                            break;
                        default:
                            throw new InvalidDataException("Unknown call stack function kind " + kind + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Reads the call tree nodes of a snapshot process into the process's call tree (where it
        /// doesn't hold them yet) and returns the call stack of each instance id that has one.
        /// </summary>
        internal Dictionary<uint, CallStack> ReadCallStacks(Stream stream, ProfiledProcess process)
        {
            Dictionary<uint, CallStack> processCallStacks;
            if (!this.callStacks.TryGetValue(process, out processCallStacks))
                this.callStacks.Add(process, processCallStacks = new Dictionary<uint, CallStack>());

            var instanceCallStacks = new Dictionary<uint, CallStack>();
            using (BinaryReader reader = CreateReader(stream))
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var id = new CallStackId(reader.ReadUInt32());
                    var frame = new CallStackFrame(this.Get(this.functions, reader.ReadInt32()), reader.ReadInt32());
                    var parentId = new CallStackId(reader.ReadUInt32());
                    var callContext = (CallContext)reader.ReadByte();
                    if (!process.GetCallTreeNode(id).HasFrame)
                        process.AddCallStack(id, frame, parentId, callContext);
                }
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    uint instanceId = reader.ReadUInt32();
                    uint callStackId = reader.ReadUInt32();
                    CallStack callStack;
                    if (!processCallStacks.TryGetValue(callStackId, out callStack))
                    {
                        callStack = new CallStack(process);
                        callStack.SetCallStackId(new CallStackId(callStackId));
                        processCallStacks.Add(callStackId, callStack);
                    }
                    instanceCallStacks.Add(instanceId, callStack);
                }
            }
            return instanceCallStacks;
        }

        internal void ReadRoots(Stream stream, InstanceSnapshot instances)
        {
            using (BinaryReader reader = CreateReader(stream))
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var id = new TypeInstanceId(reader.ReadUInt32());
                    byte kind = reader.ReadByte();
                    if (kind == SessionFileWriter.StaticFieldRoot)
                        instances.AddRoot(id, new StaticRootReferrer(this.fields[reader.ReadInt32()], null));
                    else if (kind == SessionFileWriter.GCHandleRoot)
                    {
                        var flags = (RootFlags)reader.ReadInt32();
                        instances.AddRoot(id, new GCHandleRootReferrer(new TypeInstanceId(reader.ReadUInt32()), flags, null));
                    }
                    else
                        throw new InvalidDataException("Unknown root kind " + kind + ".");
                }
            }
        }

        internal static void ReadFieldValues(Stream stream, InstanceSnapshot instances)
        {
            using (BinaryReader reader = CreateReader(stream))
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var id = new TypeInstanceId(reader.ReadUInt32());
                    instances.SetFieldValues(id, ReadValues(reader));
                }
            }
        }

        private static object[] ReadValues(BinaryReader reader)
        {
            var values = new object[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadValue(reader);
            return values;
        }

        private static object ReadValue(BinaryReader reader)
        {
            byte tag = reader.ReadByte();
            switch (tag)
            {
                case SessionFileWriter.NullValue: return null;
                case SessionFileWriter.InstanceIdValue: return new TypeInstanceId(reader.ReadUInt32());
                case SessionFileWriter.StructValue: return ReadValues(reader);
                case SessionFileWriter.StringValue: return reader.ReadString();
                case SessionFileWriter.BooleanValue: return reader.ReadBoolean();
                case SessionFileWriter.CharValue: return (char)reader.ReadUInt16();
                case SessionFileWriter.SByteValue: return reader.ReadSByte();
                case SessionFileWriter.ByteValue: return reader.ReadByte();
                case SessionFileWriter.Int16Value: return reader.ReadInt16();
                case SessionFileWriter.UInt16Value: return reader.ReadUInt16();
                case SessionFileWriter.Int32Value: return reader.ReadInt32();
                case SessionFileWriter.UInt32Value: return reader.ReadUInt32();
                case SessionFileWriter.Int64Value: return reader.ReadInt64();
                case SessionFileWriter.UInt64Value: return reader.ReadUInt64();
                case SessionFileWriter.SingleValue: return reader.ReadSingle();
                case SessionFileWriter.DoubleValue: return reader.ReadDouble();
                case SessionFileWriter.DecimalValue: return reader.ReadDecimal();
                case SessionFileWriter.IntPtrValue: return new IntPtr(reader.ReadInt64());
                case SessionFileWriter.UIntPtrValue: return new UIntPtr(reader.ReadUInt64());
                default: throw new InvalidDataException("Unknown field value kind " + tag + ".");
            }
        }

        /// <summary>
        /// A managed type as stored in a session file.
        /// </summary>
        private sealed class StoredManagedType : ManagedType
        {
            internal StoredManagedType(ManagedTypeId id, string typeNamespace, string name, bool isPublic, CorElementType elementType, bool isResolved)
                : base(id, typeNamespace, name, isPublic, elementType, isResolved)
            {
            }
        }

        /// <summary>
        /// A session read from its session file, with the flags it was saved with.
        /// </summary>
        private sealed class StoredSession : ProfilerSession
        {
            private readonly List<ProfiledProcess> processes = new List<ProfiledProcess>();

            internal StoredSession(SessionFileHeader sessionFile, XElement index)
            {
                // A file written before the process headers were saved names its processes only
                // in its snapshots; the first of them is then the primary process.
                foreach (XElement header in index.Elements("ProcessHeader"))
                    this.AddProcess((int)header.Attribute("Id"), (int)header.Attribute("Pid"), (string)header.Attribute("Name"), (bool)header.Attribute("Primary"));
                foreach (XElement process in index.Elements("Snapshot").Elements("Process"))
                {
                    var processId = new SessionProcessId((int)process.Attribute("Id"));
                    if (this.GetProcess(processId) == null)
                        this.AddProcess(processId.ToValue(), 0, null, this.processes.Count == 0);
                }
                this.SessionFile.FileHeader = sessionFile;
                this.DisplayName = sessionFile.NameWithoutExtension;
                this.IsAttached = (bool)index.Attribute("IsAttached");
                this.InstanceTracking = (InstanceTracking)(int)index.Attribute("InstanceTracking");
                this.TrackHeapUtilization = (bool)index.Attribute("TrackHeapUtilization");
                this.DisposeTrackerEnabled = (bool)index.Attribute("DisposeTrackerEnabled");
                this.ResourceTrackerEnabled = (bool)index.Attribute("ResourceTrackerEnabled");
                this.CollectRealTime = (bool)index.Attribute("CollectRealTime");
                this.InstanceAddressesIncluded = (bool)index.Attribute("InstanceAddressesIncluded");
                this.AppDomainThreadTracking = (AppDomainThreadTracking)(int)index.Attribute("AppDomainThreadTracking");
                this.SessionFile.SessionStartTime = (long?)index.Attribute("StartTime") is long ticks ? new DateTime(ticks) : (DateTime?)null;
                // A file written before filters and ignored issues were saved holds neither.
                XElement filters = index.Elements().FirstOrDefault(e => e.Name.LocalName == "FilterDefinitions");
                if (filters != null)
                {
                    var data = (GaltaVan.NetMemProfiler.Core.Serialization.FilterDefinitions)SessionFileWriter.FiltersSerializer.Deserialize(filters.CreateReader());
                    foreach (TypeInstancesFilterDefinition filter in data.Filters.OfType<TypeInstancesFilterDefinition>())
                        this.Filters.Add(filter);
                }
                XElement ignoredIssues = index.Element("IgnoredIssues");
                if (ignoredIssues != null)
                {
                    foreach (IgnoredIssue issue in (IgnoredIssuesCollection)SessionFileWriter.IgnoredIssuesSerializer.Deserialize(ignoredIssues.CreateReader()))
                        this.IgnoredIssues.Add(issue);
                }
            }

            private void AddProcess(int processNo, int pid, string name, bool isPrimary)
            {
                var header = new GaltaVan.NetMemProfiler.Core.Serialization.ProcessHeader { ProcessNo = processNo, Pid = pid, ProcessName = name, IsPrimaryProcess = isPrimary };
                this.processes.Add(new ProfiledProcess(this, new ProcessHeader(header, false)));
            }

            public override ProfiledProcess PrimaryProcess
            {
                get { return this.processes.Find(p => p.Header.IsPrimaryProcess) ?? this.processes.FirstOrDefault(); }
            }

            public override ProfiledProcess GetProcess(SessionProcessId processId)
            {
                return this.processes.Find(p => p.Id.Equals(processId));
            }

            public override ProfiledProcess[] GetProfiledProcesses()
            {
                return this.processes.ToArray();
            }
        }
    }
}
