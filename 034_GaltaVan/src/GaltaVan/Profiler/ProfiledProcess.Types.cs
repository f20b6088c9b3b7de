using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The store of the process' managed types, by id. A type that the data readers meet before
    /// its metadata is added uninitialized (only its id known). The runtime types are those loaded
    /// from the stored managed types.
    /// </summary>
    public partial class ProfiledProcess
    {
        private readonly Dictionary<ManagedTypeId, ManagedType> managedTypes = new Dictionary<ManagedTypeId, ManagedType>();

        private TypeNameCache typeNameCache;

        /// <summary>
        /// The index of the process' types by name; one per process.
        /// </summary>
        public TypeNameCache GetTypeNameCache()
        {
            lock (this.managedTypes)
            {
                return this.typeNameCache ?? (this.typeNameCache = new TypeNameCache(this));
            }
        }

        /// <summary>
        /// The managed type of the given id; null when the process has no such type.
        /// </summary>
        public ManagedType GetManagedType(ManagedTypeId typeId)
        {
            lock (this.managedTypes)
            {
                ManagedType type;
                this.managedTypes.TryGetValue(typeId, out type);
                return type;
            }
        }

        /// <summary>
        /// Adds a type known only by its id (its names are not resolved); an id already stored
        /// gives the stored type.
        /// </summary>
        public ManagedType AddUnitializedManagedType(ManagedTypeId typeId)
        {
            lock (this.managedTypes)
            {
                ManagedType type;
                if (!this.managedTypes.TryGetValue(typeId, out type))
                {
                    type = new ManagedType(typeId);
                    this.managedTypes.Add(typeId, type);
                }
                return type;
            }
        }

        /// <summary>
        /// Adds a type read with its metadata (from a session file); an id already stored is kept.
        /// </summary>
        internal void AddManagedType(ManagedType type)
        {
            lock (this.managedTypes)
            {
                if (!this.managedTypes.ContainsKey(type.Id))
                    this.managedTypes.Add(type.Id, type);
            }
        }

        private readonly Dictionary<uint, ResourceDescriptor> processResourceDescriptors = new Dictionary<uint, ResourceDescriptor>();

        private readonly Dictionary<ManagedRuntime, Dictionary<uint, ResourceDescriptor>> resourceDescriptors =
            new Dictionary<ManagedRuntime, Dictionary<uint, ResourceDescriptor>>();

        /// <summary>
        /// The descriptor of a resource kind of a runtime; the same kind id of the same runtime
        /// always gives the same descriptor.
        /// </summary>
        internal ResourceDescriptor GetResourceDescriptor(ManagedRuntime runtime, uint kindId)
        {
            lock (this.resourceDescriptors)
            {
                Dictionary<uint, ResourceDescriptor> kinds;
                if (runtime == null)
                {
                    // Kinds of the whole process (no runtime) can't be keyed by their runtime.
                    kinds = this.processResourceDescriptors;
                }
                else if (!this.resourceDescriptors.TryGetValue(runtime, out kinds))
                {
                    kinds = new Dictionary<uint, ResourceDescriptor>();
                    this.resourceDescriptors.Add(runtime, kinds);
                }

                ResourceDescriptor descriptor;
                if (!kinds.TryGetValue(kindId, out descriptor))
                {
                    descriptor = new ResourceDescriptor(runtime, kindId);
                    kinds.Add(kindId, descriptor);
                }

                return descriptor;
            }
        }

        private readonly Dictionary<ManagedType, EnumValueCollection> enumValues = new Dictionary<ManagedType, EnumValueCollection>();

        /// <summary>
        /// The named values of an enum type; null when none are known for it.
        /// </summary>
        public EnumValueCollection GetEnumValues(ManagedType enumType)
        {
            lock (this.enumValues)
            {
                EnumValueCollection values;
                this.enumValues.TryGetValue(enumType, out values);
                return values;
            }
        }

        /// <summary>
        /// Stores the named values of an enum type, as read with its metadata.
        /// </summary>
        internal void SetEnumValues(ManagedType enumType, EnumValueCollection values)
        {
            lock (this.enumValues)
            {
                this.enumValues[enumType] = values;
            }
        }

        public ManagedType[] GetManagedTypes()
        {
            lock (this.managedTypes)
            {
                ManagedType[] types = new ManagedType[this.managedTypes.Count];
                this.managedTypes.Values.CopyTo(types, 0);
                return types;
            }
        }

        /// <summary>
        /// The assembly of the process' types with the given full name; null when none of them
        /// comes from such an assembly.
        /// </summary>
        public ManagedAssembly GetMatchingAssembly(string assemblyFullName)
        {
            foreach (ManagedType type in this.GetManagedTypes())
            {
                if (type.Assembly != null && type.Assembly.FullName == assemblyFullName)
                    return type.Assembly;
            }
            return null;
        }

        /// <summary>
        /// The runtime type of the given id; null when none of the process' types has loaded it.
        /// </summary>
        public RuntimeType GetRuntimeType(RuntimeTypeId typeId)
        {
            foreach (ManagedType type in this.GetManagedTypes())
            {
                foreach (RuntimeType runtimeType in type.RuntimeTypes)
                {
                    if (runtimeType.Id == typeId)
                        return runtimeType;
                }
            }
            return null;
        }

        /// <summary>
        /// The runtime type that a System.Type instance of the process's snapshots stands for: the
        /// one whose handle its m_handle field holds. Null when no snapshot holds the instance's
        /// field values or no runtime type has that handle.
        /// </summary>
        public RuntimeType GetRuntimeTypeFromTypeInstance(TypeInstanceId typeInstanceId)
        {
            foreach (SnapshotHeader snapshot in this.Session.SessionFile.GetSnapshotHeaders())
            {
                foreach (ProcessSnapshotHeader processSnapshot in snapshot.Processes)
                {
                    TypeInstance instance = processSnapshot.ProcessId.Equals(this.Id) ? processSnapshot.Instances.GetTypeInstance(typeInstanceId) : null;
                    object[] values = instance != null ? processSnapshot.Instances.GetFieldValues(typeInstanceId) : null;
                    if (values == null)
                        continue;

                    // The values are stored base type fields first.
                    var fields = new List<TypeField>();
                    for (RuntimeType t = instance.RuntimeType; t != null; t = t.BaseType)
                        fields.InsertRange(0, t.GetInstanceFields());
                    int index = fields.FindIndex(field => field.Name == "m_handle");
                    if (index < 0 || index >= values.Length || !(values[index] is IntPtr))
                        return null;

                    ulong handle = (ulong)((IntPtr)values[index]).ToInt64();
                    RuntimeType[] types = this.GetRuntimeTypes(type => type.TypeHandle == handle);
                    return handle != 0 && types.Length > 0 ? types[0] : null;
                }
            }
            return null;
        }

        /// <summary>
        /// The field of the given id (see TypeField.Id) of one of the process' runtime types, as a
        /// structured field; null when none of them declares it.
        /// </summary>
        public StructuredField GetInternalField(uint fieldId)
        {
            foreach (RuntimeType runtimeType in this.GetRuntimeTypes())
            {
                foreach (TypeField field in runtimeType.EnumFields())
                {
                    if (field.Id == fieldId)
                        return new StructuredField(field, null);
                }
            }
            return null;
        }

        /// <summary>
        /// The managed type of the runtime type of the given id; null when none of the process'
        /// types has loaded it.
        /// </summary>
        public ManagedType GetManagedType(RuntimeTypeId typeId)
        {
            RuntimeType runtimeType = this.GetRuntimeType(typeId);
            return runtimeType != null ? runtimeType.ManagedType : null;
        }

        public RuntimeType[] GetRuntimeTypes()
        {
            return this.GetRuntimeTypes((Predicate<RuntimeType>)null);
        }

        public RuntimeType[] GetRuntimeTypes(ManagedType type)
        {
            return type != null ? type.RuntimeTypes : new RuntimeType[0];
        }

        public RuntimeType[] GetRuntimeTypes(Predicate<RuntimeType> match)
        {
            List<RuntimeType> runtimeTypes = new List<RuntimeType>();
            foreach (ManagedType type in this.GetManagedTypes())
            {
                foreach (RuntimeType runtimeType in type.RuntimeTypes)
                {
                    if (match == null || match(runtimeType))
                        runtimeTypes.Add(runtimeType);
                }
            }
            return runtimeTypes.ToArray();
        }

        /// <summary>
        /// The runtime types of the process that derive from <paramref name="type"/> (directly or
        /// not), the type itself left out.
        /// </summary>
        public RuntimeType[] GetSubClasses(RuntimeType type)
        {
            return this.GetRuntimeTypes(t => t != type && type.IsAssignableFrom(t));
        }
    }
}
