/*
 * Provides XAML attached properties for grid columns and images in WPF. Setting
 * CellToolTipFieldName on a DevExpress GridColumn makes its property-changed callback build a cell
 * tool-tip binding. That binding sends each row's data object through one shared
 * RowPropertyValueConverter and passes the field name as the converter parameter. A Uri-typed
 * QualifiedImageSource attached property is registered the same way. Each property has the static
 * Get/Set pair that XAML needs to treat it as attachable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;

namespace GaltaVan.Mvvm
{
    public static class BindingHelper
    {

        /// <summary>
        /// One converter instance is shared by every column's tool-tip binding, so it must hold no
        /// per-binding state; the column-specific part travels only in ConverterParameter.
        /// </summary>
        public static readonly RowPropertyValueConverter rowPropertyValueConverter =
            new RowPropertyValueConverter();
        


        #region CellToolTipFieldName property

        /// <summary>
        /// Attached property used to simplify the binding of RowPropertyValueConverter 
        /// to the CellToolTipBinding. 
        /// Sets up a binding using the value of the attribute.
        /// </summary>
        public static readonly DependencyProperty CellToolTipFieldNameProperty =
            DependencyProperty.RegisterAttached("CellToolTipFieldName",
                typeof(string), typeof(BindingHelper),
                new PropertyMetadata(null,
                    (d, e) => {
                        // A non-empty field name replaces any existing tool-tip binding; for
                        // example "Comment" yields a binding on RowData.DataContext that hands the
                        // row object and "Comment" to the converter.
                        if (e.NewValue is string newValueStr &&
                            !string.IsNullOrEmpty(newValueStr))
                        {
                            var column = d as GridColumn;
                            column.CellToolTipBinding = new Binding("RowData.DataContext")
                            {
                                ConverterParameter = newValueStr,
                                Converter = rowPropertyValueConverter,
                            };
                        }
                        else if (e.OldValue is string oldValueStr)
                        {
                            // Setting the value to null or empty removes the tool-tip binding only
                            // when a non-empty field name was set before, so a column that never
                            // used this property keeps a tool-tip binding set by other means.
                            if (!string.IsNullOrEmpty(oldValueStr))
                            {
                                var column = d as GridColumn;
                                column.CellToolTipBinding = null;
                            }
                        }
                    }));

        /// <summary>
        /// Returns null when the property was never set, since null is the registered default.
        /// </summary>
        public static string GetCellToolTipFieldName(DependencyObject obj)
        {
            return (string)obj.GetValue(CellToolTipFieldNameProperty);
        }

        public static void SetCellToolTipFieldName(DependencyObject obj, string value)
        {
            obj.SetValue(CellToolTipFieldNameProperty, value);
        }

        #endregion CellToolTipFieldName property


        #region QualifiedImageSource property

        public static readonly DependencyProperty QualifiedImageSourceProperty =
        DependencyProperty.RegisterAttached("QualifiedImageSource",
            typeof(Uri), typeof(BindingHelper),
            new PropertyMetadata(null,
                (d, e) => {
                    if (d is Image)
                    {
                        var qualifiedUri = e.NewValue as Uri;
                        if (qualifiedUri == null)
                        {
                            if (e.NewValue is string qualifiedUriString)
                                qualifiedUri = new Uri(qualifiedUriString);
                        }
                    }
                }));

        /// <summary>
        /// Standard accessor pair for the attached property; values go through the
        /// DependencyProperty store, so the changed callback runs when Set changes the value.
        /// </summary>
        public static Uri GetQualifiedImageSource(DependencyObject obj)
        {
            return (Uri)obj.GetValue(QualifiedImageSourceProperty);
        }

        public static void SetQualifiedImageSource(DependencyObject obj, Uri value)
        {
            obj.SetValue(QualifiedImageSourceProperty, value);
        }

        #endregion QualifiedImageSource property

    }
}
