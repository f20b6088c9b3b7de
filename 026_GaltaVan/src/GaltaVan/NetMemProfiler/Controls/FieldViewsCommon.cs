/*
 * Maps a profiled type field to the icon that shows its access level and whether it is a property.
 * It can return either a WPF image or a numeric index into an icon set. Both paths mask the
 * field's attributes with FieldAccessMask and fold the seven access values into four groups:
 * private, protected, internal and public. GetFieldsImage takes the innermost field of the first
 * entry and passes it to GetFieldImage.
 */
using System.Collections.Generic;
using System.Reflection;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler.Controls
{
    internal static class FieldViewsCommon
    {
        /// <summary>
        /// Icon indices that GetFieldImageIndex returns: 1 to 4 for fields, 6 to 9 for properties,
        /// and 0 when no access group matches. The Sealed values 5 and 10 are never returned there.
        /// </summary>
        internal const int PublicFieldIndex = 1;
        internal const int InternalFieldIndex = 2;
        internal const int PrivateFieldIndex = 3;
        internal const int ProtectedFieldIndex = 4;
        internal const int SealedFieldIndex = 5;
        internal const int PublicPropertyIndex = 6;
        internal const int InternalPropertyIndex = 7;
        internal const int PrivatePropertyIndex = 8;
        internal const int ProtectedPropertyIndex = 9;
        internal const int SealedPropertyIndex = 10;
        internal const int NoFieldIndex = 0;

        /// <summary>
        /// Only the first structured field is used. A null or empty list gives a null field, which
        /// GetFieldImage turns into the generic field icon.
        /// </summary>
        internal static System.Windows.Media.ImageSource GetFieldsImage(IReadOnlyList<StructuredField> fields,
            GaltaVan.Metadata.NameProvider nameProvider)
        {
            TypeField field = null;
            if (fields != null && fields.Count > 0)
                field = fields[0].MostNestedField;

            return GetFieldImage(field, nameProvider);
        }

        internal static System.Windows.Media.ImageSource GetFieldImage(TypeField field,
            GaltaVan.Metadata.NameProvider nameProvider)
        {
            // A null field yields the shared generic field image instead of one of the
            // access-level bitmaps.
            if (field == null)
                return WpfResources.Field;

            // With a name provider, the provider decides whether the field backs a property.
            // Without one, the field's own IsPseudoField flag decides. The result selects the
            // Property_ or Field_ bitmap family.
            if ((nameProvider != null) ? nameProvider.IsPropertyField(field) : field.IsPseudoField)
            {
                // FieldAccessMask keeps the low three bits. FamORAssem shares the protected icon,
                // FamANDAssem shares the internal icon, and PrivateScope is shown as private.
                switch (field.Attributes & FieldAttributes.FieldAccessMask)
                {
                    case FieldAttributes.Private:
                    case FieldAttributes.PrivateScope:
                        return WpfResources.GetBitmap("Property_Private16.png");
                    case FieldAttributes.Family:
                    case FieldAttributes.FamORAssem:
                        return WpfResources.GetBitmap("Property_Protected16.png");
                    case FieldAttributes.Assembly:
                    case FieldAttributes.FamANDAssem:
                        return WpfResources.GetBitmap("Property_Internal16.png");
                    case FieldAttributes.Public:
                        return WpfResources.GetBitmap("Property_Public16.png");
                }
            }
            else
            {
                switch (field.Attributes & FieldAttributes.FieldAccessMask)
                {
                    case FieldAttributes.Private:
                    case FieldAttributes.PrivateScope:
                        return WpfResources.GetBitmap("Field_Private16.png");
                    case FieldAttributes.Family:
                    case FieldAttributes.FamORAssem:
                        return WpfResources.GetBitmap("Field_Protected16.png");
                    case FieldAttributes.Assembly:
                    case FieldAttributes.FamANDAssem:
                        return WpfResources.GetBitmap("Field_Internal16.png");
                    case FieldAttributes.Public:
                        return WpfResources.GetBitmap("Field_Public16.png");
                }
            }
            // The masked values 0 to 6 are all handled above, so only 7, which FieldAttributes
            // does not name, reaches this fallback.
            return WpfResources.GetBitmap("Field_None16.png");
        }

        /// <summary>
        /// There is no name provider here, so IsPseudoField alone decides property versus field,
        /// and field must be non-null. Example: a pseudo field with Family access returns 9,
        /// ProtectedPropertyIndex, while a real field with the same access returns 4,
        /// ProtectedFieldIndex.
        /// </summary>
        internal static int GetFieldImageIndex(TypeField field)
        {
            if (field.IsPseudoField)
            {
                switch (field.Attributes & FieldAttributes.FieldAccessMask)
                {
                    case FieldAttributes.Private:
                    case FieldAttributes.PrivateScope:
                        return 8;
                    case FieldAttributes.Family:
                    case FieldAttributes.FamORAssem:
                        return 9;
                    case FieldAttributes.Assembly:
                    case FieldAttributes.FamANDAssem:
                        return 7;
                    case FieldAttributes.Public:
                        return 6;
                }
            }
            else
            {
                switch (field.Attributes & FieldAttributes.FieldAccessMask)
                {
                    case FieldAttributes.Private:
                    case FieldAttributes.PrivateScope:
                        return 3;
                    case FieldAttributes.Family:
                    case FieldAttributes.FamORAssem:
                        return 4;
                    case FieldAttributes.Assembly:
                    case FieldAttributes.FamANDAssem:
                        return 2;
                    case FieldAttributes.Public:
                        return 1;
                }
            }
            // Reached only for the masked value 7, and equal to NoFieldIndex.
            return 0;
        }
    }
}
