/*
 * Saves and restores a window's position, size and show state as XML text. GetPlacement reads the
 * native WINDOWPLACEMENT through user32 and serializes it. SetPlacement parses that XML, corrects
 * length, flags and a minimized state, then applies it. The extension overloads work from a WPF
 * Window.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;

namespace GaltaVan.WpfControls {
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int X;
		public int Y;

		public POINT(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// The sequential field order matches what the user32 placement calls read and write. The
	/// public fields are also what XmlSerializer writes out.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public int showCmd;
		public POINT minPosition;
		public POINT maxPosition;
		public RECT normalPosition;
	}

	/// <summary>
	/// Window placement functionality
	/// </summary>
	public static class WindowPlacement
	{
		#region Private Fields
		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMINIMIZED = 2;

		private static readonly Encoding encoding = new UTF8Encoding();

		/// <summary>
		/// A single serializer is built once for the struct type and shared, because constructing
		/// an XmlSerializer is costly.
		/// </summary>
		private static readonly XmlSerializer serializer =
			new XmlSerializer(typeof(WINDOWPLACEMENT));
		#endregion

		#region Public Methods
		[DllImport("user32.dll")]
		private static extern bool SetWindowPlacement(IntPtr hWnd,
													  [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		private static extern bool GetWindowPlacement(IntPtr hWnd,
													  out WINDOWPLACEMENT lpwndpl);

		/// <summary>
		/// Sets the placement.
		/// </summary>
		/// <param name="windowHandle">The window handle.</param>
		/// <param name="placementXml">The placement XML.</param>
		/// <returns></returns>
		public static bool SetPlacement(IntPtr windowHandle, string placementXml)
		{
            // Null or empty text, such as when no placement was saved, returns false without
            // touching the window.
            if (string.IsNullOrEmpty(placementXml)) {
                return false;
            }

			WINDOWPLACEMENT placement;
			byte[] xmlBytes = encoding.GetBytes(placementXml);

			try
			{
				using (MemoryStream memoryStream = new MemoryStream(xmlBytes))
				{
					placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
				}

				// SetWindowPlacement needs length to hold the struct's byte size, so it is
				// recomputed here rather than taken from the XML.
				placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
				placement.flags = 0;
				// A window saved while minimized comes back in the normal state: showCmd 2 becomes
				// 1, and other values pass through unchanged.
				placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
				// The native call's result is ignored, so a return of true only means the XML
				// parsed.
				SetWindowPlacement(windowHandle, ref placement);
				return true;
			}
			catch (InvalidOperationException)
			{
				// Parsing placement XML failed. Fail silently.
				return false;
			}
		}

		/// <summary>
		/// Gets the placement.
		/// </summary>
		/// <param name="windowHandle">The window handle.</param>
		/// <returns></returns>
		public static string GetPlacement(IntPtr windowHandle)
		{
			WINDOWPLACEMENT placement;
			GetWindowPlacement(windowHandle, out placement);

			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
				{
					serializer.Serialize(xmlTextWriter, placement);
					// The bytes are decoded with UTF-8, the same encoding SetPlacement uses to
					// read them back.
					byte[] xmlBytes = memoryStream.ToArray();
					return encoding.GetString(xmlBytes);
				}
			}
		}

        /// <summary>
        /// The window's Win32 handle is zero until its source has been created.
        /// </summary>
        public static bool SetPlacement(this Window window, string placementXml)
        {
            IntPtr windowHandle = new WindowInteropHelper(window).Handle;
            return SetPlacement(windowHandle, placementXml);
        }

        public static string GetPlacement(this Window window)
        {
            IntPtr windowHandle = new WindowInteropHelper(window).Handle;
            return GetPlacement(windowHandle);
        }
		#endregion
	}
}
