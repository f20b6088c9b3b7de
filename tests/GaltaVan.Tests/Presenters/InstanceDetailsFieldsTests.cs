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
using Data = GaltaVan.NetMemProfiler.Core.Serialization;
using Xunit;

namespace GaltaVan.Tests.Presenters
{
	/// <summary>
	/// The instance details show an enum field of the selected instance by the name of its value,
	/// once the field providers are registered for the comparison as the details presenters do.
	/// </summary>
	public class InstanceDetailsFieldsTests
	{
		/// <summary>
		/// The smallest concrete session that lets a ProfiledProcess be created.
		/// </summary>
		private sealed class Session : ProfilerSession
		{
		}

		/// <summary>
		/// A metadata type with a fixed namespace, name and element type, placed in an assembly
		/// named mscorlib like the System types it is used for here.
		/// </summary>
		private sealed class TestType : ManagedType
		{
			internal TestType(uint id, string ns, string name, CorElementType elementType)
				: base(new ManagedTypeId(id), ns, name, true, elementType, true)
			{
				Assembly = new ManagedAssembly(new AssemblyName("mscorlib"), 1);
			}
		}

		[Fact]
		public async Task EnumFieldIsShownByTheNameOfItsValue()
		{
			var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
			var runtime = new ManagedRuntime(new Version(4, 0));
			var int32 = new RuntimeType(runtime, new RuntimeTypeId(1), new TestType(1, "System", "Int32", CorElementType.I4), null);
			var systemEnum = new RuntimeType(runtime, new RuntimeTypeId(2), new TestType(2, "System", "Enum", CorElementType.CLASS), null);
			// Color derives from System.Enum and gets the single value__ field that holds an
			// enum's Int32 value.
			var color = new RuntimeType(runtime, new RuntimeTypeId(3), process.AddUnitializedManagedType(new ManagedTypeId(3)), systemEnum);
			color.AddField(new TypeField(1, color, "value__", FieldAttributes.Public, 0, CorElementType.I4, int32, false, false));
			var shape = new RuntimeType(runtime, new RuntimeTypeId(4), new TestType(4, "Demo", "Shape", CorElementType.CLASS), null);
			shape.AddField(new TypeField(2, shape, "fill", FieldAttributes.Private, 0, CorElementType.VALUETYPE, color, false, false));
			shape.AddField(new TypeField(3, shape, "line", FieldAttributes.Private, 0, CorElementType.VALUETYPE, color, false, false));
			// Only the values 1 and 2 have names, so the 5 stored in line has no member.
			process.SetEnumValues(color.ManagedType, new EnumValueCollection(new[] { new EnumValue("Red", 1), new EnumValue("Green", 2) }, false));

			var instances = new InstanceSnapshot();
			instances.AddInstance(new TypeInstanceId(1), shape, 16, InstanceState.Reachable, null, 0);
			// Each value-type field is given as an array of its own fields, here only value__:
			// fill holds 2 and line holds 5.
			instances.SetFieldValues(new TypeInstanceId(1), new object[] { 2 }, new object[] { 5 });
			ProcessSnapshotHeader snapshot = new SnapshotHeader(process.Session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			await comparison.CompareSnapshotsAsync(snapshot, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

			// The transformer is registered before the text provider reads the fields, as the
			// details presenters do.
			new TransformedFieldsBuilder(process, comparison.ReferencesFilter).Register(new TimeSpanFieldsTransformer.EnumFieldsTransformer());
			var textProvider = new FieldTextProvider(comparison, process, NameProvider.Default);
			RetrievedFieldDataCollection fields = textProvider.GetTransformedFields(new RetrievedInstanceData(shape, new TypeInstanceId(1)), false, int.MaxValue);

			// A value that no member has is shown as its number.
			Assert.Equal(new[] { "Green", "5" }, fields.Select(f => textProvider.GetFormattedValue(f, default(ReferenceNodeNameOptions)).ValueText));
		}

		[Fact]
		public async Task ALocalTimeInTheRepeatedHourOfAClockChangeIsShown()
		{
			var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
			var runtime = new ManagedRuntime(new Version(4, 0));
			var uint64 = new RuntimeType(runtime, new RuntimeTypeId(1), new TestType(1, "System", "UInt64", CorElementType.U8), null);
			var dateTimeType = new TestType(2, "System", "DateTime", CorElementType.VALUETYPE);
			process.AddManagedType(dateTimeType);
			var dateTime = new RuntimeType(runtime, new RuntimeTypeId(2), dateTimeType, null);
			dateTime.AddField(new TypeField(1, dateTime, "dateData", FieldAttributes.Private, 0, CorElementType.U8, uint64, false, false));
			var log = new RuntimeType(runtime, new RuntimeTypeId(3), new TestType(3, "Demo", "Log", CorElementType.CLASS), null);
			log.AddField(new TypeField(2, log, "when", FieldAttributes.Private, 0, CorElementType.VALUETYPE, dateTime, false, false));

			// Both kind bits set: a local time in the second pass of the hour that a clock change repeats.
			var when = new DateTime(2024, 10, 27, 2, 30, 0);
			var instances = new InstanceSnapshot();
			instances.AddInstance(new TypeInstanceId(1), log, 16, InstanceState.Reachable, null, 0);
			// The cast to object stops the array from being taken as the params array itself, so
			// the single field when receives an array holding dateData. The ticks fill the low
			// bits and the two kind bits are ORed above them.
			instances.SetFieldValues(new TypeInstanceId(1), (object)new object[] { 0xC000000000000000UL | (ulong)when.Ticks });
			ProcessSnapshotHeader snapshot = new SnapshotHeader(process.Session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			await comparison.CompareSnapshotsAsync(snapshot, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

			new TransformedFieldsBuilder(process, comparison.ReferencesFilter).Register(new DateTimeFieldsTransformer());
			var textProvider = new FieldTextProvider(comparison, process, NameProvider.Default);
			RetrievedFieldDataCollection fields = textProvider.GetTransformedFields(new RetrievedInstanceData(log, new TypeInstanceId(1)), false, int.MaxValue);

			// The expected text is the same DateTime's own ToString in braces, so it follows the
			// current culture just as the shown value does.
			Assert.Equal("{" + when + "}", textProvider.GetFormattedValue(fields[0], default(ReferenceNodeNameOptions)).ValueText);
		}
	}
}
