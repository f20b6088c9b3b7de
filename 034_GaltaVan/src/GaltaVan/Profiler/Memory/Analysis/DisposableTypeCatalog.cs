/*
 * Keeps a catalog of disposable type descriptions, read from XML and optionally merged with types
 * found by reflection in loaded assemblies, and answers lookups and dispose-method questions about
 * them. Entries live in a dictionary keyed by type full name plus the lowercased simple assembly
 * name, with no version, so every lookup must build its key through the same TypeName and
 * LowerAssemblyName helpers. Read, or the constructor that calls it, fills the entries.
 * ProcessAssembly links entries to runtime types, which GetDisposabilityDetectionInfo and
 * GetBaseTypeInfo need in order to walk base classes and reflect over Dispose methods. WriteXml
 * writes the entries back grouped by assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text;
using System.Xml;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Works with one info per key: ProcessAssembly, WriteXml and both Find methods throw
    /// NotImplementedException on a key holding more than one, while FindByType and GetBaseTypeInfo
    /// return null instead.
    /// </summary>
    internal class DisposableTypeCatalog
    {
        /// <summary>
        /// Cached flat view for Disposables; null means it must be rebuilt, and ProcessAssembly
        /// sets it back to null when it adds an entry.
        /// </summary>
        private ReadOnlyCollection<DisposableTypeInfo> allTypes;

        /// <summary>
        /// Main index, keyed like "System.IO.Stream, mscorlib": type full name, a comma and a
        /// space, then the simple assembly name lowercased; the type name keeps its case.
        /// </summary>
        private Dictionary<string, CompactList<DisposableTypeInfo>> dict = new Dictionary<string, CompactList<DisposableTypeInfo>>();
        /// <summary>
        /// Links an info to the runtime Type it describes; only ProcessAssembly fills it, so infos
        /// read from XML without a successful assembly scan have no entry here.
        /// </summary>
        private Dictionary<DisposableTypeInfo, Type> types = new Dictionary<DisposableTypeInfo, Type>();
        /// <summary>
        /// Secondary index by bare type name, filled by ReadAssemblySection only for names starting
        /// with "System."; Find(string) searches it.
        /// </summary>
        private Dictionary<string, CompactList<DisposableTypeInfo>> shortDict = new Dictionary<string, CompactList<DisposableTypeInfo>>();

        public DisposableTypeCatalog()
        {
        }

        /// <summary>
        /// Builds and immediately fills the catalog, so reader must be positioned at a
        /// DisposableTypes element.
        /// </summary>
        public DisposableTypeCatalog(HierarchicalReader reader, bool scanAssemblies)
        {
            this.Read(reader, scanAssemblies);
        }

        /// <summary>
        /// Reads the type info from the specified reader.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <param name="scanAssemblies">Whether the referenced assemblies should be loaded and scanned.</param>
        public void Read(HierarchicalReader reader, bool scanAssemblies)
        {
            TraceHelper.Enter();
            try
            {
                // Each child up to the end element is handed to ReadAssemblySection, which
                // consumes the child through its end tag, so the loop moves forward.
                reader.Reader.ReadStartElement("DisposableTypes");
                while (reader.Reader.MoveToContent() != XmlNodeType.EndElement)
                {
                    this.ReadAssemblySection(reader, scanAssemblies);
                }

                reader.Reader.ReadEndElement();
            }
            finally
            {
                TraceHelper.Leave();
            }
        }

        /// <summary>
        /// Collects extra dispose method names along the base-class chain, then reflects over the
        /// linked type's own methods. Names gathered from base-class entries are still looked up on
        /// info's own type, and FindMethod accepts only methods that type declares.
        /// </summary>
        public DisposabilityDetectionInfo GetDisposabilityDetectionInfo(DisposableTypeInfo info)
        {
            // Used as a set: only keys matter, so a name listed at several levels of the chain
            // appears once.
            var additionalMethodsSet = new Dictionary<string, bool>();
            bool unsafeCallToSuppress = false;
            bool suppressionFactsUnavailable = false;
            DisposableTypeInfo currentInfo = info;
            // The walk ends when a level has no type link, no base type, or a base without exactly
            // one catalog entry; the first and last of these also set suppressionFactsUnavailable.
            while (currentInfo != null)
            {
                string additionalMethods = currentInfo.AdditionalDisposeMethods;
                if (additionalMethods.Length > 0)
                {
                    // Entries are ';'-separated and spaces are stripped, so "Release( bool )"
                    // becomes "Release(bool)". A trailing ';' adds an empty key, which FindMethod
                    // cannot parse and so yields no method.
                    foreach (var additionalMethod in additionalMethods.Split(';'))
                    {
                        var pureAdditionalMethod = additionalMethod.Replace(" ", "");
                        additionalMethodsSet[pureAdditionalMethod] = true;
                    }
                }

                // Substitute methods join the same set, so from here on they are handled exactly
                // like additional ones.
                string substituteDisposeMethod = currentInfo.SubstituteDisposeMethods;
                if (substituteDisposeMethod.Length > 0)
                {
                    foreach (var substDisposeMethod in substituteDisposeMethod.Split(';'))
                    {
                        var pureSubstDisposeMethod = substDisposeMethod.Replace(" ", "");
                        additionalMethodsSet[pureSubstDisposeMethod] = true;
                    }
                }

                DisposableTypeInfo baseTypeInfo = null;
                if (this.types.TryGetValue(currentInfo, out Type type))
                {
                    Type baseType = type.BaseType;
                    if (baseType != null)
                    {
                        baseTypeInfo = this.FindByType(baseType);
                        if (baseTypeInfo == null)
                        {
                            // We've encountered a missing base class, meaning that we can't
                            // guarantee that the set of additional methods are sufficient.
                            suppressionFactsUnavailable = true;
                        }
                    }
                }
                else
                {
                    // This type-info doesn't have a type link, meaning that we can't
                    // guarantee that the set of additional methods are sufficient.
                    suppressionFactsUnavailable = true;
                }

                currentInfo = baseTypeInfo;
            }

            // With a type link the result comes from reflection; without one, only the gathered
            // names are returned.
            if (this.types.TryGetValue(info, out Type implementingType))
            {
                // unsafeCallToSuppress comes back true when a listed name resolved to a method not
                // already found as a standard Dispose method.
                MethodInfo[] disposeMethods = DisposeFinder.FindDisposeMethods(implementingType, additionalMethodsSet.Keys, out unsafeCallToSuppress);

                string[] invokedMethodsSignatures = new string[disposeMethods.Length];
                bool safeDisposalPattern = true;
                for (int i = 0; i < disposeMethods.Length; i++)
                {
                    var disposeMethod = disposeMethods[i];
                    // Signatures use the Name(bool,int) format that FindMethod parses.
                    invokedMethodsSignatures[i] = GetMethodSignature(disposeMethod);

                    MethodBody methodBody = null;
                    try
                    {
                        methodBody = disposeMethod.GetMethodBody();
                    }
                    catch (Exception)
                    {
                        // The method body could not be retrieved, so the disposal
                        // pattern cannot be considered safe.
                        safeDisposalPattern = false;
                    }

                    // A null body, as for an abstract method, leaves the flag unchanged.
                    if (methodBody != null)
                    {
                        byte[] methodIL = methodBody.GetILAsByteArray();
                        // A one-byte body leaves the flag as it is; a longer body whose first byte
                        // is not 42 marks the pattern unsafe, and once false it stays false for
                        // the remaining methods.
                        if (methodIL.Length > 1)
                        {
                            if (methodIL[0] != 42)
                            {
                                safeDisposalPattern = false;
                            }
                        }
                    }
                }

                // Sorting makes the order independent of reflection order; the fallback result
                // below is not sorted.
                Array.Sort(invokedMethodsSignatures);

                return new DisposabilityDetectionInfo(invokedMethodsSignatures, suppressionFactsUnavailable,
                                                      unsafeCallToSuppress, safeDisposalPattern);
            }

            // Fallback when nothing could be reflected: the flags are fixed at true, false, false.
            var pureAdditionalMethodsArray = new string[additionalMethodsSet.Count];
            additionalMethodsSet.Keys.CopyTo(pureAdditionalMethodsArray, 0);
            return new DisposabilityDetectionInfo(pureAdditionalMethodsArray, true, false, false);
        }

        /// <summary>
        /// Reads one DisposableAssemblyInfo element: every child becomes an info indexed in dict,
        /// then the named assembly is optionally loaded and scanned, and finally the end tag is
        /// consumed.
        /// </summary>
        private void ReadAssemblySection(HierarchicalReader reader, bool scanAssembly)
        {
            XmlReader xmlReader = reader.Reader;

            string assemblyName = reader.ReadStartElementAndAttribute("DisposableAssemblyInfo", "AssemblyName");
            string loweredAssemblyName = LowerAssemblyName(new AssemblyName(assemblyName), false);

            while (xmlReader.MoveToContent() != XmlNodeType.EndElement)
            {
                DisposableTypeInfo typeInfo = new DisposableTypeInfo(reader, loweredAssemblyName);

                CompactList<DisposableTypeInfo> versionedInfo;
                // Lowercasing here matches TypeName, so keys built while reading agree with keys
                // built from reflected types.
                string nameKey = typeInfo.TypeName + ", " + loweredAssemblyName.ToLowerInvariant();
                // A missing key yields the default list, which Add starts; the list is stored back
                // so dict holds the updated value. A repeated key gives a list of two, which
                // ProcessAssembly and WriteXml later reject.
                this.dict.TryGetValue(nameKey, out versionedInfo);
                
                versionedInfo.Add(typeInfo);
                this.dict[nameKey] = versionedInfo;

                // Only System types get a short-name entry, sharing the value stored in dict at
                // this point.
                if (typeInfo.TypeName.StartsWith("System."))
                {
                    this.shortDict[typeInfo.TypeName] = versionedInfo;
                }
            }

            if (scanAssembly)
            {
                try
                {
                    // Loads by the attribute's full name with a neutral culture appended; any
                    // exception from loading or from ProcessAssembly is swallowed, leaving this
                    // section's infos without type links.
                    Assembly assembly = Assembly.Load(assemblyName + ", Culture=neutral");
                    this.ProcessAssembly(assembly);
                }
                catch (Exception)
                {
                    // Problem loading assembly, can't process. 
                }
            }

            reader.Reader.ReadEndElement();
        }

        /// <summary>
        /// Links each disposable type in assembly to its info, creating an info when the key is
        /// new. A key already holding exactly one info gets the assembly version assigned.
        /// Processing the same assembly twice reaches types.Add with an info already present and
        /// throws there.
        /// </summary>
        public void ProcessAssembly(Assembly assembly)
        {
            var assemblyName = new AssemblyName(assembly.FullName);
            string loweredAssemblyName = LowerAssemblyName(assemblyName, false);
            Version version = assemblyName.Version;
            
            var disposableTypes = DisposeFinder.GetDisposableTypes(assembly);
            foreach (var disposableType in disposableTypes)
            {
                string nameKey = TypeName(disposableType, loweredAssemblyName);
                
                DisposableTypeInfo target;

                CompactList<DisposableTypeInfo> versionList;
                if (this.dict.TryGetValue(nameKey, out versionList))
                {
                    if (versionList.Count != 1)
                    {
                        throw new NotImplementedException("Multiple infos for a single type not implemented");
                    }

                    target = versionList[0];
                    target.Assign(version);
                }
                else
                {
                    // New infos go only into dict, not shortDict, so Find(string) never returns
                    // them; clearing the cache makes Disposables include them.
                    target = new DisposableTypeInfo(loweredAssemblyName.ToString(), disposableType.FullName, version);
                    versionList.Add(target);

                    dict.Add(nameKey, versionList);
                    this.allTypes = null;
                }

                this.types.Add(target, disposableType);
            }
        }

        /// <summary>
        /// Builds Name(types) with only bool and int spelled out; other parameter types add no
        /// text. Example: (string, bool) gives "M(bool)", since the comma is added only once text
        /// exists, while (bool, string) gives "M(bool,)".
        /// </summary>
        private static string GetMethodSignature(MethodInfo method)
        {
            string methodSignature = method.Name;
            ParameterInfo[] parameters = method.GetParameters();
            StringBuilder parameterTypeNameBuilder = new StringBuilder();
            for (int j = 0; j < parameters.Length; j++)
            {
                if (parameterTypeNameBuilder.Length > 0)
                {
                    parameterTypeNameBuilder.Append(",");
                }

                Type parameterType = parameters[j].ParameterType;
                if (parameterType == typeof(bool))
                {
                    parameterTypeNameBuilder.Append("bool");
                }
                else if (parameterType == typeof(int))
                {
                    parameterTypeNameBuilder.Append("int");
                }
            }

            methodSignature += "(" + parameterTypeNameBuilder.ToString() + ")";
            return methodSignature;
        }

        private static string TypeName(Type type)
        {
            string assemblyName = LowerAssemblyName(new AssemblyName(type.Assembly.FullName), false);
            return TypeName(type, assemblyName);
        }

        /// <summary>
        /// All TypeName overloads produce the dict key format; only the assembly part is
        /// lowercased.
        /// </summary>
        private static string TypeName(Type type, string lowerAssemblyName)
        {
            return type.FullName + ", " + lowerAssemblyName.ToLowerInvariant();
        }

        private static string TypeName(string fullName, string lowerAssemblyName)
        {
            return fullName + ", " + lowerAssemblyName.ToLowerInvariant();
        }

        /// <summary>
        /// No lowercasing happens here; callers lowercase through TypeName. Every call in this
        /// class passes false, so the result is just the simple name.
        /// </summary>
        private static string LowerAssemblyName(AssemblyName assemblyName, bool includeVersion)
        {
            StringBuilder builder = new StringBuilder(assemblyName.Name);
            if (includeVersion)
            {
                Version version = assemblyName.Version;
                if (version != null)
                {
                    builder.Append(", Version=" + version.ToString());
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Groups infos by AssemblyName and writes one DisposableAssemblyInfo element per group
        /// under a namespaced DisposableTypes element. A key with anything other than one info
        /// throws after only the root start tag has been written.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("DisposableTypes", "http://schemas.vendor.example/memprofiler");

            Dictionary<string, List<DisposableTypeInfo>> typesByAssemblyDict = new Dictionary<string, List<DisposableTypeInfo>>();
            foreach (var nameEntry in this.dict)
            {
                var versionedInfo = nameEntry.Value;
                if (versionedInfo.Count != 1)
                {
                    throw new NotImplementedException("Multiple infos for a single type not implemented");
                }

                var info = versionedInfo[0];
                List<DisposableTypeInfo> typesForAssembly;
                if (!typesByAssemblyDict.TryGetValue(info.AssemblyName, out typesForAssembly))
                {
                    typesForAssembly = new List<DisposableTypeInfo>();
                    typesByAssemblyDict.Add(info.AssemblyName, typesForAssembly);
                }
                typesForAssembly.Add(info);
            }

            foreach (var assemblyInfo in typesByAssemblyDict)
            {
                writer.WriteStartElement("DisposableAssemblyInfo");
                writer.WriteAttributeString("AssemblyName", assemblyInfo.Key);
                foreach (var classInfo in assemblyInfo.Value)
                {
                    classInfo.WriteXml(writer, false);
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Gets a readonly list with the <see cref="DisposableTypeInfo"/>s for all disposable types.
        /// </summary>
        /// <value>A readonly list with the <see cref="DisposableTypeInfo"/>s for all disposable types.</value>
        public ReadOnlyCollection<DisposableTypeInfo> Disposables
        {
            get
            {
                // Built on first access by flattening every list in dict; later reads reuse the
                // same collection until allTypes is cleared.
                if (this.allTypes == null)
                {
                    List<DisposableTypeInfo> allTypesList = new List<DisposableTypeInfo>();
                    foreach (var versionList in this.dict.Values)
                    {
                        allTypesList.AddRange(versionList);
                    }

                    this.allTypes = new ReadOnlyCollection<DisposableTypeInfo>(allTypesList);
                }
                
                return this.allTypes;
            }
        }

        /// <summary>
        /// Returns an info only when exactly one is stored under the key from TypeName(Type), which
        /// like the stored keys has no version. An ambiguous or missing key gives null rather than an exception.
        /// </summary>
        internal DisposableTypeInfo FindByType(Type type)
        {
            var fullName = TypeName(type);
            this.dict.TryGetValue(fullName, out CompactList<DisposableTypeInfo> info);
            if (info.Count == 1)
            {
                return info[0];
            }

            return null;
        }

        /// <summary>
        /// Searches only System types read from XML; an ambiguous short name throws instead of
        /// returning null.
        /// </summary>
        internal DisposableTypeInfo Find(string shortName)
        {
            if (this.shortDict.TryGetValue(shortName, out CompactList<DisposableTypeInfo> info))
            {
                if (info.Count == 1)
                {
                    return info[0];
                }

                throw new NotImplementedException();
            }

            return null;
        }

        internal DisposableTypeInfo Find(string fullName, string assemblyName)
        {
            string nameKey = TypeName(fullName, LowerAssemblyName(new AssemblyName(assemblyName), false));
            if (this.dict.TryGetValue(nameKey, out CompactList<DisposableTypeInfo> info))
            {
                if (info.Count == 1)
                {
                    return info[0];
                }

                throw new NotImplementedException();
            }

            return null;
        }

        /// <summary>
        /// One step of the base-class walk: null when info has no type link, the type has no base,
        /// or the base does not map to exactly one info.
        /// </summary>
        internal DisposableTypeInfo GetBaseTypeInfo(DisposableTypeInfo info)
        {
            if (this.types.TryGetValue(info, out Type type))
            {
                Type baseType = type.BaseType;
                if (baseType != null)
                {
                    string fullName = TypeName(baseType);
                    this.dict.TryGetValue(fullName, out CompactList<DisposableTypeInfo> info2);
                    if (info2.Count == 1)
                    {
                        return info2[0];
                    }
                }
            }
            
            return null;
        }
    }
}
