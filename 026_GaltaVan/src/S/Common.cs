/*
 * Turns profiler data into display text for the memory views, so other views share one wording.
 * Instance summaries, type and base-type links, module and assembly names, enum and struct values,
 * and root-path segments come out as plain strings, HTML-backed FormattedText or RootPath values.
 * GetTypeInstanceDescription, GetStructureValueDescription and GetEnumValueName call each other to
 * describe nested values, reading field data through InstanceDataRetriever. The methods keep no
 * state between calls. Name lookups that throw are caught unless ExceptionManager calls the
 * exception fatal, and the method then falls back to a resource string.
 */
using System;
using System.IO;
using System.Reflection;
using GaltaVan.Diagnostics;
using GaltaVan.Drawing;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI.Plots;
using System.Collections.Generic;
using System.Globalization;
using GaltaVan.Collections;
using GaltaVan.Metadata;
using System.Text;

namespace S
{
    /// <summary>
    /// Stateless helpers. Every method reads only its arguments and the constants below.
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// Caps how many reference fields GetArrayReferenceString lists and GetCommonLeafName
        /// compares. With 12 fields, only the first 10 are used and ", ..." marks the rest.
        /// </summary>
        internal const int MaxStackTraceFrames = 10;
        /// <summary>
        /// Longest primitive value text, in characters, that GetTypeInstanceDescription keeps
        /// before it cuts the text and appends "...".
        /// </summary>
        const int MaxDataLength = 500;

        /// <summary>
        /// Type-name flags for short link text, such as the visible part of a type link. They keep
        /// namespace, declaring types and array brackets but leave out generic arguments.
        /// </summary>
        public const TypeNameOptions TypeNameOptionsShort = TypeNameOptions.ArrayBrackets |
            TypeNameOptions.Capitalize |
            TypeNameOptions.Namespace |
            TypeNameOptions.SpecialClasses |
            TypeNameOptions.DeclaringTypes;

        /// <summary>
        /// Same as TypeNameOptionsShort but without ArrayBrackets.
        /// </summary>
        public const TypeNameOptions TypeNameOptionsPlain = TypeNameOptions.Capitalize |
            TypeNameOptions.Namespace |
            TypeNameOptions.SpecialClasses |
            TypeNameOptions.DeclaringTypes;

        /// <summary>
        /// Adds generic-argument names, with their namespaces and declaring types, to the short
        /// flags. It is used for tooltips, where the full name has room.
        /// </summary>
        public const TypeNameOptions TypeNameOptionsLong = TypeNameOptionsShort |
            TypeNameOptions.GenericArguments |
            TypeNameOptions.GenericArgumentNamespaces |
            TypeNameOptions.GenericArgumentDeclaringTypes;

        /// <summary>
        /// Builds "Name, Version x" from the assembly's full name. A null assembly, or a name that
        /// AssemblyName can't parse, gives the unknown-version resource string.
        /// </summary>
        internal static string ToVersionString( ManagedAssembly assembly )
        {
            if( assembly != null )
            {
                try
                {
                    // Parsing the full name here lets a malformed name be caught below instead of
                    // reaching the caller.
                    AssemblyName asmName = new AssemblyName( assembly.FullName );
                    return string.Format( CultureInfo.InvariantCulture, "{0}, Version {1}",
                        asmName.Name, asmName.Version );
                }
                catch( Exception e )
                {
                    // Fatal exceptions are rethrown. Any other exception drops through to the
                    // fallback string.
                    if( ExceptionManager.IsFatalException( e ) )
                        throw;
                }
            }

            return Resources.StringResources.UnknownAssemblyVersion;
        }

