using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// The fields of an instance are read from the snapshot's instance data and formatted as the
	/// instance fields view shows them.
	/// </summary>
	public class InstanceFieldsTests
	{
		private sealed class LoadedSession : ProfilerSession
		{
		}

		/// <summary>
		/// Every test type is in the System namespace of the mscorlib assembly.
		/// </summary>
		private sealed class TestType : ManagedType
		{
			internal TestType(uint id, string ns, string name, CorElementType elementType)
				: base(new ManagedTypeId(id), ns, name, true, elementType, true)
			{
				Assembly = MsCorLib;
			}
		}

		private static readonly ManagedAssembly MsCorLib = new ManagedAssembly(new AssemblyName("mscorlib"), 1);

		/// <summary>
		/// Static, and never reset, so every field added by any test in this class gets its own id.
		/// </summary>
		private static uint nextFieldId = 1;

		private static RuntimeType Type(ManagedRuntime runtime, uint id, string name, CorElementType elementType, RuntimeType baseType = null)
		{
			return new RuntimeType(runtime, new RuntimeTypeId(id), new TestType(id, "System", name, elementType), baseType);
		}

		private static void Field(RuntimeType type, string name, RuntimeType fieldType)
		{
			type.AddField(new TypeField(nextFieldId++, type, name, FieldAttributes.Private, 0, fieldType.CorElementType, fieldType, false, false));
		}

		[Fact]
		public async Task FieldValuesOfAnInstanceAreFormattedFromTheSnapshot()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			RuntimeType obj = Type(runtime, 1, "Object", CorElementType.CLASS);
			RuntimeType int32 = Type(runtime, 2, "Int32", CorElementType.I4);
			RuntimeType point = Type(runtime, 3, "Point", CorElementType.VALUETYPE);
			// Y is declared before X, but the formatted text lists X first.
			Field(point, "Y", int32);
			Field(point, "X", int32);
			RuntimeType shape = Type(runtime, 4, "Shape", CorElementType.CLASS, obj);
			Field(shape, "location", point);
			Field(shape, "next", obj);
			Field(shape, "count", int32);

			var instances = new InstanceSnapshot();
			instances.AddInstance(new TypeInstanceId(1), shape, 24, InstanceState.Reachable, null, 0);
			// The values follow declaration order, with the Point value type taken field by field:
			// Y = 2, X = 1. Next is null (Empty) and count is 5.
			instances.SetFieldValues(new TypeInstanceId(1), new object[] { 2, 1 }, TypeInstanceId.Empty, 5);
			ProcessSnapshotHeader snapshot = new SnapshotHeader(new LoadedSession(), 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			await comparison.CompareSnapshotsAsync(snapshot, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

			var textProvider = new FieldTextProvider(comparison, null, NameProvider.Default);
			RetrievedFieldDataCollection fields = textProvider.GetTransformedFields(new RetrievedInstanceData(shape, new TypeInstanceId(1)), false, int.MaxValue);

			// Only Shape's own fields, in declaration order; the base Object declares none.
			Assert.Equal(new[] { "location", "next", "count" }, fields.Select(f => f.Field.Name));
			Assert.Equal(new[] { "{X=1 Y=2}", "null", "5" }, fields.Select(f => textProvider.GetFormattedValue(f, default(ReferenceNodeNameOptions)).ValueText));
			// ShowHex writes the Int32 5 as eight hex digits.
			Assert.Equal("0x00000005", textProvider.GetFormattedValue(fields[2], new ReferenceNodeNameOptions { ShowHex = true }).ValueText);

			// A maximum of 2 stops the list after two of the three fields and marks it as
			// truncated.
			RetrievedFieldDataCollection firstTwo = textProvider.GetTransformedFields(new RetrievedInstanceData(shape, new TypeInstanceId(1)), false, 2);
			Assert.True(firstTwo.IsTruncated);
			Assert.Equal(2, firstTwo.Count);
		}
	}
}
