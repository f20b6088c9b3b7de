using System;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using Xunit;

namespace GaltaVan.Tests.Metadata
{
	public class TypeNameTests
	{
		[Fact]
		public void ReflectionNameIsSplitIntoNamespaceNameArgumentsAndAssembly()
		{
			// The outer name and each bracketed generic argument carry their own assembly part,
			// and the version after the outer assembly name is not part of the name.
			TypeName name = TypeName.FromReflectionTypeName(
				"System.Collections.Generic.Dictionary`2[[System.String, mscorlib],[System.Int32, mscorlib]], mscorlib, Version=4.0.0.0");

			Assert.Equal("System.Collections.Generic", name.Namespace);
			Assert.Equal("Dictionary`2", name.Name);
			Assert.Equal("mscorlib", name.AssemblyName.Name);
			Assert.Equal(2, name.GenericArguments.Count);
			// Arguments keep their order, so index 1 is the second argument, Int32, with its own
			// assembly name.
			Assert.Equal("Int32", name.GenericArguments[1].Name);
			Assert.Equal("mscorlib", name.GenericArguments[1].AssemblyName.Name);
			// A name that parses into parts is not kept as a raw string.
			Assert.False(name.IsRawName);
		}

		[Fact]
		public void NameIsWrittenInEachLanguagesSyntax()
		{
			// '+' separates the nested type from its declaring type in reflection syntax.
			TypeName name = TypeName.FromReflectionTypeName("Ns.Outer+Inner`1[[System.Int32]]");
			const TypeNameOptions options = TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments;

			Assert.Equal("Ns.Outer+Inner`1[[System.Int32]]", name.ToString(SyntaxLanguage.Reflection, options));
			// C# writes the nested separator as '.', drops the arity suffix and puts the arguments
			// in angle brackets.
			Assert.Equal("Ns.Outer.Inner<System.Int32>", name.ToString(SyntaxLanguage.CSharp, options));
			Assert.Equal("Ns.Outer.Inner<int>", name.ToString(SyntaxLanguage.CSharp, options | TypeNameOptions.UseBuiltInTypeNames));
			// The nested name alone drops the namespace but keeps the declaring type.
			Assert.Equal("Outer.Inner", name.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNestedName));
			Assert.True(name.StartsWith("Ns.Outer"));

			// The array suffix follows the generic arguments and stays after them in C#.
			TypeName array = TypeName.FromReflectionTypeName("Ns.List`1[[System.Int32]][]");
			Assert.Equal("Ns.List<int>[]", array.ToString(SyntaxLanguage.CSharp, options | TypeNameOptions.UseBuiltInTypeNames));
		}

		[Fact]
		public void NameWithoutTypeIsRejected()
		{
			// A trailing dot leaves no type name after the namespace, so the name is refused.
			Assert.Throws<ArgumentException>(() => TypeName.FromReflectionTypeName("Ns."));
		}

		[Fact]
		public void ElementTypesAreClassifiedAsStoredByValueOrByReference()
		{
			// Boolean is primitive but not numeric; String is a class and not primitive; a value
			// type is not a class.
			Assert.True(ManagedType.IsElementTypePrimitive(CorElementType.Boolean));
			Assert.False(ManagedType.IsElementTypeNumeric(CorElementType.Boolean));
			Assert.True(ManagedType.IsElementTypeNumeric(CorElementType.R8));
			Assert.False(ManagedType.IsElementTypePrimitive(CorElementType.String));
			Assert.True(ManagedType.IsElementTypeClass(CorElementType.String));
			Assert.False(ManagedType.IsElementTypeClass(CorElementType.ValueType));
		}
	}
}
