// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree), its part in the profiler's own process: a heap shot of Mono's log profiler is written as the snapshot
// streams that the session reads, in the layout of the profiler's session files (GaltaVan's SessionFileWriter and
// SessionFileReader): with each snapshot the types (and call stack functions) that the process's earlier
// snapshots didn't hold, then the instances, the roots and the instances' allocation call stacks. An object keeps
// its instance id from one heap shot to the next as long as it keeps its address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.ProfilerAgent
{
	internal sealed class MonoSnapshotWriter
	{
		const int ModuleIndex = 0;

		readonly string runtimeVersion;
		readonly string moduleName;
		bool runtimeWritten;
		bool moduleWritten;
		readonly Dictionary<string, int> managedTypes = new Dictionary<string, int>();
		readonly Dictionary<string, int> runtimeTypes = new Dictionary<string, int>();
		readonly Dictionary<string, int> functions = new Dictionary<string, int>();
		readonly Dictionary<long, uint> instanceIds = new Dictionary<long, uint>();
		readonly Dictionary<KeyValuePair<uint, int>, uint> callStackNodes = new Dictionary<KeyValuePair<uint, int>, uint>();
		uint nextInstanceId = 1;
		uint nextCallStackId = 1;

		// What the next snapshot adds to the metadata and functions.
		readonly List<KeyValuePair<int, string>> newManagedTypes = new List<KeyValuePair<int, string>>();
		readonly List<KeyValuePair<int, int>> newRuntimeTypes = new List<KeyValuePair<int, int>>();
		readonly List<KeyValuePair<int, string>> newFunctions = new List<KeyValuePair<int, string>>();

		/// <param name="runtimeVersion">The runtime's version as a .NET version (e.g. "6.8.0.105").</param>
		/// <param name="moduleName">The module that the methods of the call stacks are told to be in.</param>
		public MonoSnapshotWriter(string runtimeVersion, string moduleName)
		{
			this.runtimeVersion = runtimeVersion;
			this.moduleName = moduleName;
		}

		/// <summary>
		/// The runtime moved objects (old and new address pairs, one batch as the log tells it): each keeps its
		/// instance id at its new address.
		/// </summary>
		public void ApplyMoves(long[] pairs)
		{
			var moved = new List<KeyValuePair<long, uint>>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				uint id;
				if (this.instanceIds.TryGetValue(pairs[i], out id))
				{
					this.instanceIds.Remove(pairs[i]);
					moved.Add(new KeyValuePair<long, uint>(pairs[i + 1], id));
				}
			}
			// No live object stays where one is moved to: an id found there is of one gone since the last shot.
			for (int i = 0; i + 1 < pairs.Length; i += 2)
				this.instanceIds.Remove(pairs[i + 1]);
			foreach (KeyValuePair<long, uint> pair in moved)
				this.instanceIds[pair.Key] = pair.Value;
		}

		/// <summary>
		/// The snapshot's own streams of a heap shot (its instances, roots and instance call stacks); the types and
		/// functions that they name are written with the next snapshot sent (Write). Heap shots are prepared in
		/// the order they were taken, after the moves before them.
		/// </summary>
		public IList<KeyValuePair<string, byte[]>> Prepare(MonoHeapShot shot, bool withCallStacks)
		{
			var instances = new List<KeyValuePair<uint, MonoHeapObject>>(shot.Objects.Count);
			var ids = new Dictionary<long, uint>(shot.Objects.Count);
			foreach (MonoHeapObject heapObject in shot.Objects)
			{
				uint id = this.GetInstanceId(heapObject.Address);
				if (!ids.ContainsKey(heapObject.Address))
				{
					ids.Add(heapObject.Address, id);
					instances.Add(new KeyValuePair<uint, MonoHeapObject>(id, heapObject));
				}
			}
			// Objects gone since the last heap shot give their addresses to new ones.
			foreach (long address in new List<long>(this.instanceIds.Keys))
			{
				if (!ids.ContainsKey(address))
					this.instanceIds.Remove(address);
			}

			var typeIndices = new int[instances.Count];
			for (int i = 0; i < instances.Count; i++)
				typeIndices[i] = this.GetRuntimeType(instances[i].Value.ClassName);

			var stacks = new List<KeyValuePair<uint, uint>>();
			var nodes = new List<KeyValuePair<uint, KeyValuePair<uint, int>>>();
			var nodesWritten = new HashSet<uint>();
			if (withCallStacks)
			{
				foreach (KeyValuePair<uint, MonoHeapObject> instance in instances)
				{
					IList<string> stack = instance.Value.AllocationStack;
					if (stack == null)
						continue;
					uint node = 0;
					// The call tree runs from the outermost frame; the log holds the innermost first.
					for (int i = stack.Count - 1; i >= 0; i--)
					{
						if (stack[i].StartsWith("(wrapper", StringComparison.Ordinal))
							continue;
						var key = new KeyValuePair<uint, int>(node, this.GetFunction(stack[i]));
						uint child;
						if (!this.callStackNodes.TryGetValue(key, out child))
						{
							child = this.nextCallStackId++;
							this.callStackNodes.Add(key, child);
						}
						if (nodesWritten.Add(child))
							nodes.Add(new KeyValuePair<uint, KeyValuePair<uint, int>>(child, key));
						node = child;
					}
					if (node != 0)
						stacks.Add(new KeyValuePair<uint, uint>(instance.Key, node));
				}
			}

			var streams = new List<KeyValuePair<string, byte[]>>();
			if (stacks.Count > 0)
				streams.Add(new KeyValuePair<string, byte[]>(SessionFileWriter.InstanceCallStacksPath, Build(w => WriteCallStacks(w, nodes, stacks))));
			streams.Add(new KeyValuePair<string, byte[]>(SessionFileWriter.SnapshotDataPath, Build(w => WriteInstances(w, instances, typeIndices, ids))));
			streams.Add(new KeyValuePair<string, byte[]>(SessionFileWriter.RootsAndReferencesPath, Build(w => WriteRoots(w, shot, ids))));
			return streams;
		}

		/// <summary>
		/// Writes a snapshot as AgentMessage.SnapshotData: per stream its entry name and bytes, first the types and
		/// functions not written before, then the snapshot's own streams (Prepare).
		/// </summary>
		public void Write(BinaryWriter writer, IList<KeyValuePair<string, byte[]>> snapshotStreams)
		{
			var streams = new List<KeyValuePair<string, byte[]>>();
			streams.Add(new KeyValuePair<string, byte[]>(SessionFileWriter.MetadataPath, Build(this.WriteMetadata)));
			if (this.newFunctions.Count > 0)
				streams.Add(new KeyValuePair<string, byte[]>(SessionFileWriter.CallStacksPath, Build(this.WriteFunctions)));
			streams.AddRange(snapshotStreams);

			writer.Write(streams.Count);
			foreach (KeyValuePair<string, byte[]> stream in streams)
			{
				writer.Write(stream.Key);
				writer.Write(stream.Value.Length);
				writer.Write(stream.Value);
			}
		}

		uint GetInstanceId(long address)
		{
			uint id;
			if (!this.instanceIds.TryGetValue(address, out id))
			{
				id = this.nextInstanceId++;
				this.instanceIds.Add(address, id);
			}
			return id;
		}

		int GetManagedType(string fullName)
		{
			int index;
			if (!this.managedTypes.TryGetValue(fullName, out index))
			{
				index = this.managedTypes.Count;
				this.managedTypes.Add(fullName, index);
				this.newManagedTypes.Add(new KeyValuePair<int, string>(index, fullName));
			}
			return index;
		}

		int GetRuntimeType(string className)
		{
			int index;
			if (!this.runtimeTypes.TryGetValue(className, out index))
			{
				int managedType = this.GetManagedType(className);
				index = this.runtimeTypes.Count;
				this.runtimeTypes.Add(className, index);
				this.newRuntimeTypes.Add(new KeyValuePair<int, int>(index, managedType));
			}
			return index;
		}

		/// <summary>The function of a frame as Mono names it ("Namespace.Class:Method (args)").</summary>
		int GetFunction(string methodName)
		{
			int index;
			if (!this.functions.TryGetValue(methodName, out index))
			{
				int colon = methodName.IndexOf(':');
				if (colon > 0)
					this.GetManagedType(methodName.Substring(0, colon));
				index = this.functions.Count;
				this.functions.Add(methodName, index);
				this.newFunctions.Add(new KeyValuePair<int, string>(index, methodName));
			}
			return index;
		}

		static byte[] Build(Action<BinaryWriter> write)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
					write(writer);
				return stream.ToArray();
			}
		}

		/// <summary>SessionFileWriter's metadata layout, of the runtime, types and fields not written before.</summary>
		void WriteMetadata(BinaryWriter writer)
		{
			writer.Write(this.runtimeWritten ? 0 : 1);
			if (!this.runtimeWritten)
				writer.Write(this.runtimeVersion);
			this.runtimeWritten = true;

			writer.Write(0); // assemblies: the log names none for a class
			writer.Write(this.newManagedTypes.Count);
			foreach (KeyValuePair<int, string> type in this.newManagedTypes)
			{
				string typeNamespace, name;
				SplitName(type.Value, out typeNamespace, out name);
				writer.Write((uint)type.Key + 1);
				writer.Write(typeNamespace);
				writer.Write(name);
				writer.Write(true);
				writer.Write((int)GetElementType(type.Value));
				writer.Write(true);
				writer.Write(false);
				writer.Write((int)SpecialType.None);
				writer.Write(-1);
				writer.Write(-1);
			}
			this.newManagedTypes.Clear();

			writer.Write(this.newRuntimeTypes.Count);
			foreach (KeyValuePair<int, int> type in this.newRuntimeTypes)
			{
				writer.Write(0);
				writer.Write((uint)type.Key + 1);
				writer.Write(type.Value);
				writer.Write(-1);
				writer.Write(0UL);
			}
			this.newRuntimeTypes.Clear();

			writer.Write(0); // fields: the log holds no field layout
		}

		/// <summary>The modules and functions of SessionFileWriter's call stacks layout, of the functions not written before.</summary>
		void WriteFunctions(BinaryWriter writer)
		{
			writer.Write(this.moduleWritten ? 0 : 1);
			if (!this.moduleWritten)
			{
				writer.Write(SessionFileWriter.OtherModule);
				writer.Write(1u);
				writer.Write(this.moduleName);
				writer.Write(false);
				writer.Write(-1);
			}
			this.moduleWritten = true;

			writer.Write(this.newFunctions.Count);
			foreach (KeyValuePair<int, string> function in this.newFunctions)
			{
				string methodName = function.Value;
				int colon = methodName.IndexOf(':');
				int declaringType = colon > 0 ? this.managedTypes[methodName.Substring(0, colon)] : -1;
				string name = colon > 0 ? methodName.Substring(colon + 1) : methodName;
				writer.Write(SessionFileWriter.ManagedMethodKind);
				writer.Write((uint)function.Key + 1);
				writer.Write(ModuleIndex);
				writer.Write(0);
				writer.Write(declaringType);
				writer.Write(name);
				writer.Write(true);
				writer.Write(false);
				writer.Write(0);
				writer.Write(0);
			}
			this.newFunctions.Clear();
		}

		/// <summary>SessionFileWriter's instance call stacks layout: the call tree nodes, then each instance's call stack.</summary>
		static void WriteCallStacks(BinaryWriter writer, List<KeyValuePair<uint, KeyValuePair<uint, int>>> nodes, List<KeyValuePair<uint, uint>> stacks)
		{
			writer.Write(nodes.Count);
			foreach (KeyValuePair<uint, KeyValuePair<uint, int>> node in nodes)
			{
				writer.Write(node.Key);
				writer.Write(node.Value.Value);
				writer.Write(0);
				writer.Write(node.Value.Key);
				writer.Write((byte)CallContext.Standard);
			}
			writer.Write(stacks.Count);
			foreach (KeyValuePair<uint, uint> stack in stacks)
			{
				writer.Write(stack.Key);
				writer.Write(stack.Value);
			}
		}

		/// <summary>SessionFileWriter's instances layout; an object of the major heap is told to be of the oldest generation.</summary>
		static void WriteInstances(BinaryWriter writer, List<KeyValuePair<uint, MonoHeapObject>> instances, int[] typeIndices, Dictionary<long, uint> ids)
		{
			writer.Write(instances.Count);
			for (int i = 0; i < instances.Count; i++)
			{
				MonoHeapObject heapObject = instances[i].Value;
				var references = new List<uint>(heapObject.References.Count);
				foreach (long reference in heapObject.References)
				{
					uint id;
					if (ids.TryGetValue(reference, out id))
						references.Add(id);
				}

				writer.Write(instances[i].Key);
				writer.Write(typeIndices[i]);
				writer.Write(heapObject.Size);
				writer.Write((ushort)(heapObject.Generation > 0 ? InstanceState.LargeOrGen2 : 0));
				writer.Write(0);
				writer.Write((ulong)heapObject.Address);
				writer.Write(1u);
				writer.Write(references.Count);
				foreach (uint reference in references)
					writer.Write(reference);
			}
		}

		/// <summary>SessionFileWriter's roots layout: each root as a GC handle root, pinning where Mono pins.</summary>
		static void WriteRoots(BinaryWriter writer, MonoHeapShot shot, Dictionary<long, uint> ids)
		{
			var roots = new List<KeyValuePair<uint, RootFlags>>();
			var seen = new HashSet<uint>();
			foreach (MonoHeapRoot root in shot.Roots)
			{
				uint id;
				if (ids.TryGetValue(root.Object, out id) && seen.Add(id))
					roots.Add(new KeyValuePair<uint, RootFlags>(id, root.Kind == "Stack" || root.Kind == "Handle" ? RootFlags.Pinning : RootFlags.None));
			}

			writer.Write(roots.Count);
			foreach (KeyValuePair<uint, RootFlags> root in roots)
			{
				writer.Write(root.Key);
				writer.Write(SessionFileWriter.GCHandleRoot);
				writer.Write((int)root.Value);
				writer.Write(0u);
			}
		}

		/// <summary>"System.Collections.Generic.List`1&lt;Item&gt;" gives "System.Collections.Generic" and "List`1&lt;Item&gt;".</summary>
		static void SplitName(string fullName, out string typeNamespace, out string name)
		{
			int end = fullName.IndexOfAny(new[] { '<', '[', '/' });
			int dot = fullName.LastIndexOf('.', end < 0 ? fullName.Length - 1 : end);
			typeNamespace = dot > 0 ? fullName.Substring(0, dot) : string.Empty;
			name = dot > 0 ? fullName.Substring(dot + 1) : fullName;
		}

		static CorElementType GetElementType(string fullName)
		{
			if (fullName == "System.String")
				return CorElementType.STRING;
			if (fullName.EndsWith("]", StringComparison.Ordinal))
				return fullName.EndsWith("[]", StringComparison.Ordinal) ? CorElementType.SZARRAY : CorElementType.ARRAY;
			return CorElementType.CLASS;
		}
	}
}
