using GaltaVan.Metadata.Managed;
using System;
using System.IO;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A root held by a GC handle; the handle is known by the id of its pseudo instance (Empty
    /// when the handle itself does not matter, only the kind of root).
    /// </summary>
    public sealed class GCHandleRootReferrer : RootReferrer
    {
        private readonly TypeInstanceId gcHandleInstanceId;

        public GCHandleRootReferrer(TypeInstanceId gcHandleInstanceId, RootFlags rootFlags, TypeInstanceId[] linkRootIds)
            : base(RootType.GCHandle, rootFlags, linkRootIds)
        {
            this.gcHandleInstanceId = gcHandleInstanceId;
        }

        public TypeInstanceId GcHandleInstanceId
        {
            get { return this.gcHandleInstanceId; }
        }

        public override ManagedType Type
        {
            // A GC handle is declared by no type.
            get { return null; }
        }

        public override string Text
        {
            get { return this.ToString(); }
        }

        internal override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.gcHandleInstanceId.ToValue());
        }

        public override int GetMatchHashCode()
        {
            return base.GetMatchHashCode() + this.gcHandleInstanceId.GetHashCode();
        }

        public override string ToString()
        {
            return this.gcHandleInstanceId.HasValue ? "GC handle " + this.gcHandleInstanceId.ToString() : "GC handle";
        }

        public override bool Matches(RootReferrer other)
        {
            // Handles match when they are the same handle (or both are the Empty handle) of the
            // same kind.
            GCHandleRootReferrer handleReferrer = other as GCHandleRootReferrer;
            return handleReferrer != null && this.gcHandleInstanceId == handleReferrer.gcHandleInstanceId && base.Matches(other);
        }
    }
}
