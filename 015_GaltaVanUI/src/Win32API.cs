using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GaltaVan.UI
{
	/// <summary>
	/// Native declarations used by <see cref="FolderBrowser"/>: the shell folder dialog, PIDL
	/// conversion and the shell's allocator.
	/// </summary>
	internal static class Win32API
	{
		/// <summary>
		/// The active window of the calling thread, or zero when the thread has none.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern IntPtr GetActiveWindow();

		/// <summary>
		/// The shell's task allocator, which frees the PIDLs the shell hands out.
		/// </summary>
		[ComImport, Guid("00000002-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IMalloc
		{
			/// <summary>
			/// These methods must stay in this order, which is the interface's vtable order.
			/// PreserveSig keeps their raw return values because they are not HRESULTs.
			/// </summary>
			[PreserveSig] IntPtr Alloc(int cb);
			[PreserveSig] IntPtr Realloc(IntPtr pv, int cb);
			[PreserveSig] void Free(IntPtr pv);
			[PreserveSig] int GetSize(IntPtr pv);
			[PreserveSig] int DidAlloc(IntPtr pv);
			[PreserveSig] void HeapMinimize();
		}

		internal static class Shell32
		{
			/// <summary>
			/// BROWSEINFO.ulFlags values of SHBrowseForFolder.
			/// </summary>
			[Flags]
			internal enum BffmOptions
			{
				BIF_RETURNONLYFSDIRS = 0x0001,
				BIF_DONTGOBELOWDOMAIN = 0x0002,
				BIF_RETURNFSANCESTORS = 0x0008,
				BIF_EDITBOX = 0x0010,
				BIF_VALIDATE = 0x0020,
				BIF_NEWDIALOGSTYLE = 0x0040,
				BIF_BROWSEFORCOMPUTER = 0x1000,
				BIF_BROWSEFORPRINTER = 0x2000,
				BIF_BROWSEINCLUDEFILES = 0x4000
			}

			/// <summary>
			/// Field order and CharSet must match the native structure. CharSet.Auto matches the
			/// SHBrowseForFolder import, so lpszTitle has the same character width as the entry
			/// point that is picked.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
			internal struct BROWSEINFO
			{
				public IntPtr hwndOwner;
				public IntPtr pidlRoot;
				/// <summary>
				/// Must point to a buffer of at least MAX_PATH characters, which receives the
				/// chosen item's display name.
				/// </summary>
				public IntPtr pszDisplayName;
				[MarshalAs(UnmanagedType.LPTStr)]
				public string lpszTitle;
				public int ulFlags;
				public IntPtr lpfn;
				public IntPtr lParam;
				public int iImage;
			}

			/// <summary>
			/// Returns an HRESULT; ppMalloc is only usable when it succeeds.
			/// </summary>
			[DllImport("shell32.dll")]
			internal static extern int SHGetMalloc(out IMalloc ppMalloc);

			[DllImport("shell32.dll")]
			internal static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

			[DllImport("shell32.dll", CharSet = CharSet.Auto)]
			internal static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lbpi);

			/// <summary>
			/// pszPath needs a capacity of at least MAX_PATH (260). The call returns zero for items
			/// that are not file system paths.
			/// </summary>
			[DllImport("shell32.dll", CharSet = CharSet.Auto)]
			internal static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);
		}
	}
}