        /// <summary>
        /// Builds the main text and the tooltip for one instance. The text holds sizes, age,
        /// address, array usage, an optional GC handle prefix and status icons. The tooltip holds
        /// held and reachable instance counts and a link to the type. A null instance gives plain
        /// placeholder texts full of "?".
        /// </summary>
        internal static TypeInstanceText GetTypeInstanceText( TypeInstance typeInstance,
                                                             ExtendedSize? gcHandlesSize, ExtendedSize? reachableSize, ProfilerComparison comparison, LinkMapper linkMapper )
        {
            if( typeInstance != null )
            {
                ManagedType mt = typeInstance.ManagedType;
                // The held-instances link is created only when a held size was given, so a null
                // gcHandlesSize gives plain tooltip text with no link.
                TypeInstanceLink link = null;
                if( gcHandlesSize != null )
                {
                    link = new TypeInstanceLink() { InstanceId = typeInstance.InstanceId };
                }

                string stringFormat;
                // GC handle pseudo types have no held size, so their formats leave out the Held
                // bytes part. They still use index {2} for reachable bytes because the same four
                // arguments are passed in every case.
                if( !mt.IsGCHandlePseudoType )
                {
                    // Age ({3}) is shown only when the comparison tracks instances fully.
                    // Otherwise the fourth argument is passed but unused.
                    if( !comparison.HasFullInstanceTracking )
                    {
                        stringFormat = "Instance bytes: {0:N0}; Held bytes: {1:N0}; Reachable bytes: {2:N0}";
                    }
                    else
                    {
                        stringFormat = "Instance bytes: {0:N0}; Held bytes: {1:N0}; Reachable bytes: {2:N0}; Age: {3}";
                    }
                }
                else
                {
                    if( !comparison.HasFullInstanceTracking )
                    {
                        stringFormat = "Instance bytes: {0:N0}; Reachable bytes: {2:N0}";
                    }
                    else
                    {
                        stringFormat = "Instance bytes: {0:N0}; Reachable bytes: {2:N0}; Age: {3}";
                    }
                }

                CultureInfo info = CultureInfo.InvariantCulture;
                // Passing false gives invariant N0 grouping. A null size turns into "?" for both
                // the byte count and the instance count.
                TypeSizeStrings gcHandlesSizes = new TypeSizeStrings( gcHandlesSize, false );
                TypeSizeStrings reachableSizes = new TypeSizeStrings( reachableSize, false );

                // Age is counted against the GC count of the instance's own runtime, so each
                // runtime in a comparison is aged separately.
                int gcCount = comparison.GetGcCount( typeInstance.Runtime );
                string text = string.Format( info, stringFormat, typeInstance.Size, gcHandlesSizes.X, reachableSizes.X, typeInstance.GetAge( gcCount ) );

                if( typeInstance != null )
                {
                    // The address is added only when the primary session recorded instance
                    // addresses, and it is written as lowercase hex after "0x".
                    if( comparison.PrimarySession.InstanceAddressesIncluded )
                    {
                        text += string.Format( info, "; Instance address: 0x{0:x}", typeInstance.InstanceAddress );
                    }

                    ArrayUsage? arrayUsage = typeInstance.GetArrayUsage();
                    if( arrayUsage != null )
                    {
                        string s;
                        int componentsCount = arrayUsage.Value.ComponentsCount;
                        int usedComponentsCount = arrayUsage.Value.UsedComponentsCount;
                        // Guards against dividing by zero. For example, 25 used of 100 slots gives
                        // 0.25, shown as a one-decimal percentage with "(25 of 100 slots in use)".
                        // A zero-length array reads "(empty)".
                        if( componentsCount > 0 )
                        {
                            s = string.Format( CultureInfo.InvariantCulture, "Array usage: {0:P1} ({1:N0} of {2:N0} slots in use)",
                                (double)usedComponentsCount / (double)componentsCount, usedComponentsCount, componentsCount );
                        }
                        else
                        {
                            s = "Array usage: (empty)";
                        }

                        text += "; " + s;
                    }
                }

                string linksText;
                if( !mt.IsGCHandlePseudoType )
                {
                    // The link is built around the "{0:N0}" placeholder first, and the Format call
                    // below then fills in the count. The counts are already formatted strings, so
                    // the N0 specifier has no effect on them.
                    if( link != null )
                    {
                        linksText = linkMapper.GetHtmlLink( "Held instances: {0:N0}", "Show held instances details", link ) +
                            "; Reachable instances: {1:N0}";
                    }
                    else
                    {
                        linksText = "Held instances: {0:N0}; Reachable instances: {1:N0}";
                    }

                    linksText = string.Format( CultureInfo.InvariantCulture,
                        linksText, gcHandlesSizes.P, reachableSizes.P );
                }
                else
                {
                    linksText = string.Format( CultureInfo.InvariantCulture, "Reachable instances: {0:N0}", reachableSizes.P );
                }

                // GC handle instances get their root flags put in front of the text. If the
                // comparison finds no referrer for the handle, the CollectorRootFromGCHandle flag
                // is shown instead.
                if( typeInstance.ManagedType.IsGCHandlePseudoType )
                {
                    GCHandleRootReferrer gcHandleRef = comparison.GetRootFromGCHandle( typeInstance.InstanceId );
                    RootFlags rootFlags;
                    if( gcHandleRef != null )
                        rootFlags = gcHandleRef.RootFlags;
                    else
                        rootFlags = RootFlags.CollectorRootFromGCHandle;
                    text = RootReferrer.GetRootFlagsText( CultureInfo.InvariantCulture, rootFlags, true ) + " GCHandle; " + text;
                }

                HtmlTextBuilder textBuilder = new HtmlTextBuilder();
                // The "new" icon appears only when the comparison carries new and removed data.
                // Without that data, IsNew would carry no meaning.
                if( comparison.HasNewAndRemovedData && typeInstance.IsNew )
                {
                    textBuilder.AddImgHtml16FromResource( "NewInstance.png", "New instance" );
                }

                if( typeInstance.IsDisposed )
                {
                    textBuilder.AddImgHtml16FromResource( "DisposedInstance.png", "Disposed instance" );
                }

                if( typeInstance.IsMemoryLeak )
                {
                    textBuilder.AddImgHtml16FromResource( "MemLeak.png", "Memory leak instance" );
                }

                textBuilder.WriteLiteral( text );

                // The tooltip starts with the instance counts and then, after a blank line, gives
                // the type as a link. The link shows the short name, shows the long name on hover,
                // and targets the managed type.
                HtmlTextBuilder tooltipBuilder = new HtmlTextBuilder();
                tooltipBuilder.WriteLiteral( linksText );

                if( mt != null )
                {
                    tooltipBuilder.WriteLiteral( "<br /><br />Type: " );
                    tooltipBuilder.WriteLiteral( linkMapper.GetHtmlLink(
                       FormattedText.HtmlEncode( mt.ToString( SyntaxLanguage.CSharp, Common.TypeNameOptionsShort ), false ),
                       FormattedText.HtmlEncode( mt.ToString( SyntaxLanguage.CSharp, Common.TypeNameOptionsLong ), false ),
                       mt ) );
                }

                return new TypeInstanceText()
                {
                    Text = FormattedText.FromHtml( textBuilder.ToString() ),
                    TooltipText = FormattedText.FromHtml( tooltipBuilder.ToString() )
                };
            }

            return new TypeInstanceText()
            {
                Text = FormattedText.FromPlain( "Instance bytes: ?; Held bytes: ?; Reachable bytes: ?" ),
                TooltipText = FormattedText.FromPlain( "Held instances: ?; Reachable instances: ?" )
            };
        }

