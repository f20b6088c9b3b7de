using System;
using System.Collections.Generic;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A call stack of an ignore rule, stored by function names, top frame first, so that it
    /// matches the allocations of later sessions too. An empty name matches any frame.
    /// </summary>
    public class NamedCallStack
    {
        private readonly string[] functions;

        public NamedCallStack(string[] functions)
        {
            this.functions = functions ?? throw new ArgumentNullException(nameof(functions));
        }

        internal NamedCallStack(HierarchicalReader reader)
        {
            this.functions = reader.ReadStringArray("CallStack", "Function");
        }

        public IList<string> Functions => this.functions;

        /// <summary>
        /// The name a rule stores for a function: with all instantiations the generic definition,
        /// else the instantiation with its parameter types.
        /// </summary>
        internal static string GetFunctionName(FunctionBase function, bool includeAllInstantiations)
        {
            ManagedMethod managedMethod = function as ManagedMethod;
            if (managedMethod == null)
                return function.ToString();
            return includeAllInstantiations
                ? managedMethod.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName, MethodNameOptions.IncludeName | MethodNameOptions.IncludeParameterTypes)
                : managedMethod.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments, MethodNameOptions.WithParameters);
        }

        /// <summary>
        /// True when the names match the frames from <paramref name="start"/> on, one to a frame.
        /// </summary>
        internal bool Matches(ICallStackFrame[] frames, int start, bool includeAllInstantiations)
        {
            if (start + this.functions.Length > frames.Length)
                return false;
            for (int i = 0; i < this.functions.Length; i++)
            {
                FunctionBase function = frames[start + i].Function;
                if (this.functions[i].Length > 0
                    && (function == null || GetFunctionName(function, includeAllInstantiations) != this.functions[i]))
                    return false;
            }
            return true;
        }

        internal void Write(HierarchicalWriter writer)
        {
            writer.WriteStringArrayElement(this.functions, "CallStack", "Function");
        }

        public override string ToString()
        {
            return string.Join(" <- ", this.functions);
        }
    }
}
