/*
 * Declares QualifiedImageConverter as an internal class with no members.
 */
using System.Windows.Controls;

namespace GaltaVan.Mvvm
{
    using System.Windows;
    using System.Windows.Interop;
    using System.Drawing.Imaging;

    internal class QualifiedImageConverter
    {

    }
}