        /// <summary>
        /// Holds pre-formatted text for an optional ExtendedSize. X is the byte count and P is the
        /// instance count, and both are "?" when the size is null.
        /// </summary>
        private struct TypeSizeStrings
        {
            internal string P;
            internal string X;

            internal TypeSizeStrings( ExtendedSize? typeSize, bool simpleStrings )
            {
                P = "?";
                X = "?";
                if( typeSize != null )
                {
                    // simpleStrings picks current-culture digits without grouping. Both callers in
                    // this class pass false, which gives invariant N0 grouping.
                    if( simpleStrings )
                    {
                        X = typeSize.Value.BytesCount.ToString(CultureInfo.CurrentCulture);
                        P = typeSize.Value.InstancesCount.ToString(CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        X = typeSize.Value.BytesCount.ToString("N0", CultureInfo.InvariantCulture);
                        P = typeSize.Value.InstancesCount.ToString("N0", CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the file names of the modules with ", ", for example "a.dll, b.dll". A null or
        /// empty array, or a path that makes Path.GetFileName throw a non-fatal exception, gives
        /// the unknown-module resource string.
        /// </summary>
        internal static string GetModuleName( UnmanagedModule[] modules )
        {
            if( modules != null && modules.Length > 0 )
            {
                try
                {
                    // One module is returned directly, so no StringBuilder is needed.
                    if( modules.Length == 1 )
                    {
                        return Path.GetFileName( modules[0].FullyQualifiedName );
                    }
                    else
                    {
                        StringBuilder text = new StringBuilder();
                        foreach( UnmanagedModule module in modules )
                        {
                            if( text.Length > 0 )
                                text.Append( ", " );
                            text.Append( Path.GetFileName( module.FullyQualifiedName ) );
                        }

                        return text.ToString();
                    }
                }
                catch( Exception e )
                {
                    if( ExceptionManager.IsFatalException( e ) )
                        throw;
                }
            }

            return Resources.StringResources.UnknownModuleName;
        }

        /// <summary>
        /// Single-module form of the method above, with the same fallback when the module is null
        /// or its path can't be read.
        /// </summary>
        internal static string GetModuleName( UnmanagedModule module )
        {
            if( module != null )
            {
                try
                {
                    return Path.GetFileName( module.FullyQualifiedName );
                }
                catch( Exception e )
                {
                    if( ExceptionManager.IsFatalException( e ) )
                        throw;
                }
            }

            return Resources.StringResources.UnknownModuleName;
        }

        /// <summary>
        /// Maps a visibility level to the label shown in the UI. Private and ManagedNext share the
        /// label "All". Any value that has no case throws ArgumentException.
        /// </summary>
        internal static string GetVisibilityText( FunctionVisibilityLevel visibilityLevel )
        {
            switch( visibilityLevel )
            {
                case FunctionVisibilityLevel.JustThisCode:
                    return "\"Just my code\"";
                case FunctionVisibilityLevel.Public:
                    return "Publically visible";
                case FunctionVisibilityLevel.Private:
                    return "All";
                case FunctionVisibilityLevel.ManagedNext:
                    return "All";
                case FunctionVisibilityLevel.SourceCode:
                    return "Source";
                default:
                    throw new ArgumentException( "Invalid visibility level", "visibilityLevel" );
            }
        }

        /// <summary>
        /// Maps an allocation-inclusion setting to its label. Values without a case throw
        /// ArgumentException.
        /// </summary>
        internal static string GetAllocationsText( IncludeAllocations includeAllocations )
        {
            switch( includeAllocations )
            {
                case IncludeAllocations.All:
                    return "Direct and all child allocations";
                case IncludeAllocations.Direct:
                    return "Direct allocations";
                case IncludeAllocations.DirectAndSkippedFrames:
                    return "Direct and skipped frames allocations";
                default:
                    throw new ArgumentException( "Invalid include allocations value", "includeAllocations" );
            }
        }

        /// <summary>
        /// Describes the base types of the session's first runtime type for this managed type. It
        /// gives "" for a null type or when the session maps it to no runtime types.
        /// </summary>
        internal static String GetTypeParentString( ManagedType managedType, ProfilerSession session )
        {
            if( managedType != null )
            {
                RuntimeType[] runtimeTypes = session.GetRuntimeTypes( managedType );
                if( runtimeTypes.Length > 0 )
                    return GetTypeParentString( runtimeTypes[0] );
            }
            return "";
        }

        /// <summary>
        /// Lists every base type, nearest first, joined by ", ". For example, a type deriving from
        /// B, which derives from Object, gives B's name and then Object's. Object itself gives
        /// "(none)", and a non-Object type with no known base gives "(unknown)".
        /// </summary>
        internal static String GetTypeParentString( RuntimeType runtimeType )
        {
            if( runtimeType.CorElementType == CorElementType.Object )
                return "(none)";

            if( runtimeType.BaseType == null )
                return "(unknown)";

            StringBuilder result = new StringBuilder();

            RuntimeType baseType;
            // The loop moves up one level each time and stops after the root type, whose BaseType
            // is null. The starting type itself is never written.
            while( runtimeType != null )
            {
                baseType = runtimeType.BaseType;
                if( baseType != null )
                {
                    if( result.Length > 0 )
                        result.Append( ", " );
                    result.Append( baseType.ToString( SyntaxLanguage.CSharp, TypeNameOptions.ArrayBrackets | TypeNameOptions.Capitalize | TypeNameOptions.Namespace | TypeNameOptions.SpecialClasses ) );
                }

                runtimeType = baseType;
            }

            return result.ToString();
        }

        /// <summary>
        /// HTML twin of GetTypeParentString. It takes the session's first runtime type, or gives
        /// empty plain text when there is none.
        /// </summary>
        internal static FormattedText GetTypeParent( ManagedType managedType, ProfilerSession session, LinkMapper linkMapper )
        {
            if( managedType != null )
            {
                RuntimeType[] runtimeTypes = session.GetRuntimeTypes( managedType );
                if( runtimeTypes.Length > 0 )
                    return GetTypeParent( runtimeTypes[0], linkMapper );
            }
            return FormattedText.FromPlain( "" );
        }

        /// <summary>
        /// Same base-type walk as GetTypeParentString, but each base becomes a link to its managed
        /// type. The link shows the short name and puts the long name in the tooltip. The two
        /// special cases give plain "(none)" and "(unknown)".
        /// </summary>
        internal static FormattedText GetTypeParent( RuntimeType runtimeType, LinkMapper linkMapper )
        {
            if( runtimeType.CorElementType == CorElementType.Object )
                return FormattedText.FromPlain( "(none)" );

            if( runtimeType.BaseType == null )
                return FormattedText.FromPlain( "(unknown)" );

            StringBuilder result = new StringBuilder();

            RuntimeType baseType;
            while( runtimeType != null )
            {
                baseType = runtimeType.BaseType;
                if( baseType != null )
                {
                    if( result.Length > 0 )
                        result.Append( ", " );
                    result.Append( linkMapper.GetHtmlLink(
                        FormattedText.HtmlEncode( baseType.ToString( SyntaxLanguage.CSharp, TypeNameOptions.ArrayBrackets | TypeNameOptions.Capitalize | TypeNameOptions.Namespace | TypeNameOptions.SpecialClasses ), false ),
                        FormattedText.HtmlEncode( baseType.ToString( SyntaxLanguage.CSharp, Common.TypeNameOptionsLong ), false ),
                        baseType.ManagedType ) );
                }

                runtimeType = baseType;
            }

            return FormattedText.FromHtml( result.ToString() );
        }


        /// <summary>
        /// Gives one link for the type, with a short name that includes array brackets and a long
        /// name as tooltip. Unlike GetTypeText, this method has no null check, so it expects a
        /// non-null type.
        /// </summary>
        internal static FormattedText GetTypeLinkText( ManagedType managedType, ProfilerSession session, LinkMapper linkMapper )
        {
            StringBuilder result = new StringBuilder();

            result.Append( linkMapper.GetHtmlLink(
                       FormattedText.HtmlEncode( managedType.ToString( SyntaxLanguage.CSharp, TypeNameOptions.ArrayBrackets | TypeNameOptions.Capitalize | TypeNameOptions.Namespace | TypeNameOptions.SpecialClasses ), false ),
                       FormattedText.HtmlEncode( managedType.ToString( SyntaxLanguage.CSharp, Common.TypeNameOptionsLong ), false ),
                       managedType ) );

            return FormattedText.FromHtml( result.ToString() );
        }

        /// <summary>
        /// Gives a type link using TypeNameOptionsShort with no tooltip. A null type gives the
        /// "none" resource text as plain text.
        /// </summary>
        internal static FormattedText GetTypeText( ManagedType managedType, ProfilerSession session, LinkMapper linkMapper )
        {
            if( managedType == null )
            {
                return FormattedText.FromPlain( Resources.StringResources.NoneOption );
            }
            else
            {
                StringBuilder result = new StringBuilder();

                result.Append( linkMapper.GetHtmlLink(
                     FormattedText.HtmlEncode( managedType.ToString( SyntaxLanguage.CSharp, Common.TypeNameOptionsShort ), false ),
                    (object)managedType ) );

                return FormattedText.FromHtml( result.ToString() );
            }
        }

        /// <summary>
        /// Converts an enum value to a name of a constant value.
        /// Null is returned if the enum constant could not be found.
        /// If the enum type is a flag enumeration (using System.FlagsAttribute), the value
        /// is decomposed into the names of its flags; null is returned if no flag matches.
        /// </summary>
        public static string GetEnumValueName( CorElementType elementType, EnumValueCollection enumValues, object value, NameProvider provider, bool fullNames )
        {
            // Every supported underlying type is widened to long so it can be compared with
            // EnumValue.Value. longArg records whether the value was signed, so any leftover text
            // can be formatted as I8 or U8.
            long longValue;
            bool longArg;
            switch( elementType )
            {
                case CorElementType.Boolean:
                case CorElementType.Char:
                case CorElementType.I1:
                case CorElementType.I2:
                case CorElementType.I4:
                case CorElementType.I8:
                case CorElementType.I:
                    longValue = ( (IConvertible)value ).ToInt64( null );
                    longArg = true;
                    break;
                case CorElementType.U1:
                case CorElementType.U2:
                case CorElementType.U4:
                case CorElementType.U8:
                case CorElementType.U:
                    // Unsigned values pass through ToUInt64 and are then reinterpreted as long, so
                    // the bits match how the enum constants are stored.
                    longValue = (long)( (IConvertible)value ).ToUInt64( null );
                    longArg = false;
                    break;
                default:
                    // Non-integral element types can't back an enum, so they give null, and
                    // callers fall back to plain value text.
                    return null;
            }

            // Find the first named. A constant with multiple names is returned as the
            // first name, so don't do any sorting that could change that behavior.
            foreach( EnumValue enumValue in enumValues )
            {
                if( enumValue.Value == longValue )
                {
                    return enumValue.FieldName;
                }
            }

            // Worked example with flags A=1, B=2 and value 7. No exact match exists, A and B both
            // match, and the remainder 4 leads to "A | B | " plus the provider's text for the
            // value.
            if( enumValues.IsFlags )
            {
                // Decompose the value into names, if it's a flagged enum
                StringBuilder text = new StringBuilder();
                long remainder = longValue;
                foreach( EnumValue enumValue in enumValues )
                {
                    // Skip zero, since it will always be a part of the string (as 0 & x == 0)
                    if( ( enumValue.Value != 0 ) && ( longValue & enumValue.Value ) == enumValue.Value )
                    {
                        if( text.Length > 0 )
                            text.Append( " | " );
                        text.Append( enumValue.FieldName );
                        // The remainder tracks bits that no named flag covers, and only those
                        // leftover bits trigger the numeric tail.
                        remainder &= ~enumValue.Value;
                    }
                }

                // The numeric tail is added only when at least one name matched, so a value with
                // no matching flags still gives null.
                if( remainder != 0 && text.Length > 0 )
                {
                    text.Append( " | " );
                    text.Append( provider.ValueToString( longArg ? CorElementType.I8 : CorElementType.U8, longArg ? (object)longValue : (object)(ulong)longValue, fullNames, CultureInfo.InvariantCulture ) );
                }
                if( text.Length > 0 )
                {
                    return text.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Sets two descriptions of an instance. One uses built-in type names and the FQ one uses
        /// full names with assembly. Options decide whether to include the id, value-type contents,
        /// type info and full names. A null instance gives "(null)" for both.
        /// </summary>
        public static void GetTypeInstanceDescription( ProfilerComparison comparison, NameProvider nameProvider, TypeInstance instance, TypeInstanceDescriptionOptions options, out string description, out string descriptionFQ )
        {
            if( instance == null )
            {
                description = descriptionFQ = "(null)";
                return;
            }

            // Without the id option, the id text is "", and each format below then prints only its
            // value part.
            string instanceId = options.IncludeInstanceId
                ? instance.InstanceId.ToString( "", NumberFormatInfo.InvariantInfo )
                : "";
            description = null;
            descriptionFQ = null;

            RuntimeType runtimeType = instance.RuntimeType;

            // A primitive is described by its single stored field. When data is missing or the
            // field count isn't exactly one, description stays null and the type-info fallback at
            // the end takes over.
            if( runtimeType.IsPrimitive )
            {
                if( instance.HasInstanceData )
                {
                    InstanceDataRetriever retriever = new InstanceDataRetriever( comparison );
                    RetrievedFieldDataCollection rfdc = retriever.RetrieveFields( instance.InstanceId );
                    if( rfdc.Count == 1 )
                    {
                        RetrievedFieldData rfd = rfdc[0];
                        string f;
                        if( rfd.Field.ElementType == CorElementType.String )
                        {
                            // Strings are quoted and other values are put in braces, which the
                            // doubled braces in the format escape. With an id this gives `id
                            // "text"` or `id {5}`, and without one it gives just the value.
                            f = options.IncludeInstanceId ? "{0} \"{1}\"" : "{1}";
                        }
                        else
                        {
                            f = options.IncludeInstanceId ? "{0} {{{1}}}" : "{1}";
                        }
                        string s = nameProvider.ValueToString( rfd.Field.ElementType, rfd.Value, options.IncludeFullNames, CultureInfo.InvariantCulture );
                        // Long values are cut to MaxDataLength characters, so a 700-character
                        // string shows its first 500 followed by "...".
                        if( s.Length > MaxDataLength )
                        {
                            s = s.Substring( 0, MaxDataLength ) + "...";
                        }
                        description = string.Format( CultureInfo.InvariantCulture, f, instanceId, s );
                        descriptionFQ = description;
                    }
                }
            }
            else if( options.IncludeValueTypeValues && runtimeType.IsValueType && instance.HasInstanceData )
            {
                InstanceDataRetriever retriever = new InstanceDataRetriever( comparison );
                RetrievedFieldDataCollection rfdc = retriever.RetrieveFields( instance.InstanceId );

                if( rfdc.Count >= 1 )
                {
                    EnumValueCollection enumValues = comparison.PrimarySession.GetEnumValues( runtimeType.ManagedType );
                    // A type the session knows as an enum, holding one backing field, is shown by
                    // constant name. Using the struct path instead would print the backing field's
                    // name rather than the constant.
                    if( enumValues != null && rfdc.Count == 1 )
                    {
                        // It's a enum. We cannot just print this structure's tostring, as it would only print
                        // the field's name
                        CorElementType valueType = rfdc[0].Field.ElementType;
                        object value = rfdc[0].Value;

                        // Convert value back to enum (in string) form
                        description = descriptionFQ = GetEnumValueName( valueType, enumValues, value, nameProvider, options.IncludeFullNames );
                        // Values that match no constant or flag fall back to the provider's plain
                        // text for the number.
                        if( description == null )
                            description = descriptionFQ = nameProvider.ValueToString( valueType, value, options.IncludeFullNames, CultureInfo.InvariantCulture );
                        string f = options.IncludeInstanceId ? "{0} {{{1}}}" : "{1}";
                        description = string.Format( CultureInfo.InvariantCulture, f, instanceId, description );
                        descriptionFQ = string.Format( CultureInfo.InvariantCulture, f, instanceId, descriptionFQ );
                    }
                    else
                    {
                        // Any other struct is shown as "{field=value ...}" with the id in front
                        // when requested.
                        GetStructureValueDescription( comparison, nameProvider, rfdc, options.IncludeFullNames, out description, out descriptionFQ );
                        string f = options.IncludeInstanceId ? "{0} {1}" : "{1}";
                        description = string.Format( CultureInfo.InvariantCulture, f, instanceId, description );
                        descriptionFQ = string.Format( CultureInfo.InvariantCulture, f, instanceId, descriptionFQ );
                    }
                }
                else
                {
                    // Empty value type
                    description = descriptionFQ = instanceId;
                }
            }

            // Fallback for everything not described above: the id with the type name in braces, or
            // only the id when type info isn't wanted.
            if( description == null )
            {
                if( options.IncludeTypeInfo )
                {
                    string f = options.IncludeInstanceId ? "{0} {{{1}}}" : "{1}";
                    string builtInTypeName = nameProvider.GetBuiltInTypeName( runtimeType );
                    string fullTypeName = nameProvider.GetFullNameWithAssembly( runtimeType );

                    // For GC handle pseudo types, the type name becomes "<flags GCHandle>" when
                    // the handle's root flags give any text. Both the short and the full form use
                    // this name.
                    if( runtimeType.IsGCHandlePseudoType )
                    {
                        GCHandleRootReferrer gcHandle = comparison.GetRootFromGCHandle( instance.InstanceId );
                        if( gcHandle != null )
                        {
                            string rootFlags = RootReferrer.GetRootFlagsText( CultureInfo.InvariantCulture, gcHandle.RootFlags, false );
                            if( rootFlags.Length > 0 )
                            {
                                string gcHandleTypeName = string.Format( CultureInfo.InvariantCulture, "<{0} GCHandle>", rootFlags );
                                fullTypeName = gcHandleTypeName;
                                builtInTypeName = gcHandleTypeName;
                            }
                        }
                    }

                    description = string.Format( CultureInfo.InvariantCulture, f, instanceId, builtInTypeName );
                    descriptionFQ = string.Format( CultureInfo.InvariantCulture, f, instanceId, fullTypeName );
                }
                else
                {
                    description = descriptionFQ = instanceId;
                }
            }
        }

        /// <summary>
        /// Writes fields as "{name=value name=value}" into the short and the FQ buffer side by
        /// side. The two outputs differ only where a nested instance description differs. Null
        /// dataFields gives "{}".
        /// </summary>
        internal static void GetStructureValueDescription( ProfilerComparison comparison, NameProvider nameProvider, IList<RetrievedFieldData> dataFields, bool enums, out string description, out string descriptionFQ )
        {
            StringBuilder buffer = new StringBuilder();
            StringBuilder bufferFQ = new StringBuilder();
            buffer.Append( "{" );
            bufferFQ.Append( "{" );

            bool first = true;
            if( dataFields != null )
            {
                foreach( RetrievedFieldData rfd in dataFields )
                {
                    string value;
                    string valueFQ;

                    // Fields that hold an instance are described recursively with the id and with
                    // value-type values, so nested structs are expanded.
                    TypeInstance instance = rfd.Value as TypeInstance;
                    if( instance != null )
                    {
                        GetTypeInstanceDescription( comparison, nameProvider, instance, new TypeInstanceDescriptionOptions() { IncludeInstanceId = true, IncludeValueTypeValues = true, IncludeFullNames = enums }, out value, out valueFQ );
                    }
                    else if( rfd.Field.ElementType == CorElementType.ValueType )
                    {
                        // Inline struct fields recurse on their sub-fields, sorted by GetFields.
                        // The recursion ends when a field has no sub-fields.
                        GetStructureValueDescription( comparison, nameProvider, GetFields( rfd.SubFields, true ), enums, out value, out valueFQ );
                    }
                    else
                    {
                        // The enums flag is passed to the provider in its full-names position.
                        value = valueFQ = nameProvider.ValueToString( rfd.Field.ElementType, rfd.Value, enums, CultureInfo.InvariantCulture );
                    }

                    if( !first )
                    {
                        buffer.Append( ' ' );
                        bufferFQ.Append( ' ' );
                    }

                    buffer.Append( rfd.Field.Name );
                    buffer.Append( '=' );
                    buffer.Append( value );

                    bufferFQ.Append( rfd.Field.Name );
                    bufferFQ.Append( '=' );
                    bufferFQ.Append( valueFQ );

                    first = false;
                }
            }

            buffer.Append( "}" );
            bufferFQ.Append( "}" );

            description = buffer.ToString();
            descriptionFQ = bufferFQ.ToString();
        }

        /// <summary>
        /// Copies the fields into a new array, so sorting never reorders the caller's list. A null
        /// list gives a shared empty array.
        /// </summary>
        private static RetrievedFieldData[] GetFields( IList<RetrievedFieldData> fields, bool sort )
        {
            if( fields == null )
                return ArrayUtilities<RetrievedFieldData>.Empty;

            RetrievedFieldData[] sortedFields = new RetrievedFieldData[fields.Count];
            fields.CopyTo( sortedFields, 0 );
            if( sort )
            {
                //sort
                Array.Sort( sortedFields,
                    delegate( RetrievedFieldData a, RetrievedFieldData b )
                    {
                        if( a == b )
                            return 0;
                        if( a == null )
                            return 1;

                        if( a.Field.IsPseudoField != b.Field.IsPseudoField )
                        {
                            if( a.Field.IsPseudoField )
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        return a.Field.Name.CompareTo( b.Field.Name );
                    } );
            }
            return sortedFields;
        }

        /// <summary>
        /// Turns one root referrer into a RootPath of namespace, type part and member part. Static
        /// fields, methods, GC handles and unhandled roots each get their own layout. Root-flag
        /// text, when there is any, is added in braces.
        /// </summary>
        internal static RootPath GetRootPath( NameProvider nameProvider, RootReferrer rootReferrer, ProfilerComparison comparison, bool includeInstanceId, int gcHandleCount )
        {
            string suffix = RootReferrer.GetRootFlagsText( CultureInfo.InvariantCulture, rootReferrer.RootFlags, false );
            if( suffix.Length > 0 )
            {
                suffix = "{" + suffix + "}";
            }

            RootPath refPath = null;
            // A static field root shows the declaring type's namespace and nested name with the
            // field name. Without a declaring type, only the field name is kept.
            if( rootReferrer is StaticRootReferrer )
            {
                TypeField typeField = ( (StaticRootReferrer)rootReferrer ).Field;
                if( typeField != null && typeField.DeclaringType != null )
                {
                    refPath = new RootPath( nameProvider.GetNamespace( typeField.DeclaringType ), nameProvider.GetNestedName( typeField.DeclaringType ), nameProvider.GetName( typeField ) );
                }
                if( refPath == null )
                {
                    refPath = new RootPath( "", "", nameProvider.GetName( typeField ) );
                }
            }
            else if( rootReferrer is MethodRootReferrer )
            {
                // For a method root the member part is the C# signature with parameter names,
                // followed by the flag suffix. The namespace and type parts come only from a
                // ManagedMethod that has a declaring type.
                FunctionBase function = ( (MethodRootReferrer)rootReferrer ).Function;
                ManagedMethod ctor = function as ManagedMethod;
                string methodName = function.ToString( CultureInfo.InvariantCulture, FunctionStringOptions.NamesInSignatures, SyntaxLanguage.CSharp );
                if( suffix.Length > 0 )
                    methodName += " " + suffix;
                if( ctor != null && ctor.DeclaringType != null )
                {
                    refPath = new RootPath( nameProvider.GetNamespace( ctor.DeclaringType ), nameProvider.GetNestedName( ctor.DeclaringType ), methodName );
                }
                else
                {
                    refPath = new RootPath( "", "", methodName );
                }
            }
            else if( rootReferrer is GCHandleRootReferrer && includeInstanceId )
            {
                GCHandleRootReferrer gcHandleRef = (GCHandleRootReferrer)rootReferrer;
                // A single handle shows its instance id and the instance's type, or the
                // unknown-type resource when the comparison can't find the instance. Several
                // handles show a count instead, for example "<3 GCHandles>".
                if( gcHandleCount == 1 )
                {
                    TypeInstanceId instanceId = gcHandleRef.GcHandleInstanceId;
                    if( instanceId != TypeInstanceId.Empty )
                    {
                        TypeInstance typeInstance = comparison.GetTypeInstance( instanceId );
                        string instanceIdText = instanceId.ToString( "", CultureInfo.InvariantCulture );
                        if( suffix.Length > 0 )
                            instanceIdText = instanceIdText + " " + suffix;

                        if( typeInstance != null )
                        {
                            refPath = new RootPath( "", nameProvider.GetNestedName( typeInstance.ManagedType ), instanceIdText );
                        }
                        else
                        {
                            refPath = new RootPath( "", Resources.StringResources.UnknownTypeName, instanceIdText );
                        }
                    }
                    else
                    {
                        refPath = new RootPath( "", "<GCHandle>", suffix );
                    }
                }
                else
                {
                    refPath = new RootPath( "", string.Format( CultureInfo.InvariantCulture, "<{0:N0} GCHandles>", gcHandleCount ), suffix );
                }
            }
            else if( rootReferrer.RootType == RootType.Unhandled )
            {
                // Unhandled roots are merged into one "<N roots>" entry when more than one is
                // counted.
                if( gcHandleCount > 1 )
                {
                    refPath = new RootPath( "", string.Format( CultureInfo.InvariantCulture, "<{0:N0} roots>", gcHandleCount ), suffix );
                }
                else
                {
                    refPath = new RootPath( "", rootReferrer.Text, suffix );
                }
            }
            else
            {
                refPath = new RootPath( "", rootReferrer.Text, suffix );

            }

            return refPath;
        }

        /// <summary>
        /// Single-root form: it passes a count of 1, so GC handle roots show their own instance.
        /// </summary>
        internal static RootPath GetRootPath( NameProvider nameProvider, RootReferrer rootReferrer, ProfilerComparison comparison, bool includeInstanceId )
        {
            return GetRootPath( nameProvider, rootReferrer, comparison, includeInstanceId, 1 );
        }

        /// <summary>
        /// Builds a path segment for a type-level root path. A null entry or null value gives an
        /// empty RootPath. The member part lists the reference fields without a leading dot.
        /// </summary>
        internal static RootPath GetRootPath( NameProvider nameProvider, RootPathEntry<ManagedType> pathEntry, bool includeValueTypes )
        {
            if( pathEntry == null || pathEntry.Value == null )
                return new RootPath();

            TypeNameOptions typeNameOptions = TypeNameOptions.Capitalize | TypeNameOptions.Namespace | TypeNameOptions.SpecialClasses;
            if( includeValueTypes )
            {
                typeNameOptions |= TypeNameOptions.ArrayBrackets;
            }
            string nameText = pathEntry.Value.TypeName.ToString( SyntaxLanguage.CSharp, typeNameOptions );

            TypeRootPathEntry staticEntry = pathEntry as TypeRootPathEntry;
            string text;
            if( staticEntry != null )
            {
                // A type entry with exactly one instance shows that instance's id in parentheses.
                // Otherwise it shows the count, for example "(12 instances)".
                if( staticEntry.InstancesCount == 1 )
                {
                    IList<TypeInstanceId> ids = staticEntry.GetInstances();
                    text = string.Format( CultureInfo.InvariantCulture, "{0} ({1})", nameText, ids[0] );
                }
                else
                {
                    text = string.Format( CultureInfo.InvariantCulture, "{0} ({1:N0} instances)", nameText, staticEntry.InstancesCount );
                }
            }
            else
            {
                text = nameText;
            }

            return new RootPath( pathEntry.Value.Namespace, text, GetArrayReferenceString( nameProvider, pathEntry.ReferenceFields, pathEntry.ReferenceFieldsTruncated, false ) );
        }

        /// <summary>
        /// Builds a path segment for an instance-level root path: the type's namespace and nested
        /// name, then the id followed by dotted reference fields. An empty id, or an instance the
        /// comparison can't find or type, gives an empty RootPath.
        /// </summary>
        internal static RootPath GetRootPath( NameProvider nameProvider, RootPathEntry<TypeInstanceId> pathEntry, ProfilerComparison comparison )
        {
            if( pathEntry == null || pathEntry.Value == TypeInstanceId.Empty )
                return new RootPath();

            TypeInstance typeInstance = comparison.GetTypeInstance( pathEntry.Value );
            if( typeInstance == null || typeInstance.ManagedType == null )
            {
                return new RootPath();
            }

            return new RootPath( nameProvider.GetNamespace( typeInstance.ManagedType ),
                nameProvider.GetNestedName( typeInstance.ManagedType ),
                string.Format( CultureInfo.InvariantCulture, "{0}{1}",
                    pathEntry.Value,
                    GetArrayReferenceString( nameProvider, pathEntry.ReferenceFields, pathEntry.ReferenceFieldsTruncated, true ) ) );
        }

        /// <summary>
        /// Joins the full names of up to MaxStackTraceFrames reference fields with ", ". ", ..." is
        /// added when more fields exist or the caller marks the list as truncated. A null or empty
        /// list gives "".
        /// </summary>
        internal static string GetArrayReferenceString( NameProvider nameProvider, IList<StructuredField> referenceFields, bool referencesTruncated, bool prefixFirstField )
        {
            if( referenceFields == null || referenceFields.Count == 0 )
                return "";

            StringBuilder buffer = new StringBuilder();
            for( int i = 0; i < referenceFields.Count && i < MaxStackTraceFrames; i++ )
            {
                if( buffer.Length > 0 )
                    buffer.Append( ", " );
                StructuredField handle = referenceFields[i];
                RuntimeType ownerType = handle.Field.DeclaringType;
                // When prefixing is on, every listed field gets "." except fields declared by an
                // array type, whose element names are written without a dot.
                if( prefixFirstField )
                {
                    if( ownerType == null || !ownerType.IsArray )
                        buffer.Append( "." );
                }
                buffer.Append( nameProvider.GetFullName( handle ) );
            }
            if( referenceFields.Count > MaxStackTraceFrames || referencesTruncated )
            {
                buffer.Append( ", ..." );
            }

            return buffer.ToString();
        }


        /// <summary>
        /// Single-field form of the method above with the same dot rule. A null field gives "".
        /// </summary>
        internal static string GetArrayReferenceString( NameProvider nameProvider, StructuredField structuredField, bool prefixFirstField )
        {
            if( structuredField == null )
                return "";

            StringBuilder buffer = new StringBuilder();

            RuntimeType ownerType = structuredField.Field.DeclaringType;
            if( prefixFirstField )
            {
                if( ownerType == null || !ownerType.IsArray )
                    buffer.Append( "." );
            }
            buffer.Append( nameProvider.GetFullName( structuredField ) );

            return buffer.ToString();
        }

        /// <summary>
        /// Gives the shared name when all of the first MaxStackTraceFrames fields resolve to the
        /// same name, dot rule included. Any difference, or an empty or null list, gives "".
        /// </summary>
        internal static string GetCommonLeafName( NameProvider nameProvider, IList<StructuredField> referenceFields, bool prefixFields )
        {
            string commonName = "";
            if( referenceFields != null && referenceFields.Count > 0 )
            {
                for( int i = 0; i < referenceFields.Count && i < MaxStackTraceFrames; i++ )
                {
                    StructuredField handle = referenceFields[i];
                    string name = nameProvider.GetFullName( handle );

                    RuntimeType ownerType = handle.Field.DeclaringType;

                    if( prefixFields )
                    {
                        if( ownerType == null || !ownerType.IsArray )
                            name = "." + name;
                    }

                    if( i == 0 )
                        commonName = name;
                    else if( commonName != name )
                    {
                        commonName = "";
                        break;
                    }
                }
            }

            return commonName;
        }

        /// <summary>
        /// Doubles every "&lt;", so "List&lt;int&gt;" becomes "List&lt;&lt;int&gt;".
        /// </summary>
        internal static string MarkupString( String text )
        {
            return text.Replace( "<", "<<" );
        }

        /// <summary>
        /// Gives HTML help text for each preset profiling level. Custom has no fixed description
        /// and gives "". Values without a case throw ArgumentException.
        /// </summary>
        internal static String GetProfilingLevelHelpText( ProfilingLevel level )
        {
            switch( level )
            {
                case ProfilingLevel.VeryLow:
                    return "<b>Very low:</b> No allocation call stacks, no instance tracking between snapshots, no disposable instances tracking, and no real-time data collection.";
                case ProfilingLevel.Low:
                    return "<b>Low:</b> Allocation call stacks (not instance specific), limited instance tracking between snapshots, and real-time data collection. No disposable instances tracking.";
                case ProfilingLevel.Medium:
                    return "<b>Medium:</b> Instance specific allocation call stacks, full instance tracking, disposable instances tracking, and real-time data collection.";
                case ProfilingLevel.High:
                    return "<b>High:</b> Instance specific allocation call stacks, full instance tracking, heap utilization tracking, disposable instances tracking, and real-time data collection.";
                case ProfilingLevel.Custom:
                    return "";
                default:
                    throw new ArgumentException( "", "profilingLevel" );
            }
        }
    }
}
