using System;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using Xunit;

namespace GaltaVan.Tests.Core
{
	public class MethodNameTests
	{
		[Fact]
		public void ReflectionMethodNameIsSplitIntoTypeNameAndParameters()
		{
			// The input form is "Type::Name(params)", where each parameter is "Type name" or just
			// a type. A parameter given only a type gets an empty name.
			MethodName name = MethodName.FromReflectionMethodName("Ns.Widget::Resize(System.Int32 width,System.String)", true);

			Assert.Equal("Resize", name.Name);
			Assert.Equal("Ns.Widget", name.DeclaringType.ToString());
			Assert.Equal(2, name.Parameters.Count);
			Assert.Equal("width", name.Parameters[0].Name);
			Assert.Equal("", name.Parameters[1].Name);
			Assert.Equal("String", name.Parameters[1].ParameterType.Name);
		}

		[Fact]
		public void NameIsWrittenWithTheRequestedParts()
		{
			MethodName name = MethodName.FromReflectionMethodName("Ns.Widget::Resize(System.Int32 width,System.String)", true);

			// IL keeps "::" and, with WithParameters alone, leaves parameter names out.
			Assert.Equal("Ns.Widget::Resize(System.Int32,System.String)",
				name.ToString(SyntaxLanguage.IL, TypeNameOptions.IncludeNamespaceAndName, MethodNameOptions.WithParameters));
			// Parameters get built-in names only through the internal flag, not through the declaring type's.
			Assert.Equal("Ns.Widget.Resize(System.Int32 width,System.String)",
				name.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.UseBuiltInTypeNames, MethodNameOptions.All));
			Assert.Equal("Ns.Widget.Resize(int width,string)",
				name.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.UseBuiltInInternalTypeNames, MethodNameOptions.All));
			// Without namespace and name options the declaring type and its separator are left out.
			Assert.Equal("Resize", name.ToString(SyntaxLanguage.CSharp, TypeNameOptions.None, MethodNameOptions.Default));
		}

		[Fact]
		public void MethodWithoutArgumentInfoIsWrittenWithoutAnArgumentList()
		{
			// Null parameters mean the arguments are unknown, so no list is written. An empty
			// array means a known empty list and gives "()".
			var unknown = new ManagedMethod(1, null, 0, null, "Resize", null, null, true, null);
			var parameterless = new ManagedMethod(2, null, 0, null, "Resize", new ManagedParameter[0], null, true, null);

			Assert.Equal("Resize", unknown.ToString(SyntaxLanguage.CSharp, TypeNameOptions.None, MethodNameOptions.WithParameters));
			Assert.Equal("Resize()", parameterless.ToString(SyntaxLanguage.CSharp, TypeNameOptions.None, MethodNameOptions.WithParameters));
		}

		[Fact]
		public void DeclaringTypeMustBeFollowedByDoubleColon()
		{
			// A single colon is rejected: null when the flag is false, ArgumentException when it
			// is true.
			Assert.Null(MethodName.FromReflectionMethodName("Ns.Widget:Resize()", false));
			Assert.Throws<ArgumentException>(() => MethodName.FromReflectionMethodName("Ns.Widget:Resize()", true));
		}
	}
}
