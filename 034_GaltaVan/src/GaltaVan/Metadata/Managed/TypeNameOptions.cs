namespace GaltaVan.Metadata.Managed
{
	using System;

	/// <summary>
	/// All sums to 1663 and leaves out ForComparison, UseBuiltInTypeNames and UseFriendlyNames.
	/// AllNoCulture clears bit 64, giving 1599.
	/// </summary>
	[Flags]
	public enum TypeNameOptions
	{
		None = 0,
		IncludeName = 1,
		/// <summary>
		/// This value also carries the IncludeName bit, so it is 3. A flag test for it needs both
		/// bits, and setting it always turns on IncludeName.
		/// </summary>
		IncludeNestedName = 2 | IncludeName,
		/// <summary>
		/// Value 7, which implies IncludeNestedName and IncludeName.
		/// </summary>
		IncludeNamespaceAndName = 4 | IncludeNestedName,
		IncludeAssembly = 8,
		IncludePublicKey = 16,
		IncludeVersion = 32,
		IncludeCulture = 64,		
		/// <summary>
		/// 8 | 16 | 32 | 64 = 120.
		/// </summary>
		IncludeFullAssembly = IncludeAssembly | IncludePublicKey | IncludeVersion | IncludeCulture,

		/// <summary>
		/// Specifies that the output format should make it is possible to compare different types.
		/// </summary>
		ForComparison = 128,

		/// <summary>
		/// Specifies that built-in type names (such as System.Int32) should be output as short names (such as int).
		/// </summary>
		UseBuiltInTypeNames = 256,
		
		/// <summary>
		/// Specifies that generic type parameters should be included.
		/// </summary>
		IncludeGenericArguments = 512,

		/// <summary>
		/// Specifies that assembly names matching internal assemblies (such as mscorlib) names that should be included.
		/// Must also set <see cref="IncludeAssembly"/> to have any effect. 
		/// </summary>
		IncludeInternalAssemblies = 1024,

		/// <summary>
		/// Specifies that type names matching internal types (such as System.Char) names should be output as internal name (such as Char).
		/// <see cref="UseBuiltInTypeNames"/> must be specified for this option to have any effect.
		/// </summary>
		UseBuiltInInternalTypeNames = 2048,

		/// <summary>
		/// Specifies that friendly assembly names should be used instead of real assembly names.
		/// </summary>
		UseFriendlyNames = 4096,

		/// <summary>
		/// Generic arguments of generic arguments; the type name text always writes these along with
		/// the outer arguments.
		/// </summary>
		InnerGenerics = 8192,

		/// <summary>
		/// Interface types are named like the other types.
		/// </summary>
		Interfaces = 16384,

		/// <summary>
		/// The presenters' name for <see cref="IncludeNamespaceAndName"/>.
		/// </summary>
		FullName = IncludeNamespaceAndName,

		/// <summary>
		/// The presenters' name for <see cref="IncludeGenericArguments"/>: without it their type names
		/// carry no generic arguments.
		/// </summary>
		SquareBracketsForGenerics = IncludeGenericArguments,

		/// <summary>
		/// The presenters' name for <see cref="IncludeAssembly"/>.
		/// </summary>
		AssemblyName = IncludeAssembly,

		/// <summary>
		/// The method name writers' names for <see cref="IncludeName"/>, <see cref="IncludeNestedName"/>
		/// (the declaring types), <see cref="IncludeNamespaceAndName"/>, <see cref="IncludeGenericArguments"/>
		/// and <see cref="UseBuiltInTypeNames"/> (abbreviated built-in names).
		/// </summary>
		Name = IncludeName,
		Declaring = IncludeNestedName,
		Namespace = IncludeNamespaceAndName,
		Arguments = IncludeGenericArguments,
		Abbreviate = UseBuiltInTypeNames,

		/// <summary>
		/// The real-time series' names for <see cref="IncludeNestedName"/>, <see cref="IncludeNamespaceAndName"/>,
		/// <see cref="IncludeGenericArguments"/> and <see cref="IncludeCulture"/>: Namespaces | QualifiedNames |
		/// Names gives the reflection type name.
		/// </summary>
		Names = IncludeNestedName,
		Namespaces = IncludeNamespaceAndName,
		QualifiedNames = IncludeGenericArguments,
		Culture = IncludeCulture,

		/// <summary>
		/// Specifies that all type name information should be included.
		/// </summary>
		All = IncludeNamespaceAndName | IncludeGenericArguments | IncludeInternalAssemblies | IncludeFullAssembly,

		/// <summary>
		/// Specifies that all type name information should be included, except the culture.
		/// </summary>
		AllNoCulture = All & (~ IncludeCulture),
	}
}
