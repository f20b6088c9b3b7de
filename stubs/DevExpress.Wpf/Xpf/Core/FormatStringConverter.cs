// Stand-in for DevExpress WPF Core: turns an editor's display format ("N2" or "{0:N2} items") into a composite format string.
namespace DevExpress.Xpf.Core
{
    public static class FormatStringConverter
    {
        /// <summary>A format with a placeholder stays as it is; a bare format becomes "{0:format}"; empty stays empty.</summary>
        public static string GetDisplayFormat(string displayFormat)
        {
            if (string.IsNullOrEmpty(displayFormat) || displayFormat.Contains("{"))
                return displayFormat;
            return "{0:" + displayFormat + "}";
        }
    }
}
