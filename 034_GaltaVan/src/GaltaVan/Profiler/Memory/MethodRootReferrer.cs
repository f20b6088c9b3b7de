using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using System;
using System.IO;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A root held by a method on a thread's stack: one of its locals or arguments.
    /// </summary>
    public sealed class MethodRootReferrer : RootReferrer
    {
        private readonly FunctionBase function;

        internal MethodRootReferrer(RootType rootType, RootFlags rootFlags, FunctionBase function, TypeInstanceId[] linkRootIds)
            : base(rootType, rootFlags, linkRootIds)
        {
            this.function = function;
        }

        public FunctionBase Function
        {
            get { return this.function; }
        }

        /// <summary>
        /// The type that declares the method; null for a function that is no managed method.
        /// </summary>
        public override ManagedType Type
        {
            get { return (this.function as ManagedMethod)?.DeclaringType; }
        }

        public override string Text
        {
            get { return this.function.ToString(); }
        }

        internal override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.function.Id);
        }

        public override int GetMatchHashCode()
        {
            return base.GetMatchHashCode() + (int)this.function.Id;
        }

        public override string ToString()
        {
            return this.function.ToString();
        }

        public override bool Matches(RootReferrer other)
        {
            // Roots match when they are held by the same method, as well as being of the same kind.
            MethodRootReferrer methodReferrer = other as MethodRootReferrer;
            return methodReferrer != null && this.function == methodReferrer.function && base.Matches(other);
        }
    }
}
