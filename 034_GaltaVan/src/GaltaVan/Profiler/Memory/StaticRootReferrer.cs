/*
 * Describes a root reached through a static field: it reports the field's declaring type and name,
 * writes only the field id, and adds that field to the base class's hash and matching.
 */
using GaltaVan.Metadata.Managed;
using System;
using System.IO;

namespace GaltaVan.Profiler.Memory
{
    public sealed class StaticRootReferrer : RootReferrer
    {
        TypeField _staticField;

        internal StaticRootReferrer(TypeField field, TypeInstanceId[] linkRootIds)
            : base(RootType.StaticField, RootFlags.None, linkRootIds)
        {
            this._staticField = field;
        }

        public TypeField Field
        {
            get { return _staticField; }
        }

        public override ManagedType Type
        {
            // Returns null when the field has no declaring type.
            get { return this._staticField.DeclaringType == null ? null : this._staticField.DeclaringType.ManagedType; }
        }

        public override string Text
        {
            get { return this._staticField.Name; }
        }
		
		internal override void WriteData(BinaryWriter writer)
		{
			// Only the field id is written here.
			writer.Write(this._staticField.Id);
		}

        public override int GetMatchHashCode()
        {
            // Adds the field id, cast to int, to the base hash.
            return base.GetMatchHashCode() + (int)_staticField.Id;
        }

        public override string ToString()
        {
            // Prefixes the declaring type's full name when there is one, giving "Type.Field".
            if (_staticField.DeclaringType != null)
                return _staticField.DeclaringType.FullName + "." + this._staticField.Name;
            return this._staticField.Name;
        }

        public override bool Matches(RootReferrer other)
        {
            StaticRootReferrer srr = other as StaticRootReferrer;

            // Needs a static referrer holding the same field under == and agreement from
            // base.Matches.
            return srr != null && this._staticField == srr._staticField && base.Matches(other);
        }
    }
}
