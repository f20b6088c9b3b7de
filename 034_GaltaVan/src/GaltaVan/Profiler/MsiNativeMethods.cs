using System.Runtime.InteropServices;
using System.Text;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// Windows Installer functions.
	/// </summary>
	internal static class MsiNativeMethods
	{
		/// <summary>
		/// Writes the path of an installed component, given by its id in braces, into path;
		/// capacity gives the buffer's size and returns the path's length.
		/// </summary>
		[DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiLocateComponentW")]
		internal static extern INSTALLSTATE MsiProvideComponent(string component, StringBuilder path, ref int capacity);
	}
}
