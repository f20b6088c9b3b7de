using System;
using System.Reflection;
using A;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Runtime;
using Xunit;

namespace GaltaVan.Tests.Metadata
{
	public class StructuredFieldTests
	{
		/// <summary>
		/// Minimal concrete ManagedType, so a RuntimeType can be built from just an id, a name and
		/// an element type.
		/// </summary>
		private sealed class TestType : ManagedType
		{
			internal TestType(uint id, string name, CorElementType elementType)
				: base(new ManagedTypeId(id), "App", name, true, elementType, true)
			{
			}
		}

		// A field index without the custom field flag resolves through the type's reference fields,
		// reaching into value type fields, and gives the cached entry (the delegate analysers match by identity).
		[Fact]
		public void FieldIndexResolvesToTheTypesCachedReferenceField()
		{
			ManagedRuntime runtime = new ManagedRuntime(new Version(4, 0));
			RuntimeType pair = new RuntimeType(runtime, new RuntimeTypeId(1), new TestType(1, "Pair", CorElementType.VALUETYPE), null);
			pair.AddField(new TypeField(1, pair, "key", FieldAttributes.Private, 0x04000001, CorElementType.STRING, null, false, false));
			RuntimeType holder = new RuntimeType(runtime, new RuntimeTypeId(2), new TestType(2, "Holder", CorElementType.CLASS), null);
			holder.AddField(new TypeField(2, holder, "count", FieldAttributes.Private, 0x04000002, CorElementType.I4, null, false, false));
			holder.AddField(new TypeField(3, holder, "target", FieldAttributes.Private, 0x04000003, CorElementType.CLASS, null, false, false));
			holder.AddField(new TypeField(4, holder, "entry", FieldAttributes.Private, 0x04000004, CorElementType.VALUETYPE, pair, false, false));

			// Only reference fields are listed: "count" is an I4 and adds none, "target" gives
			// one, and the value type "entry" contributes its string "key" as "entry.key".
			StructuredField[] references = holder.GetStructuredReferenceFields();
			// Index 1 counts over that list, so it selects "entry.key" and not the field declared
			// second.
			StructuredField field = InstanceFieldReference.GetStructuredField(1, holder, null, null, false);

			// Two entries: "target" and "entry.key".
			Assert.Equal(2, references.Length);
			Assert.Same(references[1], field);
			Assert.Equal("entry.key", field.GetFullName());
		}
	}
}
