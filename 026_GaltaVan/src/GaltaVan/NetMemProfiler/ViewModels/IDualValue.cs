/*
 * A value that formats into both a primary and a secondary string, plus the column kinds a grid
 * can use.
 */
using System;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public interface IDualValue
    {
        string ToPrimaryString(string format, IFormatProvider formatProvider);

        string ToSecondaryString(string format, IFormatProvider formatProvider);
    }

    public enum ColumnType
    {
        Text,
        Numeric,
        Percentage,
        ImageCheck,
        ImageCombo,
        Check,
        Custom
    }
}
