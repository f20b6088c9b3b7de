using System;
using System.Reflection;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Runtime;
using Xunit;

namespace GaltaVan.Tests.Metadata
{
	public class RuntimeTypeTests
	{
		private sealed class TestType : ManagedType
		{
			internal TestType(uint id, string ns, string name, CorElementType elementType, ManagedAssembly assembly)
				: base(new ManagedTypeId(id), ns, name, true, elementType, true)
			{
				Assembly = assembly;
			}
		}

		/// <summary>
		/// mscorlib marks the core library, which decides which Int32 counts as the primitive type.
		/// </summary>
		private static readonly ManagedAssembly MsCorLib = new ManagedAssembly(new AssemblyName("mscorlib"), 1);
		private static readonly ManagedAssembly App = new ManagedAssembly(new AssemblyName("App"), 2);

		[Fact]
		public void DerivedTypesMatchThroughTheirBaseTypes()
		{
			ManagedRuntime runtime = new ManagedRuntime(new Version(4, 0));
			RuntimeType obj = new RuntimeType(runtime, new RuntimeTypeId(1), new TestType(1, "System", "Object", CorElementType.CLASS, MsCorLib), null);
			RuntimeType baseType = new RuntimeType(runtime, new RuntimeTypeId(2), new TestType(2, "App", "Base", CorElementType.CLASS, App), obj);
			TestType derived = new TestType(3, "App", "Derived", CorElementType.CLASS, App);
			// The base chain is Derived -> Base -> Object.
			RuntimeType derivedType = new RuntimeType(runtime, new RuntimeTypeId(3), derived, baseType);

			Assert.True(baseType.IsAssignableFrom(derivedType));
			Assert.True(obj.IsAssignableFrom(derivedType));
			Assert.False(derivedType.IsAssignableFrom(baseType));
			// A type is not its own subclass.
			Assert.False(baseType.IsSubClassOf(baseType));

			// A MatchedType built on Base matches Derived through its base types, but not Object,
			// which is above Base.
			MatchedType matched = new MatchedType(new[] { baseType });
			Assert.True(matched.IsType(derived));
			Assert.False(matched.IsMatch(obj));
		}

		[Fact]
		public void PrimitiveTypeIsTheCoreLibrarysType()
		{
			ManagedRuntime runtime = new ManagedRuntime(new Version(4, 0));
			// An App type with the same name and element type is registered first, yet the
			// primitive lookup must still pick the mscorlib one.
			new RuntimeType(runtime, new RuntimeTypeId(1), new TestType(1, "App", "Int32", CorElementType.I4, App), null);
			RuntimeType int32 = new RuntimeType(runtime, new RuntimeTypeId(2), new TestType(2, "System", "Int32", CorElementType.I4, MsCorLib), null);

			Assert.Same(int32, runtime.GetPrimitiveType(CorElementType.I4));
			// No I8 type is registered, so the lookup gives null.
			Assert.Null(runtime.GetPrimitiveType(CorElementType.I8));
		}
	}
}
