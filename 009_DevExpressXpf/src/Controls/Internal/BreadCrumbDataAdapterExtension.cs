/*
 * Extension methods that read an item's image, display text, child flag and children through an
 * IBreadcrumbDataAdapter. Each prefers the adapter's custom hook or selector where one exists and
 * otherwise reads the configured member path from the item.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace DevExpress.Xpf.Controls.Internal {
    public static class BreadCrumbDataAdapterExtension {
        public static ImageSource GetImage(this IBreadcrumbDataAdapter dataAdapter, object item) {
            return dataAdapter.GetCustomImage(item) ?? GetMemberValue(item, dataAdapter.ImageMember, value => ImageEditStrategy.GetImageFromData(value));
        }

        /// <summary>
        /// Precedence is custom text, then item.ToString() when no DisplayMember is set, then the
        /// member value; a missing member yields null.
        /// </summary>
        public static string GetDisplayText(this IBreadcrumbDataAdapter dataAdapter, object item) {
            var text = dataAdapter.GetCustomDisplayText(item);
            if (text != null)
                return text;
            if (dataAdapter.DisplayMember == null)
                return item.ToString();
            return GetMemberValue(item, dataAdapter.DisplayMember, value => value?.ToString());
        }

        public static bool? HasChildren(this IBreadcrumbDataAdapter dataProvider, object item) {
            // Null when the member is absent or its value is not a bool.
            return GetMemberValue(item, dataProvider.HasChildMember, value => value as bool?);
        }
        static T GetMemberValue<T>(object item, string memberPath, Func<object, T> getValue) {
            // When the member can't be read, getValue is not called and default(T) is returned.
            var value = PropertyDescriptorHelper.TryGetMemberValue(item, memberPath);
            return value.Match(getValue, default(T));
        }

        public static HierarchyChildrenAccessor GetHierarchyChildrenAccessor(this IBreadcrumbDataAdapter dataAdapter) {
            // ChildSelector takes precedence over ChildMember, and every accessor built here turns
            // a null child list into an empty array.
            if (dataAdapter.ChildSelector != null)
                return new HierarchyChildrenAccessor(item => dataAdapter.ChildSelector.SelectChildren(item) ?? EmptyArray<object>.Instance);
            if (dataAdapter.ChildMember != null)
                return new HierarchyChildrenAccessor(item => {
                    var value = GetMemberValue(item, dataAdapter.ChildMember, val => val as IEnumerable<object>);
                    return value ?? EmptyArray<object>.Instance;
                });
            return new HierarchyChildrenAccessor(item => EmptyArray<object>.Instance);
        }
    }
}
