/*
 * A converter usable directly in XAML that maps between a greater-than filter and its integer
 * threshold. It reads the right-hand value out of a binary criteria, and builds a
 * LiveInstancesCount > n criteria back from a number.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using DevExpress.Data.Filtering;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    public class IntToCriteriaOperatorConverter : MarkupExtension, IValueConverter
    {
        public IntToCriteriaOperatorConverter()
        {
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance lets the markup-extension syntax serve as the converter
            // itself.
            return this;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var op = value as DevExpress.Data.Filtering.BinaryOperator;
            if (op == null)
                return null;
            // Assumes the right operand is an OperandValue; for LiveInstancesCount > 10 this
            // yields 10.
            return (op.RightOperand as OperandValue).Value;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new DevExpress.Data.Filtering.BinaryOperator("LiveInstancesCount", Convert.ToInt32(value), BinaryOperatorType.Greater);
        }
    }
}
