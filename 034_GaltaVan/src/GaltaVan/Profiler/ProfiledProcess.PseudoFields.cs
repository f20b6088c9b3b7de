using System.Collections.Generic;
using System.Reflection;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler
{
    public partial class ProfiledProcess
    {
        /// <summary>
        /// The default flags cover public and non-public instance fields only. Static pseudo fields
        /// need the other overload.
        /// </summary>
        public IEnumerable<StructuredField> EnumPseudoFields(RuntimeType type)
        {
            return EnumPseudoFields(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// The pseudo fields added to <paramref name="type"/> (see GetOrAddCustomField) that match
        /// the flags, like RuntimeType.EnumFields for its declared fields.
        /// </summary>
        public IEnumerable<StructuredField> EnumPseudoFields(RuntimeType type, BindingFlags bindingFlags)
        {
            StructuredField[] fields;
            // The snapshot is taken under the lock, and the loop below runs lazily in the caller
            // without holding it. Fields added after enumeration starts are not returned.
            lock (this.customFields)
                fields = this.customFields.ToArray();

            foreach (StructuredField field in fields)
            {
                TypeField f = field.Field;
                BindingFlags kind = f.IsStatic ? BindingFlags.Static : BindingFlags.Instance;
                // Only exact Public access counts as public. Family, assembly and private fields
                // all match NonPublic.
                BindingFlags access = (f.Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Public
                    ? BindingFlags.Public : BindingFlags.NonPublic;
                if (f.DeclaringType == type && (bindingFlags & kind) != 0 && (bindingFlags & access) != 0)
                    yield return field;
            }
        }
    }
}
