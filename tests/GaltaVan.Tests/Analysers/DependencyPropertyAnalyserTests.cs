using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Analysers
{
	/// <summary>
	/// The WPF dependency-property analyser, run by the comparison's automatic analysis: a value held
	/// in the effective values of a DependencyObject is shown as a field named by its property.
	/// </summary>
	public class DependencyPropertyAnalyserTests
	{
		/// <summary>
		/// A session whose single primary process is built on first use from an empty process
		/// header, so the types added to it and the lookups made later by the analysis go to the
		/// same process.
		/// </summary>
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		/// <summary>
		/// Gives a type the namespace, name and assembly that the analyser sees on the real WPF and
		/// mscorlib types; the assembly gets the type id as its second argument.
		/// </summary>
		private sealed class TestType : ManagedType
		{
			internal TestType(uint id, string ns, string name, CorElementType elementType, string assembly)
				: base(new ManagedTypeId(id), ns, name, true, elementType, true)
			{
				Assembly = new ManagedAssembly(new AssemblyName(assembly), (int)id);
			}
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		/// <summary>
		/// Registers the managed type with the session's process and wraps it in a runtime type
		/// with the same id, so one number names one type throughout the test.
		/// </summary>
		private static RuntimeType AddType(Session session, uint id, string ns, string name, CorElementType elementType, string assembly, RuntimeType baseType)
		{
			var type = new TestType(id, ns, name, elementType, assembly);
			session.PrimaryProcess.AddManagedType(type);
			return new RuntimeType(Runtime, new RuntimeTypeId(id), type, baseType);
		}

		private static readonly ManagedRuntime Runtime = new ManagedRuntime(new Version(4, 0));

		/// <summary>
		/// Declares a private instance field by default; pass Static for a field that a static root
		/// can name.
		/// </summary>
		private static TypeField AddField(RuntimeType type, uint id, string name, CorElementType elementType, RuntimeType fieldType, FieldAttributes attributes = FieldAttributes.Private)
		{
			var field = new TypeField(id, type, name, attributes, 0, elementType, fieldType, false, false);
			type.AddField(field);
			return field;
		}

		[Fact]
		public async Task EffectiveValueIsReferencedByItsPropertyName()
		{
			var session = new Session();
			RuntimeType obj = AddType(session, 1, "System", "Object", CorElementType.CLASS, "mscorlib", null);
			RuntimeType str = AddType(session, 2, "System", "String", CorElementType.STRING, "mscorlib", obj);
			RuntimeType systemType = AddType(session, 3, "System", "RuntimeType", CorElementType.CLASS, "mscorlib", obj);
			RuntimeType depObject = AddType(session, 4, "System.Windows", "DependencyObject", CorElementType.CLASS, "WindowsBase", obj);
			RuntimeType depProperty = AddType(session, 5, "System.Windows", "DependencyProperty", CorElementType.CLASS, "WindowsBase", obj);
			RuntimeType propertyList = AddType(session, 6, "MS.Utility", "ItemStructList`1", CorElementType.VALUETYPE, "WindowsBase", null);
			RuntimeType propertyArray = AddType(session, 7, "System.Windows", "DependencyProperty[]", CorElementType.SZARRAY, "WindowsBase", null);
			RuntimeType entry = AddType(session, 8, "System.Windows", "EffectiveValueEntry", CorElementType.VALUETYPE, "WindowsBase", null);
			RuntimeType entryArray = AddType(session, 9, "System.Windows", "EffectiveValueEntry[]", CorElementType.SZARRAY, "WindowsBase", null);
			RuntimeType source = AddType(session, 10, "System.Windows", "FullValueSource", CorElementType.VALUETYPE, "WindowsBase", null);
			RuntimeType textBox = AddType(session, 11, "App", "TextBox", CorElementType.CLASS, "App", depObject);
			// Without element types, the arrays' elements could not be read as properties and
			// entries.
			propertyArray.ElementType = depProperty;
			entryArray.ElementType = entry;
			// These handles match the m_handle values of instances 6 and 7, so the property's
			// owner type resolves to TextBox and its property type to String.
			textBox.TypeHandle = 0x1000;
			str.TypeHandle = 0x2000;
			AddField(systemType, 1, "m_handle", CorElementType.I, null);
			AddField(depObject, 2, "_effectiveValues", CorElementType.SZARRAY, entryArray);
			AddField(depProperty, 3, "_ownerType", CorElementType.CLASS, systemType);
			AddField(depProperty, 4, "_propertyType", CorElementType.CLASS, systemType);
			AddField(depProperty, 5, "_name", CorElementType.STRING, str);
			// Kept so that the static root on instance 3 marks it as the registered property list.
			TypeField registered = AddField(depProperty, 6, "RegisteredPropertyList", CorElementType.VALUETYPE, propertyList, FieldAttributes.Private | FieldAttributes.Static);
			AddField(propertyList, 7, "List", CorElementType.SZARRAY, propertyArray);
			AddField(entry, 8, "_value", CorElementType.OBJECT, obj);
			// The index picks a registered property by position; 0 is the first and only one here.
			AddField(entry, 9, "_propertyIndex", CorElementType.I2, null);
			AddField(entry, 10, "_source", CorElementType.VALUETYPE, source);
			AddField(source, 11, "value__", CorElementType.I2, null);

			// The text box's effective value 0 is "hello"; registered property 0 is TextBox.Text of type string.
			var snapshot = new InstanceSnapshot();
			// The last arguments are the instances referred to: the text box holds its effective
			// values array, 2.
			snapshot.AddInstance(Id(1), textBox, 20, InstanceState.Reachable, null, 0, Id(2));
			snapshot.SetFieldValues(Id(1), Id(2));
			snapshot.AddInstance(Id(2), entryArray, 40, InstanceState.Reachable, null, 0, Id(9));
			// The cast passes the entry as one value instead of as the params array: _value 9,
			// _propertyIndex 0, and _source whose value__ is 1.
			snapshot.SetFieldValues(Id(2), (object)new object[] { Id(9), (short)0, new object[] { (short)1 } });
			snapshot.AddInstance(Id(3), propertyList, 16, InstanceState.Reachable, null, 0, Id(4));
			snapshot.SetFieldValues(Id(3), Id(4));
			snapshot.AddRoot(Id(3), new StaticRootReferrer(registered, null));
			snapshot.AddInstance(Id(4), propertyArray, 24, InstanceState.Reachable, null, 0, Id(5));
			snapshot.SetFieldValues(Id(4), Id(5));
			// Refers to owner type, property type and name in the order of the fields declared on
			// DependencyProperty.
			snapshot.AddInstance(Id(5), depProperty, 40, InstanceState.Reachable, null, 0, Id(6), Id(7), Id(8));
			snapshot.SetFieldValues(Id(5), Id(6), Id(7), Id(8));
			snapshot.AddInstance(Id(6), systemType, 24, InstanceState.Reachable, null, 0);
			snapshot.SetFieldValues(Id(6), new IntPtr(0x1000));
			snapshot.AddInstance(Id(7), systemType, 24, InstanceState.Reachable, null, 0);
			snapshot.SetFieldValues(Id(7), new IntPtr(0x2000));
			snapshot.AddInstance(Id(8), str, 24, InstanceState.Reachable, null, 0);
			snapshot.SetFieldValues(Id(8), "Text");
			snapshot.AddInstance(Id(9), str, 24, InstanceState.Reachable, null, 0);
			snapshot.SetFieldValues(Id(9), "hello");

			var primary = new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC);
			session.SessionFile.AddSnapshot(primary);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				primary.AddProcess(session.PrimaryProcess.Id, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(session.PrimaryProcess.Id, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));

			new ComparisonAnalyser(comparison, null, null, null, null, new OpInfo().Token).Analyse(AnalyserProfilerSessionType.Unmerged);

			// Exactly one extra reference, from the text box straight to "hello", shown as a
			// custom field named after the property.
			AdditionalReference reference = Assert.Single(comparison.ReferencesFilter.GetAdditionalReferences(Id(1)));
			Assert.Equal(Id(9), reference.ReferencingInstanceId);
			Assert.Equal("Text", session.PrimaryProcess.GetCustomField(reference.InternalId).Field.Name);
			// The path through the entries array is hidden, so the value appears only under the
			// property.
			Assert.True(comparison.ReferencesFilter.IsReferenceHidden(Id(2), Id(9)));
		}
	}
}
