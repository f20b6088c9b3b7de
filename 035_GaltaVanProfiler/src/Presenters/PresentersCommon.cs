/*
 * Turns profiler snapshot data (assemblies, modules, heap instances, type hierarchies, GC roots,
 * enum values, reference fields and setting levels) into display strings or formatted text for
 * presenters. The methods are independent static helpers. Each takes model objects and either
 * returns a string or FormattedText, or appends links and plain text to a caller's
 * FormattedTextBuilder. Shared TypeNameOptions constants keep short names, full names and tooltip
 * names consistent across views. The GetRootPathItemTexts overloads all produce three-column
 * namespace/type/detail texts and use GetReferenceFieldsText for field suffixes. Many helpers fall
 * back to "?" placeholders, empty strings or fixed unknown-name strings for missing input, while
 * the enum label switches throw ArgumentException for unlisted values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Reflection;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;

namespace GaltaVan.Profiler.Presenters
{
	/// <summary>
	/// Common functionality for the presenters.
	/// </summary>
	public static class PresentersCommon
	{
		private const int MaxStackLength = 500;

		/// <summary>
		/// Caps how many fields GetReferenceFieldsText and GetCommonReferenceFieldsText look at;
		/// GetReferenceFieldsText signals any excess with a trailing ", ...".
		/// </summary>
		public const int MaxReferenceFields = 10;

		/// <summary>
		/// Full type name with inner generics and square-bracket generic syntax; used as the
		/// visible text of long type links.
		/// </summary>
		public const TypeNameOptions FullTypeNameOptions = TypeNameOptions.InnerGenerics |
			TypeNameOptions.Interfaces | TypeNameOptions.FullName | TypeNameOptions.SquareBracketsForGenerics;

		/// <summary>
		/// Same as FullTypeNameOptions but without the square-bracket generic syntax.
		/// </summary>
		public const TypeNameOptions FullTypeNameOptionsNoGenerics = TypeNameOptions.InnerGenerics |
			TypeNameOptions.Interfaces | TypeNameOptions.FullName;

		/// <summary>
		/// Adds the assembly name to the full name; used as the secondary (tooltip) text of type
		/// links so similarly named types can be told apart.
		/// </summary>
		public const TypeNameOptions FullTypeNameOptionsWithAssembly = TypeNameOptions.InnerGenerics |
			TypeNameOptions.Interfaces | TypeNameOptions.FullName | TypeNameOptions.SquareBracketsForGenerics | TypeNameOptions.AssemblyName;

		/// <summary>
		/// Omits InnerGenerics, giving a more compact name; used for hierarchy entries and short
		/// type links.
		/// </summary>
		private const TypeNameOptions ShortTypeNameOptions = TypeNameOptions.Interfaces |
			TypeNameOptions.FullName | TypeNameOptions.SquareBracketsForGenerics;

		public static string GetAssemblyNameFromAssembly(ManagedAssembly assembly)
		{
			if (assembly != null)
			{
				try
				{
					AssemblyName assemblyName = new AssemblyName(assembly.FullName);
					string assemblyFileName = assemblyName.Name;
					return String.Format(ProfilerCultureInfo.CurrentCulture, "{0}, Version {1}", assemblyFileName, assemblyName.Version);
				}
				catch (Exception ex)
				{
					// Exceptions that ExceptionManager judges fatal are rethrown; any other
					// failure is swallowed so the caller still gets the fallback name.
					if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
						throw;
				}
			}

			return global::A.Strings.UnknownAssemblyName;
		}

		/// <summary>
		/// Builds a two-part info text: the header carries status images, byte figures, age,
		/// address and array usage, and the contents carry instance counts and a type link. A
		/// non-null heldSize turns the held figures into links carrying the instance id. comparison
		/// must be non-null whenever instance is. A null instance yields fixed "?" placeholder
		/// texts.
		/// </summary>
		public static InfoText GetInstanceInfoText(TypeInstance instance, ExtendedSize? heldSize, ExtendedSize? sizeWithChildren, 
			ProfilerComparison comparison)
		{
			if (instance != null)
			{
				ManagedType managedType = instance.ManagedType;
				HeldInstancesLink paramLink = null;
				if (heldSize != null)
					paramLink = new HeldInstancesLink() { InstanceId = instance.InstanceId };
				FormattedTextBuilder headerCb = new FormattedTextBuilder();
				FormattedTextBuilder contentsCb = new FormattedTextBuilder();
				CultureInfo ci = ProfilerCultureInfo.CurrentCulture;
				// A null size makes SizesTexts report "?" for both fields, so the header still
				// reads e.g. "Held bytes: ?" rather than dropping the label; the non-breaking
				// spaces keep each label on one line with its value.
				SizesTexts heldSizesTexts = new SizesTexts(heldSize, false);
				SizesTexts sizesWithChildrenTexts = new SizesTexts(sizeWithChildren, false);
				SizesTexts deltaHeldSizesTexts = new SizesTexts(heldSize, true);
				SizesTexts deltaSizesWithChildrenTexts = new SizesTexts(sizeWithChildren, true);
				// Age is measured against the GC count of the instance's own runtime within this
				// comparison; it is only displayed when the comparison has full instance tracking.
				int age = instance.GetAge(comparison.GetGcCount(instance.Runtime));
				// The new-instance image needs both comparison support for new/removed data and
				// the instance flag; the disposed and leak images depend only on flags of the
				// instance.
				if (comparison.HasNewAndRemovedData && instance.IsNew)
					headerCb.AppendResourcesImage("NewInstanceSmall", "New instance");

				if (instance.IsDisposed)
					headerCb.AppendResourcesImage("DisposedInstanceSmall", "Disposed instance");

				if (instance.IsMemoryLeak)
					headerCb.AppendResourcesImage("MemLeakSmall", "Memory leak instance");

				// GCHandle pseudo-type instances are prefixed with the root flags of their handle;
				// when no root is found for the instance id the flags fall back to
				// RootFlags.Unknown.
				if (instance.ManagedType.IsGCHandlePseudoType)
				{
					GCHandleRootReferrer gcHandleRef = comparison.GetRootFromGCHandle(instance.InstanceId);

					var flags = gcHandleRef?.RootFlags ?? RootFlags.Unknown;

					headerCb.AppendPlain(RootReferrer.GetRootFlagsText(ProfilerCultureInfo.CurrentUICulture, flags, true) + " GCHandle; ");
				}

				headerCb.AppendPlain(string.Format(ci, "Instance bytes:\u00A0{0:N0}", instance.Size));
				// Held bytes are omitted for GCHandle pseudo types; otherwise they are shown as a
				// link when held details can be opened, or as plain text otherwise.
				if (!managedType.IsGCHandlePseudoType)
				{
					headerCb.AppendPlain("; ");
					if (paramLink != null)
						headerCb.AppendLink(String.Format("Held bytes:\u00A0{0:N0}", heldSizesTexts.BytesCount), "Show held instances details", paramLink);
					else
						headerCb.AppendPlain(String.Format("Held bytes:\u00A0{0:N0}", heldSizesTexts.BytesCount));
				}
				headerCb.AppendPlain(String.Format("; Reachable bytes:\u00A0{0:N0}", sizesWithChildrenTexts.BytesCount));
				if (comparison.HasFullInstanceTracking)
					headerCb.AppendPlain(string.Format("; Age:\u00A0{0}", age));

				// The address is shown in lowercase hex with a 0x prefix, e.g. 8000 appears as
				// 0x1f40, and only when the primary session recorded addresses.
				if (comparison.PrimarySession.InstanceAddressesIncluded)
					headerCb.AppendPlain(string.Format(ci, "; Instance address:\u00A00x{0:x}", instance.InstanceAddress));

				// Usage is shown as a one-decimal percentage plus raw counts, e.g. 3 used of 8
				// components gives a ratio of 0.375; a zero component count takes the "(empty)"
				// branch, so no division by zero occurs.
				ArrayUsage? arrayUsage = instance.GetArrayUsage();
				if (arrayUsage != null)
				{
					string arrayUsageText;
					int componentsCount = arrayUsage.GetValueOrDefault().ComponentsCount;
					int usedComponentsCount = arrayUsage.GetValueOrDefault().UsedComponentsCount;
					if (componentsCount > 0)
					{
						arrayUsageText = String.Format(ProfilerCultureInfo.CurrentCulture, "Array usage:\u00A0{0:P1} ({1:N0} of {2:N0} slots in use)",
							(double)usedComponentsCount / componentsCount,
							usedComponentsCount, componentsCount);

						String.Format(CultureInfo.CurrentCulture, "Array usage:\u00A0{0:P1} ({1:N} of {2:N} slots in use)",
							(double)usedComponentsCount / componentsCount,
							usedComponentsCount, componentsCount);
					}
					else
						arrayUsageText = "Array usage:\u00A0(empty)";

					headerCb.AppendPlain("; " + arrayUsageText);
				}

				// The contents line mirrors the header: held counts appear, and link to the
				// details, only for non-GCHandle instances, while reachable counts are always
				// shown.
				if (!managedType.IsGCHandlePseudoType)
				{
                    if (paramLink != null)
                    {
                        contentsCb.AppendLink(String.Format(ci, "Held instances\u00A0{0:N0}", heldSizesTexts.InstancesCount), 
                            "Show held instances details", paramLink);
                        contentsCb.AppendPlain(String.Format(ci, "; Reachable instances:\u00A0{0:N0}", 
                            sizesWithChildrenTexts.InstancesCount));
                    }
                    else
                    {
                        contentsCb.AppendPlain(String.Format(ci, "Held instances:\u00A0{0:N0}; Reachable instances:\u00A0{1:N0}",
                            heldSizesTexts.InstancesCount, sizesWithChildrenTexts.InstancesCount));
                    }
				}
				else
				{
					contentsCb.AppendPlain(String.Format(ProfilerCultureInfo.CurrentCulture,
						"Reachable instances:\u00A0{0:N0}", sizesWithChildrenTexts.InstancesCount));
				}

				// Two newlines separate the counts from the type line; the link shows the full
				// name and carries the name with assembly as secondary text, with the ManagedType
				// as target.
				if (managedType != null)
				{
					contentsCb.AppendNewline();
					contentsCb.AppendNewline();
					contentsCb.AppendPlain("Type\u00A0");
					contentsCb.AppendLink(managedType.ToString(SyntaxLanguage.CSharp, FullTypeNameOptions),
						managedType.ToString(SyntaxLanguage.CSharp, FullTypeNameOptionsWithAssembly),
						managedType);
				}

				InfoText infoText = new InfoText();
				infoText.HeaderText = headerCb.ToFormattedText();
				infoText.ContentsText = contentsCb.ToFormattedText();
				return infoText;
			}
			else
			{
				InfoText infoText = new InfoText();
				infoText.HeaderText = "Instance bytes:\u00A0?; Held bytes:\u00A0?; Reachable bytes:\u00A0?";
				infoText.ContentsText = "Held instances:\u00A0?; Reachable instances:\u00A0?";
				return infoText;
			}
		}

		/// <summary>
		/// Reduces each module path to its file name, e.g. a single "C:\x\a.dll" gives "a.dll" and
		/// two modules give "a.dll, b.dll". A null or empty array, or a non-fatal path error,
		/// returns the unknown-module string.
		/// </summary>
		public static string GetModuleStringFromModules(UnmanagedModule[] modules)
		{
			if (modules != null && modules.Length > 0)
			{
				try
				{
					if (modules.Length == 1)
					{
						return System.IO.Path.GetFileName(modules[0].FullyQualifiedName);
					}
					else
					{
						StringBuilder sb = new StringBuilder();
						foreach (UnmanagedModule module in modules)
						{
							// Separator is written only once something has been appended, so no
							// leading comma appears.
							if (sb.Length > 0)
								sb.Append(", ");
							sb.Append(System.IO.Path.GetFileName(module.FullyQualifiedName));
						}

						return sb.ToString();
					}
				}
				catch (Exception ex)
				{
					if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
						throw;
				}
			}

			return global::A.Strings.UnknownModuleName;
		}

		/// <summary>
		/// Single-module form of GetModuleStringFromModules with the same file-name reduction and
		/// fallback.
		/// </summary>
		public static string GetShortModuleName(UnmanagedModule module)
		{
			if (module != null)
			{
				try
				{
					return System.IO.Path.GetFileName(module.FullyQualifiedName);
				}
				catch (Exception ex)
				{
					if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
						throw;
				}
			}

			return global::A.Strings.UnknownModuleName;
		}

		/// <summary>
		/// Holds the display strings for an optional size, defaulting both to "?" when the size is
		/// null. With plain set, numbers use default formatting under CurrentCulture; otherwise
		/// they use N0 with the profiler culture, e.g. 1234567 becomes "1,234,567" rather than
		/// "1234567" in an English culture.
		/// </summary>
		private struct SizesTexts
		{
			internal string BytesCount;
			internal string InstancesCount;

			internal SizesTexts(ExtendedSize? size, bool plain)
			{
				BytesCount = "?";
				InstancesCount = "?";
				if (size != null)
				{
					if (plain)
					{
						BytesCount = size.Value.BytesCount.ToString(CultureInfo.CurrentCulture);
						InstancesCount = size.Value.InstancesCount.ToString(CultureInfo.CurrentCulture);
					}
					else
					{
						BytesCount = size.Value.BytesCount.ToString("N0", ProfilerCultureInfo.CurrentCulture);
						InstancesCount = size.Value.InstancesCount.ToString("N0", ProfilerCultureInfo.CurrentCulture);
					}
				}
			}
		}

		/// <summary>
		/// Maps each visibility level to its display label; any value outside the listed cases
		/// throws ArgumentException.
		/// </summary>
		public static string GetFunctionVisibilityText(FunctionVisibilityLevel visibilityLevel)
		{
			switch (visibilityLevel)
			{
				// The two widest levels share one label.
				case FunctionVisibilityLevel.All:
				case FunctionVisibilityLevel.ExternalPrivate:
					return "All";
				case FunctionVisibilityLevel.ExternalPublic:
					return "Source and externally visible";
				case FunctionVisibilityLevel.JustMyCode:
					return "\"Just my code\"";
				case FunctionVisibilityLevel.Source:
					return "Source";
				default:
					throw new ArgumentException("Invalid visibility level", "visibilityLevel");
			}
		}

		/// <summary>
		/// Maps each allocation inclusion mode to its label; unlisted values throw
		/// ArgumentException.
		/// </summary>
		public static string GetIncludeAllocationsText(IncludeAllocations includeAllocations)
		{
			switch (includeAllocations)
			{
				case IncludeAllocations.Child:
					return "Direct and all child allocations";
				case IncludeAllocations.Direct:
					return "Direct allocations";
				case IncludeAllocations.Indirect:
					return "Direct and skipped frames allocations";
				default:
					throw new ArgumentException("Invalid include allocations value", "includeAllocations");
			}
		}

		/// <summary>
		/// Uses the first runtime type the process reports for the managed type; a null type or no
		/// runtime types gives an empty string.
		/// </summary>
		public static string CreateHierarchyText(ManagedType type, ProfiledProcess process)
		{
			if (type != null)
			{
				RuntimeType[] runtimeTypes = process.GetRuntimeTypes(type);
				if (runtimeTypes.Length > 0)
					return CreateHierarchyText(runtimeTypes[0]);
			}
			return "";
		}

		/// <summary>
		/// Walks the BaseType chain listing ancestors nearest first, excluding the type itself,
		/// e.g. for C deriving from B deriving from Object the result names B then Object. Object
		/// itself gives "(none)" and a type with no known base gives "(unknown)".
		/// </summary>
		public static string CreateHierarchyText(RuntimeType type)
		{
			if (type.CorElementType == CorElementType.Object)
				return "(none)";

			if (type.BaseType == null)
				return "(unknown)";

			StringBuilder sb = new StringBuilder();
			while (type != null)
			{
				RuntimeType baseType = type.BaseType;
				if (baseType != null)
				{
					if (sb.Length > 0)
						sb.Append(", ");

					sb.Append(baseType.ToString(SyntaxLanguage.CSharp, ShortTypeNameOptions));
				}

				type = baseType;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Formatted counterpart of CreateHierarchyText(ManagedType, ...), with the same
		/// first-runtime-type choice; no match yields empty plain text.
		/// </summary>
		public static FormattedText CreateFormattedHierarchyText(ManagedType type, ProfiledProcess process, LinkMapper linkMapper)
		{
			if (type != null)
			{
				RuntimeType[] runtimeTypes = process.GetRuntimeTypes(type);
				if (runtimeTypes.Length > 0)
					return CreateFormattedHierarchyText(runtimeTypes[0], linkMapper);
			}
			return FormattedText.FromPlain("");
		}

		/// <summary>
		/// Same ancestor walk and special cases as CreateHierarchyText, but each ancestor becomes
		/// an HTML link through linkMapper with the short name as text, the name with assembly as
		/// secondary text and its ManagedType as target. Both names are HTML-encoded before
		/// insertion so characters in type names are not read as markup.
		/// </summary>
		public static FormattedText CreateFormattedHierarchyText(RuntimeType type, LinkMapper linkMapper)
		{
			if (type.CorElementType == CorElementType.Object)
				return FormattedText.FromPlain("(none)");

			if (type.BaseType == null)
				return FormattedText.FromPlain("(unknown)");

			StringBuilder sb = new StringBuilder();
			while (type != null)
			{
				RuntimeType baseType = type.BaseType;
				if (baseType != null)
				{
					if (sb.Length > 0)
						sb.Append(", ");

					sb.Append(linkMapper.GetHtmlLink(
						FormattedText.HtmlEncode(baseType.ToString(SyntaxLanguage.CSharp, ShortTypeNameOptions), false),
						FormattedText.HtmlEncode(baseType.ToString(SyntaxLanguage.CSharp, FullTypeNameOptionsWithAssembly), false),
						baseType.ManagedType));
				}

				type = baseType;
			}

			return FormattedText.FromHtml(sb.ToString());
		}

		/// <summary>
		/// Builder counterpart; a null type or no runtime types appends nothing at all.
		/// </summary>
		public static void AppendFormattedHierarchyText(ManagedType type, ProfiledProcess process, FormattedTextBuilder cb)
		{
			if (type != null)
			{
				RuntimeType[] runtimeTypes = process.GetRuntimeTypes(type);
				if (runtimeTypes.Length > 0)
					AppendFormattedHierarchyText(runtimeTypes[0], cb);
			}
		}

		/// <summary>
		/// Appends the same ancestor links straight into the builder; firstItem tracks the
		/// separator because the builder's contents are not inspected.
		/// </summary>
		public static void AppendFormattedHierarchyText(RuntimeType type, FormattedTextBuilder cb)
		{
			if (type.CorElementType == CorElementType.Object)
			{
				cb.AppendPlain("(none)");
				return;
			}

			if (type.BaseType == null)
			{
				cb.AppendPlain("(unknown)");
				return;
			}

			StringBuilder sb = new StringBuilder();

			bool firstItem = true;
			while (type != null)
			{
				RuntimeType baseType = type.BaseType;
				if (baseType != null)
				{
					if (!firstItem)
						cb.AppendPlain(", ");
					cb.AppendLink(baseType.ToString(SyntaxLanguage.CSharp, ShortTypeNameOptions),
						baseType.ToString(SyntaxLanguage.CSharp, FullTypeNameOptionsWithAssembly),
						baseType.ManagedType);

					firstItem = false;
				}

				type = baseType;
			}
		}
		/// <summary>
		/// Produces one HTML link for the type with the short name as text and the
		/// assembly-qualified name as secondary text; type must be non-null since its names are
		/// read directly.
		/// </summary>
		public static FormattedText CreateFormattedShortTypeText(ManagedType type, ProfilerSession session,
			LinkMapper linkMapper)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(linkMapper.GetHtmlLink(
				FormattedText.HtmlEncode(type.ToString(SyntaxLanguage.CSharp, ShortTypeNameOptions), false),
				FormattedText.HtmlEncode(type.ToString(SyntaxLanguage.CSharp, FullTypeNameOptionsWithAssembly), false),
				type));

			return FormattedText.FromHtml(sb.ToString());
		}

		/// <summary>
		/// Links the full type name with no secondary text; a null type gives the unknown-type
		/// string as plain text.
		/// </summary>
		public static FormattedText CreateFormattedLongTypeText(ManagedType type, LinkMapper linkMapper)
		{
			if (type == null)
			{
				return FormattedText.FromPlain(global::A.Strings.UnknownTypeName);
			}

			StringBuilder sb = new StringBuilder();
			sb.Append(linkMapper.GetHtmlLink(
				FormattedText.HtmlEncode(type.ToString(SyntaxLanguage.CSharp, FullTypeNameOptions), false),
				type));

			return FormattedText.FromHtml(sb.ToString());
		}

		/// <summary>
		/// Builder counterpart of CreateFormattedLongTypeText with the same null fallback.
		/// </summary>
		public static void AppendFormattedLongTypeText(ManagedType type, FormattedTextBuilder cb)
		{
			if (type == null)
			{
				cb.AppendPlain(global::A.Strings.UnknownTypeName);
				return;
			}

			cb.AppendLink(type.ToString(SyntaxLanguage.CSharp, FullTypeNameOptions), type);
		}

		/// <summary>
		/// Converts the raw field value to Int64 according to the element type, then returns the
		/// name of an exact enum member match. For flags enums it joins every matching nonzero
		/// member with " | " and appends any leftover bits as a number, e.g. Read=1, Write=2 and
		/// value 7 give "Read | Write | 4". It returns null for non-integral types, or when nothing
		/// matches; for example, value 4 alone matches no flag.
		/// </summary>
		public static string GetEnumText(CorElementType fieldType, EnumValueCollection enumValues, object oValue, NameProvider nameProvider, bool showHex)
		{
			Int64 int64Value;
			bool isSigned;
			switch (fieldType)
			{
				// Boolean and Char go through the signed path: Convert.ToInt64 turns them into 0/1
				// or the character code.
				case CorElementType.Boolean:
				case CorElementType.Char:
				case CorElementType.I1:
				case CorElementType.I2:
				case CorElementType.I4:
				case CorElementType.I8:
				case CorElementType.I:
					int64Value = Convert.ToInt64(oValue);
					isSigned = true;
					break;

				case CorElementType.U1:
				case CorElementType.U2:
				case CorElementType.U4:
				case CorElementType.U8:
				case CorElementType.U:
					int64Value = (Int64)Convert.ToUInt64(oValue); // Doesn't need to preserve the actual UInt64 bits
					isSigned = false;
					break;

				default:
					return null;
			}

			foreach (EnumValue enumValue in enumValues)
			{
				if (enumValue.Value == int64Value)
					return enumValue.FieldName;
			}

			if (enumValues.IsFlags)
			{
				StringBuilder sbFlags = new StringBuilder();
				long remainingValue = int64Value;

				foreach (EnumValue enumValue in enumValues)
				{
					// Zero-valued members are skipped because value & 0 always equals 0 and they
					// would match every value.
					if (enumValue.Value != 0 && (int64Value & enumValue.Value) == enumValue.Value)
					{
						if (sbFlags.Length > 0)
							sbFlags.Append(" | ");

						sbFlags.Append(enumValue.FieldName);
						// Each matched member's bits are cleared from remainingValue, so only bits
						// no member explains are reported afterwards, even when members overlap.
						remainingValue &= ~enumValue.Value;
					}
				}

				// Leftover bits are only appended after at least one member matched, so a value
				// with no matching flag still falls through to null.
				if (remainingValue != 0 && sbFlags.Length > 0)
				{
					sbFlags.Append(" | ");
					// Unsigned values are cast back to UInt64 for display, so e.g. an all-ones U8
					// stored as -1 prints as 18446744073709551615 rather than -1.
					sbFlags.Append(nameProvider.ValueToString(isSigned ? CorElementType.I8 : CorElementType.U8,
						isSigned ? int64Value : (object)(UInt64)int64Value, showHex, ProfilerCultureInfo.CurrentCulture));
				}

				if (sbFlags.Length > 0)
					return sbFlags.ToString();
			}

			return null;
		}

		/// <summary>
		/// Copies the fields into a new array so sorting never reorders the caller's list; sorting
		/// with FieldsComparer is optional, and a null list returns the shared empty array.
		/// </summary>
		private static RetrievedFieldData[] GetSortedFields(IList<RetrievedFieldData> fields, bool sort,
			NameProvider nameProvider)
		{
			if (fields == null)
				return ArrayUtilities<RetrievedFieldData>.Empty;

			var arrFields = new RetrievedFieldData[fields.Count];

			fields.CopyTo(arrFields, 0);
			if (sort)
				Array.Sort<RetrievedFieldData>(arrFields, new FieldsComparer(nameProvider));

			return arrFields;
		}

        /// <summary>
        /// Builds namespace, type and detail columns for one root, with any root flags wrapped in
        /// braces. Static roots show the declaring type and field, and method roots show the method
        /// text plus flags. GCHandle roots are identified only when enabled: a single handle shows
        /// its instance's type and id, while count &gt; 1 is summarised. Other roots with count
        /// &gt; 1 are grouped, and everything else shows the root's own text.
        /// </summary>
        public static RootPathItemTexts GetRootPathItemTexts(NameProvider nameProvider, RootReferrer root, ProfilerComparison comparison,
            bool gcHandleIdentificationEnabled, int count)
        {
            string rootFlags = RootReferrer.GetRootFlagsText(ProfilerCultureInfo.CurrentUICulture,
                root.RootFlags, false);
            if (rootFlags.Length > 0)
                rootFlags = "{" + rootFlags + "}";

            RootPathItemTexts rootPathTexts = null;

            if (root is StaticRootReferrer)
            {
                TypeField field = ((StaticRootReferrer)root).Field;

                if (field != null && field.DeclaringType != null)
                {
                    rootPathTexts = new RootPathItemTexts(
                        nameProvider.GetNamespace(field.DeclaringType),
                        nameProvider.GetNestedName(field.DeclaringType),
                        nameProvider.GetName(field));
                }
                // Reached with null texts only when the field or its declaring type is missing;
                // the namespace and type columns are then left empty.
                if (rootPathTexts == null)
                    rootPathTexts = new RootPathItemTexts("", "", nameProvider.GetName(field));
            }
            else if (root is MethodRootReferrer)
            {
                FunctionBase function = ((MethodRootReferrer)root).Function;
                ManagedMethod method = function as ManagedMethod;
                string methodText = function.ToString(ProfilerCultureInfo.CurrentCulture,
                    FunctionStringOptions.None, SyntaxLanguage.CSharp);

                if (rootFlags.Length > 0)
                    methodText = methodText + " " + rootFlags;

                if (method != null && method.DeclaringType != null)
                {
                    rootPathTexts = new RootPathItemTexts(
                        nameProvider.GetNamespace(method.DeclaringType),
                        nameProvider.GetNestedName(method.DeclaringType),
                        methodText);
                }
                else
                {
                    rootPathTexts = new RootPathItemTexts("", "", methodText);
                }
            }
            else if (root is GCHandleRootReferrer && gcHandleIdentificationEnabled)
            {
                var gcHandleRoot = (GCHandleRootReferrer)root;
                // A lone handle with a known instance id shows that instance's type name, or the
                // unknown-GCHandle string if the comparison cannot resolve it; without an id only
                // "<GCHandle>" and the flags are shown.
                if (count == 1)
                {
                    TypeInstanceId instanceId = gcHandleRoot.GcHandleInstanceId;

                    if (instanceId != TypeInstanceId.Empty)
                    {
                        TypeInstance instance = comparison.GetTypeInstance(instanceId);

                        string id = instanceId.ToString("", ProfilerCultureInfo.CurrentCulture);
                        if (rootFlags.Length > 0)
                            id = id + " " + rootFlags;
                        if (instance != null)
                        {
                            rootPathTexts = new RootPathItemTexts("",
                            nameProvider.GetNestedName(instance.ManagedType), id);
                        }
                        else
                        {
                            rootPathTexts = new RootPathItemTexts("",
                            global::A.Strings.UnknownGCHandle, id);
                        }
                    }
                    else
                    {
                        rootPathTexts = new RootPathItemTexts("", "<GCHandle>", rootFlags);
                    }
                }
                else
                {
                    // Several handles are summarised by count, e.g. 1234 handles give "<1,234
                    // GCHandles>" with the flags in the third column.
                    rootPathTexts = new RootPathItemTexts("", string.Format(ProfilerCultureInfo.CurrentCulture, "<{0:N0} GCHandles>", count), rootFlags);
                }
            }
            else if (root.RootType == RootType.Other)
            {
                // Group unknown roots that don't identify the instance.
                if (count > 1)
                {
                    rootPathTexts = new RootPathItemTexts("", string.Format(ProfilerCultureInfo.CurrentCulture, "<{0:N0} roots>", count), rootFlags);

                }
                else
                    rootPathTexts = new RootPathItemTexts("", root.Text, rootFlags);
            }
            else
            {
                rootPathTexts = new RootPathItemTexts("", root.Text, rootFlags);
            }

            return rootPathTexts;

        }
        /// <summary>
        /// Single-root form: passes a count of 1, so GCHandle and Other roots are never grouped.
        /// </summary>
        public static RootPathItemTexts GetRootPathItemTexts(NameProvider nameProvider, RootReferrer root, ProfilerComparison comparison,
			bool gcHandleIdentificationEnabled)
		{
            return GetRootPathItemTexts(nameProvider, root, comparison, gcHandleIdentificationEnabled, 1);
        }


        /// <summary>
        /// Builds texts for a type-level path entry: namespace, then the type name with the lone
        /// instance id or an instance count, e.g. "Foo (3 instances)", then the reference fields
        /// without leading dots. A null entry or value gives default texts; includeGenericArgs adds
        /// square-bracket generic syntax.
        /// </summary>
        public static RootPathItemTexts GetRootPathItemTexts(NameProvider nameProvider, RootPathEntry<ManagedType> entry, bool includeGenericArgs)
		{
			if (entry == null || entry.Value == null)
				return new RootPathItemTexts();

			TypeNameOptions typeNameOptions = TypeNameOptions.FullName | TypeNameOptions.Interfaces;
			if (includeGenericArgs)
				typeNameOptions |= TypeNameOptions.SquareBracketsForGenerics;

			string typeName = entry.Value.TypeName.ToString(SyntaxLanguage.CSharp, typeNameOptions);

			TypeRootPathEntry typeEntry = entry as TypeRootPathEntry;
			string secondColumn;
			if (typeEntry != null)
			{
				if (typeEntry.InstancesCount == 1)
				{
					IList<TypeInstanceId> instances = typeEntry.GetInstances();
					secondColumn = String.Format(ProfilerCultureInfo.CurrentCulture, "{0} ({1})", typeName, instances[0]);
				}
				else
					secondColumn = String.Format(ProfilerCultureInfo.CurrentCulture, "{0} ({1:N0} instances)", typeName, typeEntry.InstancesCount);
			}
			else
				secondColumn = typeName;

			return new RootPathItemTexts(
				entry.Value.Namespace,
				secondColumn,
				GetReferenceFieldsText(nameProvider, entry.ReferenceFields, entry.ReferenceFieldsTruncated, false));
		}

		/// <summary>
		/// Resolves the entry's instance through the comparison and shows its type in the first two
		/// columns, and its id followed by the dotted field path in the third. An empty id, an
		/// unresolved instance or an instance without a type gives default texts.
		/// </summary>
		public static RootPathItemTexts GetRootPathItemTexts(NameProvider nameProvider, RootPathEntry<TypeInstanceId> entry,
			ProfilerComparison comparison)
		{
			if (entry == null || entry.Value == TypeInstanceId.Empty)
				return new RootPathItemTexts();

			TypeInstance valInstance = comparison.GetTypeInstance(entry.Value);
			if (valInstance == null || valInstance.ManagedType == null)
				return new RootPathItemTexts();

			return new RootPathItemTexts(
				nameProvider.GetNamespace(valInstance.ManagedType),
				nameProvider.GetNestedName(valInstance.ManagedType),
				String.Format(ProfilerCultureInfo.CurrentCulture, "{0}{1}", entry.Value, GetReferenceFieldsText(nameProvider, entry.ReferenceFields, entry.ReferenceFieldsTruncated, true)));
		}


		/// <summary>
		/// Joins up to MaxReferenceFields field names with ", " and appends ", ..." when more
		/// fields exist or the caller marks the list as truncated; e.g. 12 fields give the first 10
		/// then ", ...". A null or empty list gives "".
		/// </summary>
		public static string GetReferenceFieldsText(NameProvider nameProvider, IReadOnlyList<StructuredField> fields,
            bool fieldsTruncated, bool includeDot)
		{
			if (fields == null || fields.Count == 0) return "";

			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < fields.Count && i < MaxReferenceFields; i++)
			{
				if (sb.Length > 0)
					sb.Append(", ");

				StructuredField setField = fields[i];
				RuntimeType declaringType = setField.Field.DeclaringType;
				// With includeDot, every field gets a leading "." except those declared on array
				// types, whose names follow the instance text without a dot.
				if (includeDot)
					if (declaringType == null || !declaringType.IsArray)
						sb.Append(".");
				sb.Append(nameProvider.GetFullName(setField));
			}
			if (fields.Count > MaxReferenceFields | fieldsTruncated)
				sb.Append(", ...");

			return sb.ToString();
		}

		/// <summary>
		/// Single-field form of GetReferenceFieldsText using the same dot rule; a null field gives
		/// "".
		/// </summary>
		public static string GetReferenceFieldText(NameProvider nameProvider, StructuredField field, bool includeDot)
		{
			if (field == null) return "";

			StringBuilder sb = new StringBuilder();

			RuntimeType declaringType = field.Field.DeclaringType;
			if (includeDot)
				if (declaringType == null || !declaringType.IsArray)
					sb.Append(".");
			sb.Append(nameProvider.GetFullName(field));

			return sb.ToString();
		}

		/// <summary>
		/// Returns the field text only if every examined field renders identically, e.g. ".next"
		/// for [".next", ".next"] but "" for [".next", ".prev"]. At most MaxReferenceFields fields
		/// are compared, and a null or empty list gives "".
		/// </summary>
		public static string GetCommonReferenceFieldsText(NameProvider nameProvider, IList<StructuredField> fields, bool includeDot)
		{
            string commonFieldText = "";
			if (fields != null && fields.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < fields.Count && i < MaxReferenceFields; i++)
				{
                    StructuredField setField = fields[i];
                    string currentFieldText = nameProvider.GetFullName(setField);
                    RuntimeType declaringType = setField.Field.DeclaringType;
                    if (includeDot)
                        if (declaringType == null || !declaringType.IsArray)
                            currentFieldText = "." + currentFieldText;
                    if (i == 0)
                    {
                        commonFieldText = currentFieldText;
                    }
                    else
                    {
                        // The first mismatch clears the result and stops the loop, so a partial
                        // match never leaks through.
                        if (commonFieldText != currentFieldText)
                        {
                            commonFieldText = "";
                            break;
                        }
                    }
				}

			}

            return commonFieldText;
		}

		/// <summary>
		/// Doubles every "&lt;", e.g. "a&lt;b" becomes "a&lt;&lt;b"; all other characters are left
		/// unchanged.
		/// </summary>
		public static string DxHtmlEncode(string text)
		{
			// To escape < characters we duplicate < characters (since < are
			// used for the start of a markup tag.

			return text.Replace("<", "<<");
		}

		/// <summary>
		/// Returns the description of what each preset collects; Custom has an empty description
		/// and unlisted values throw ArgumentException.
		/// </summary>
		public static string GetProfilingLevelText(ProfilingLevel profilingLevel)
		{
			switch (profilingLevel)
			{
				case ProfilingLevel.VeryLow:
					return "No allocation call stacks, no instance tracking between snapshots, no disposable instances tracking, and no real-time data collection.";
				case ProfilingLevel.Low:
					return "Allocation call stacks (not instance specific), limited instance tracking between snapshots, and real-time data collection. No disposable instances tracking.";
				case ProfilingLevel.Medium:
					return "Instance specific allocation call stacks, full instance tracking, disposable instances tracking, and real-time data collection.";
				case ProfilingLevel.High:
					return "Instance specific allocation call stacks, full instance tracking, heap utilization tracking, disposable instances tracking, and real-time data collection.";
				case ProfilingLevel.Custom:
					return "";
				default:
					throw new ArgumentException("", "profilingLevel");
			}
		}

		/// <summary>
		/// Returns the display name of each preset; unlisted values throw ArgumentException.
		/// </summary>
		public static string GetProfilingLevelName(ProfilingLevel profilingLevel)
		{
			switch (profilingLevel)
			{
				case ProfilingLevel.VeryLow:
					return "Very low";
				case ProfilingLevel.Low:
					return "Low";
				case ProfilingLevel.Medium:
					return "Medium";
				case ProfilingLevel.High:
					return "High";
				case ProfilingLevel.Custom:
					return "Custom";
				default:
					throw new ArgumentException("", "profilingLevel");
			}
		}

		/// <summary>
		/// Exact, case-sensitive match against the six delta column names; any other name,
		/// including null, returns false.
		/// </summary>
		public static bool IsDeltaField(string fieldName)
		{
			if (fieldName == "DeltaLiveInstancesCount" ||
				fieldName == "DeltaLiveBytesCount" ||
				fieldName == "DeltaUndisposedInstancesCount" ||
				fieldName == "DeltaFinalizedInstancesCount" ||
				fieldName == "DeltaMemoryLeakInstancesCount" ||
				fieldName == "DeltaDisposedInstancesCount")
			{
				return true;
			}
			return false;
		}
	}
}
