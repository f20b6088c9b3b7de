/*
 * Wraps the Win32 explorer-style open/save dialog as a WinForms CommonDialog and can embed a
 * designer-built template Form inside it; subclasses supply the native call through RunFileDialog.
 * SetTemplateForm scans the form once for a Label whose Text is "browserControl", and RunDialog
 * turns that label's bounds into an in-memory dialog template so the native file browser is laid
 * out in that rectangle. When the native dialog reports CDN_INITDONE to HookProc, InitDialog sizes
 * and reparents the form into the dialog, rescans it for placeholder buttons and type controls,
 * moves the native controls onto them and subclasses the dialog window with FileDlgWindow.
 * Selected names flow back through a shared CharBuffer that RunDialog fills and frees. On
 * CDN_FILEOK those names are parsed, given extensions, validated and passed to FileOk handlers
 * before the dialog may close.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Collections;

using GaltaVan;
using GaltaVan.Util;
using GaltaVan.Collections;

using GaltaVan.WinInterop;
using User = GaltaVan.WinInterop.User.UnsafeNativeMethods;

namespace GaltaVan.UI {
	public abstract class AdvancedFileDialog : System.Windows.Forms.CommonDialog
	{
		/// <summary>
		/// Structure size passed on systems that fail the version check in RunDialog: the full
		/// managed layout minus its final 12 bytes.
		/// </summary>
		private static readonly int OPENFILENAME_SIZE_VERSION_400 = Marshal.SizeOf( typeof( OPENFILENAME50_I ) ) - 12;

		/// <summary>
		/// Z-order markers for SetWindowPos; InitDialog uses HWND_BOTTOM to put the embedded
		/// template form beneath the native controls.
		/// </summary>
		private static readonly IntPtr HWND_TOP = (IntPtr)0;

		private static readonly IntPtr HWND_BOTTOM = (IntPtr)1;

		private static readonly IntPtr HWND_TOPMOST = (IntPtr)( -1 );

		private static readonly IntPtr HWND_NOTOPMOST = (IntPtr)( -2 );

		/// <summary>
		/// Maximum number of characters for file name result buffer.
		/// </summary>
		private const int MAX_FILES_LENGTH = 8192;

		private const int OPTION_ADDEXTENSION			= unchecked((int)0x80000000);		// Note that this is actually a custom option here where we only add extension when no extension specified
		/// <summary>
		/// Custom bit: when set, ProcessFileNames also gives a filter extension to names whose
		/// existing extension is not one of the current filter's. Both custom bits sit outside the
		/// mask in GetOptions, so neither reaches the native Flags.
		/// </summary>
		private const int OPTION_ALWAYSADDEXTENSION		= 0x40000000;

		/// <summary>
		/// Control ids looked up with GetDlgItem; InitDialog uses ID_PLACESBAR to find the bottom
		/// edge the file list is stretched to.
		/// </summary>
		private const int ID_PLACESBAR = 0x4A0;
		private const int ID_FILEFORMAT = 0x470;

		/// <summary>
		/// Window messages handled in FileDlgWindow or posted to the native dialog.
		/// </summary>
		private const int WM_COMMAND		= 0x111;
		private const int WM_NOTIFY			= 0x4e;
		private const int WM_DESTROY		= 0x0002;
		private const int WM_USER			= 0x0400;

		private const int BN_CLICKED		= 0;

		/// <summary>
		/// SetWindowPos flags; SWP_NOSIZE, SWP_NOMOVE and SWP_NOZORDER keep the matching property
		/// unchanged, and the SHOW/HIDE flags toggle visibility in ChildEnumCallBack.
		/// </summary>
		private const int SWP_NOSIZE          = 0x0001;
		private const int SWP_NOMOVE          = 0x0002;
		private const int SWP_NOZORDER        = 0x0004;
		private const int SWP_NOREDRAW        = 0x0008;
		private const int SWP_NOACTIVATE      = 0x0010;
		private const int SWP_FRAMECHANGED    = 0x0020;  /* The frame changed: send WM_NCCALCSIZE */
		private const int SWP_SHOWWINDOW      = 0x0040;
		private const int SWP_HIDEWINDOW      = 0x0080;
		private const int SWP_NOCOPYBITS      = 0x0100;
		private const int SWP_NOOWNERZORDER   = 0x0200;  /* Don't do owner Z ordering */
		private const int SWP_NOSENDCHANGING  = 0x0400;  /* Don't send WM_WINDOWPOSCHANGING */

		private const int SWP_DRAWFRAME       = SWP_FRAMECHANGED;
		private const int SWP_NOREPOSITION    = SWP_NOOWNERZORDER;

		private const int SWP_DEFERERASE      = 0x2000;
		private const int SWP_ASYNCWINDOWPOS  = 0x4000;

		/// <summary>
		/// Standard ids of the dialog's OK and Cancel buttons; the DialogResult setter posts
		/// IDCANCEL to close the dialog.
		/// </summary>
		private const int IDOK				= 1;
		private const int IDCANCEL			= 2;

		/// <summary>
		/// Styles used by DLGTEMPLATE for the hook dialog and its single item.
		/// </summary>
		private const int WS_CHILD				= 0x40000000;
		private const int WS_CLIPSIBLINGS		= 0x04000000;
		private const int WS_CLIPCHILDREN		= 0x02000000;
		private const int WS_EX_CONTROLPARENT	= 0x00010000;
		private const int WS_VISIBLE			= 0x10000000;

		private const int DS_CONTROL            = 0x0400;
		private const int DS_3DLOOK             = 0x0004;

		private const int MAX_PATH             = 260;

		/// <summary>
		/// Ids of the standard controls inside the explorer dialog: cmb1 is the file type combo,
		/// cmb13 the file name combo, edt1 the file name edit, lst1 the file list, and stc2 and
		/// stc3 are their labels. psh15 is the help button, and stc32 marks where the standard
		/// controls go in a custom template.
		/// </summary>
		private const int cmb1       = 0x0470;
		private const int cmb13      = 0x047C;

		private const int psh15      = 0x040e;
		private const int pshHelp    = 0x040e;

		private const int lst1       = 0x0460;

		private const int edt1       = 0x0480;

		private const int stc2 = 0x0441;
		private const int stc3 = 0x0442;

		private const int stc32 = 0x045F;

		/// <summary>
		/// Character buffer for the native lpstrFile field, with a read/write cursor. PutString
		/// writes a null-terminated string at the cursor, AllocCoTaskMem copies the whole buffer
		/// into new COM memory for the native call, PutCoTaskMem copies the native result back and
		/// rewinds, and each GetString reads the next null-terminated string.
		/// </summary>
		private abstract class CharBuffer
		{
			abstract internal IntPtr AllocCoTaskMem();
			abstract internal void PutCoTaskMem( IntPtr hMem );

			abstract internal string GetString();
			abstract internal void PutString( string str );

			internal static CharBuffer CreateBuffer( int size ) 
			{
				// Picks the wide or the single-byte variant from the platform's default character
				// size, matching how CharSet.Auto marshals the OPENFILENAME50_I strings.
				if ( Marshal.SystemDefaultCharSize != 1)
					return new UnicodeBuffer( size );
				else
					return new AnsiBuffer( size );
			}
		}

		private class UnicodeBuffer : CharBuffer
		{
			private char[] buffer;
			private int offset = 0;

			internal override IntPtr /* void pointer */ AllocCoTaskMem()
			{
				// Allocates two bytes per char because the buffer holds UTF-16 characters; the
				// caller owns the returned memory, and RunDialog frees it with FreeCoTaskMem.
				IntPtr /* void pointer */ retval = Marshal.AllocCoTaskMem( buffer.Length * 2);
				Marshal.Copy( buffer, 0, retval, buffer.Length  );
				return retval;
			}

			internal override void PutCoTaskMem( IntPtr /* void pointer */ hMem)
			{
				// Overwrites the whole managed buffer with the native result and resets the
				// cursor, so GetString starts at the directory or the first name.
				Marshal.Copy( hMem, buffer, 0, buffer.Length);
				offset = 0;
			}

			internal UnicodeBuffer( int size )
			{
				buffer = new char[size];
			}

			internal override string GetString()
			{
				int i;
				// Scans forward to the next null or to the end of the buffer.
				for (i = offset; i < buffer.Length && buffer[i] != '\0'; i++);
				string str = new string(buffer, offset, i - offset);
				// Steps past the terminator so the next call begins at the following string; at a
				// double null the next call finds an empty string, which ends the loop in
				// GetMultiselectFiles.
				if (i < buffer.Length)
					++i;
				offset = i;
				return str;
			}

			internal override void PutString(string str) 
			{
				// Truncates the string to the room left after the cursor, so an over-long name is
				// cut instead of overrunning the array copy.
				int len = Math.Min( str.Length, buffer.Length - offset );
				char[] chars = str.ToCharArray( 0, len );
				chars.CopyTo( buffer, offset );
				offset += len;
				if ( offset < buffer.Length ) {
					++offset;
					buffer[offset] = '\x0';
				}
			}
		}

		private class AnsiBuffer : CharBuffer
		{
			private byte[] buffer;
			private int offset = 0;

			internal override IntPtr /* void pointer */ AllocCoTaskMem()
			{
				IntPtr /* void pointer */ retval = Marshal.AllocCoTaskMem( buffer.Length);
				Marshal.Copy( buffer, 0, retval, buffer.Length  );
				return retval;
			}

			internal override void PutCoTaskMem( IntPtr /* void pointer */ hMem)
			{
				Marshal.Copy( hMem, buffer, 0, buffer.Length);
				offset = 0;
			}

			internal AnsiBuffer( int size )
			{
				buffer = new byte[size];
			}

			internal override string GetString()
			{
				int i = offset;
				for (; i < buffer.Length && buffer[i] != '\0'; i++);
				// Decodes with the system ANSI code page, the same encoding PutString uses to
				// write.
				string str = System.Text.Encoding.Default.GetString(buffer, offset,  i - offset);
				if ( i < buffer.Length )
					++i;
				offset = i;
				return str;
			}

			internal override void PutString(string str) 
			{
				int len = Math.Min( str.Length, buffer.Length - offset );
				System.Text.Encoding.Default.GetBytes( str, 0, len, buffer, offset );

				offset += len;
				if ( offset < buffer.Length ) {
					offset++;
				}
				buffer[offset] = 0;
			}
		}

		/// <summary>
		/// In-memory extended dialog template (dlgVer 1, signature -1) holding one item, laid out
		/// field by field in that header-then-item format; Pack=2 keeps the word alignment the
		/// format uses. The item is a STATIC control with id stc32, which tells the file dialog
		/// where to place its own controls, so they land inside the template form's browser
		/// rectangle.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=2, CharSet=CharSet.Unicode)]
		private sealed class DLGTEMPLATE
		{
			public short dlgVer = 1;
			public short signature = -1;
			public int helpId = 0;
			public int exStyle = WS_EX_CONTROLPARENT;
			public int style = WS_CHILD | DS_3DLOOK | DS_CONTROL | WS_CLIPSIBLINGS;
			public short cDlgItems = 1;
			public short x;
			public short y;
			public short cx;
			public short cy;
			public short menu = 0;
			public short windowClass = 0;
			public short title = 0;

			// Item
			public int item_helpId = 0;
			public int item_exStyle = 0;
			public int item_style = WS_CHILD | WS_VISIBLE;
			public short item_x;
			public short item_y;
			public short item_cx;
			public short item_cy;
			public int item_id = stc32;
			public short item_windowClass = -1;
			public short item_windowClassId = 0x0082; // STATIC
			public short item_title = 0;
			public short extraCount = 0;

			public DLGTEMPLATE( int width, int height, int browserX, int browserY, int browserWidth, int browserHeight ) {
				// width and height is in pixels
				// and we need to convert it to DLU
				// horizontal DLU is 1/4 of the horizontal base unit in pixels
				// vertical DLU is 1/8 of the vertical base unit in pixels

				int dialogBaseUnits = GetDialogBaseUnits();
				// The low word is the horizontal base unit and the high word the vertical one,
				// both in pixels.
				Point dialogBaseUnitsPt = new Point( dialogBaseUnits & 0xFFFF, dialogBaseUnits >> 16 & 0xFFFF );

				// Converts pixels to dialog units. With base units of 8 by 16, a 400 by 300 pixel
				// form becomes 400*4/8 = 200 by 300*8/16 = 150 DLUs.
				cx = (short)( width * 4 / dialogBaseUnitsPt.X );
				cy = (short)( height * 8 / dialogBaseUnitsPt.Y );

				item_x = (short)( browserX * 4 / dialogBaseUnitsPt.X );
				item_y = (short)( browserY * 8 / dialogBaseUnitsPt.Y );
				item_cx = (short)( browserWidth * 4 / dialogBaseUnitsPt.X );
				item_cy = (short)( browserHeight * 8 / dialogBaseUnitsPt.Y );
			}
		}

		/// <summary>
		/// Declared as classes, so the User32 calls below receive them as pointers and fill them
		/// in.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		private class POINT
		{
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		private sealed class NMHDR 
		{
			public IntPtr hwndFrom = IntPtr.Zero;
			public IntPtr idFrom = IntPtr.Zero;
			public int code;
		}

		/// <summary>
		/// Flattened OFNOTIFY: the NMHDR fields followed by pointers to the OPENFILENAME and shell
		/// data. HookProc reads lpOFN from it for selection, type and OK notifications.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			private sealed class OFNOTIFY
		{
			public IntPtr hdr_hwndFrom = IntPtr.Zero;
			public IntPtr hdr_idFrom = IntPtr.Zero;
			public int hdr_code;
			public IntPtr lpOFN = IntPtr.Zero;
			public IntPtr psf = IntPtr.Zero;
			public IntPtr pidl = IntPtr.Zero;
		}

		private const int CDN_FIRST  = -(601);
		private const int CDN_LAST   = -(699);

		/// <summary>
		/// Notification codes that arrive in NMHDR.code of WM_NOTIFY sent to the hook dialog.
		/// </summary>
		private const int CDN_INITDONE		= -601;
		private const int CDN_SELCHANGE		= -602;
		private const int CDN_FOLDERCHANGE	= -603;
		private const int CDN_SHAREVIOLATION= -604;
		private const int CDN_HELP			= -605;
		private const int CDN_FILEOK		= -606;
		private const int CDN_TYPECHANGE	= -607;
		private const int CDN_INCLUDEITEM	= -608;

		/// <summary>
		/// Messages sent to the explorer dialog, the parent of the hook dialog, to read its current
		/// spec, file path and folder, set control text and hide controls.
		/// </summary>
		private const int CDM_FIRST           = (WM_USER + 100);
		private const int CDM_LAST            = (WM_USER + 200);

		private const int CDM_GETSPEC         = CDM_FIRST;
		private const int CDM_GETFILEPATH     = CDM_FIRST + 1;
		private const int CDM_GETFOLDERPATH   = CDM_FIRST + 2;
		private const int CDM_GETFOLDERIDLIST = CDM_FIRST + 3;
		private const int CDM_SETCONTROLTEXT  = CDM_FIRST + 4;
		private const int CDM_HIDECONTROL     = CDM_FIRST + 5;
		private const int CDM_SETDEFEXT       = CDM_FIRST + 6;

		[DllImport("User32")]
		private static extern IntPtr SendMessage( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam );

		[DllImport("User32")]
		private static extern IntPtr SendMessage( IntPtr hWnd, int msg, IntPtr wParam,
		   [MarshalAs( UnmanagedType.LPTStr)] StringBuilder lParam );

		[DllImport("User32")]
		private static extern bool PostMessage( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam );

		[DllImport("User32")]
		private static extern bool EnumChildWindows( IntPtr hWndParent, EnumChildProcCallBack lpEnumFunc, IntPtr lParam);
		private delegate bool EnumChildProcCallBack(IntPtr hwnd,  IntPtr lParam);

		[DllImport("User32")]
		private static extern bool GetWindowRect( IntPtr hWnd, RECT rect );
		[DllImport("User32")]
		private static extern bool GetWindowRect( IntPtr hWnd, out V_RECT rect );

		[DllImport("User32")]
		private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

		[DllImport("User32")]
		private static extern bool MoveWindow( IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint );

		[DllImport("User32")]
		private static extern int GetWindowTextLength(IntPtr hWnd);

		[DllImport("User32",CharSet=CharSet.Auto)]
		private static extern int GetWindowText(IntPtr hWnd, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpString,  int nMaxCount);

		[DllImport("User32")]
		private static extern IntPtr GetDlgItem( IntPtr hDlg, int nIDDlgItem );

		[DllImport("User32")]
		private static extern bool ScreenToClient( IntPtr hWnd, POINT lpPoint );
		[DllImport("User32")]
		private static extern bool GetClientRect( IntPtr hWnd, RECT lpRect );

		[DllImport("User32")]
		private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
		[DllImport("User32")]
		private static extern IntPtr GetParent(IntPtr hWndChild);

		/// <summary>
		/// Bound to SetWindowLong; HookProc uses it to set the dialog's message result when it
		/// refuses CDN_FILEOK.
		/// </summary>
		[DllImport("User32", EntryPoint="SetWindowLong")]
		private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex,  IntPtr dwNewLong);

		[DllImport("User32")]
		private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

		[DllImport("User32")]
		private static extern int GetDialogBaseUnits();

		/// <summary>
		/// Standard OPENFILENAME flag bits; options holds these alongside the two custom OPTION_
		/// bits.
		/// </summary>
		protected const int OFN_READONLY              = 0x00000001;
		protected const int OFN_OVERWRITEPROMPT       = 0x00000002;
		protected const int OFN_HIDEREADONLY          = 0x00000004;
		protected const int OFN_NOCHANGEDIR           = 0x00000008;
		protected const int OFN_SHOWHELP              = 0x00000010;
		protected const int OFN_ENABLEHOOK            = 0x00000020;
		protected const int OFN_ENABLETEMPLATE        = 0x00000040;
		protected const int OFN_ENABLETEMPLATEHANDLE  = 0x00000080;
		protected const int OFN_NOVALIDATE            = 0x00000100;
		protected const int OFN_ALLOWMULTISELECT      = 0x00000200;
		protected const int OFN_EXTENSIONDIFFERENT    = 0x00000400;
		protected const int OFN_PATHMUSTEXIST         = 0x00000800;
		protected const int OFN_FILEMUSTEXIST         = 0x00001000;
		protected const int OFN_CREATEPROMPT          = 0x00002000;
		protected const int OFN_SHAREAWARE            = 0x00004000;
		protected const int OFN_NOREADONLYRETURN      = 0x00008000;
		protected const int OFN_NOTESTFILECREATE      = 0x00010000;
		protected const int OFN_NONETWORKBUTTON       = 0x00020000;
		protected const int OFN_NOLONGNAMES           = 0x00040000;
		protected const int OFN_EXPLORER              = 0x00080000;
		protected const int OFN_NODEREFERENCELINKS    = 0x00100000;
		protected const int OFN_LONGNAMES             = 0x00200000;
		protected const int OFN_ENABLEINCLUDENOTIFY   = 0x00400000;
		protected const int OFN_ENABLESIZING          = 0x00800000;
		protected const int OFN_DONTADDTORECENT		  = 0x02000000;
		protected const int OFN_FORCESHOWHIDDEN       = 0x10000000;

		/// <summary>
		/// Set to None at the start of RunDialog and to OK or Cancel through the DialogResult
		/// property. RunDialog counts OK as success even when the native call returned false.
		/// </summary>
		private DialogResult dialogResult = DialogResult.Cancel;

		/// <summary>
		/// Becomes true at the end of InitDialog. Until then, visibility changes are only recorded
		/// in browserVisible, and FileDlgWindow applies them on its first size or show message.
		/// </summary>
		private bool initDone = false;
		/// <summary>
		/// Options, checkbox info and static text controls
		/// </summary>
		protected int options;

		/// <summary>
		/// Passed unchanged as FlagsEx of the native structure.
		/// </summary>
		protected int exOptions = 0;

		private string defaultExt = null;

		private string[] fileNames = null;
		/// <summary>
		/// Subclass of the native dialog window, created in InitDialog only when a template form is
		/// embedded.
		/// </summary>
		private FileDlgWindow fileDlgWindow = null;

		/// <summary>
		/// Holds the native file buffer while RunDialog runs. The hook handlers parse results from
		/// it into fileNames, and RunDialog's finally block drops it.
		/// </summary>
		private CharBuffer charBuffer;

		/// <summary>
		/// Reusable buffer for window class names in ChildEnumCallBack.
		/// </summary>
		private StringBuilder tmpBuff = new StringBuilder( 100 );

		/// <summary>
		/// Handles of native children that were visible when the browser was hidden; showing the
		/// browser again re-shows only these.
		/// </summary>
		private IntVector prevVisibles = new IntVector();

		/// <summary>
		/// Occurs when the selection changed in the file list.
		/// </summary>
		[Description("Invoked when the selection changed in the file list."), Category("Action")]
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Occurs when the user presses OK.
		/// </summary>
		[Description("Invoked when the user presses OK."), Category("Action")]
		public event CancelEventHandler FileOk;

		/// <summary>
		/// Occurs when the filter index has changed.
		/// </summary>
		[Description("Invoked when the filter index has changed."), Category("Action")]
		public event EventHandler FilterIndexChanged;

		/// <summary>
		/// Occurs when the folder selection has changed.
		/// </summary>
		[Description("Invoked when the folder selection has changed."), Category("Action")]
		public event EventHandler FolderChanged;

		/// <summary>
		/// True if any bit of opt is set in options.
		/// </summary>
		internal bool GetOption( int opt) {
			if (((options) & opt) != 0)
				return true;
			else
				return false;
		}

		internal int GetOptions() {
			// Keeps only the standard flags in this mask before they go to the native Flags; the
			// two custom OPTION_ bits lie outside it and are dropped.
			return (options & 0x00100B1D);
		}

		internal void SetOption(int opt, bool enable) {
			if (enable)
				options |= opt;
			else
				options &= ~opt;
		}

		internal int GetExOptions() {
			return (exOptions);
		}

		/// <summary>
		/// The dialog will appear as explorer by default.
		/// </summary>
		public AdvancedFileDialog(Form templateForm) {
			Reset();
			SetTemplateForm( templateForm );
		}

		/// <summary>
		/// The dialog will appear as explorer by default.
		/// </summary>
		public AdvancedFileDialog() {
			Reset();
		}

		/// <summary>
		/// Resets all the dialog properties to their default values.
		/// </summary>
		public override void Reset() {
			// Defaults: the read-only box is hidden, the path must exist, and an extension is
			// added when a name has none.
			options = unchecked((int)(OFN_HIDEREADONLY|OFN_PATHMUSTEXIST|OPTION_ADDEXTENSION));
			title = null;
			initialDir = null;
			defaultExt = null;
			fileNames = null;
			filter = null;
			filterIndex = 1;
		}

		/// <summary>
		/// Raises the FilterIndexChanged event.
		/// </summary>
		protected virtual void OnFilterIndexChanged(EventArgs e)
		{
			if ( FilterIndexChanged != null ) {
				FilterIndexChanged(this, e);
			}
		}
		
		/// <summary>
		/// Raises the FolderChanged event.
		/// </summary>
		protected virtual void OnFolderChanged(EventArgs e)
		{
			if ( FolderChanged != null ) {
				FolderChanged(this, e);
			}
		}
		
		/// <summary>
		/// Raises the SelectionChanged event.
		/// </summary>
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if ( SelectionChanged != null ) {
				SelectionChanged(this, e);
			}
		}
		
		/// <summary>
		/// Indicates whether an extension is added to file names that have none.
		/// </summary>
		[Description("Indicates that extension should be added to filenames(s) if it doesn't exist"), 
		DefaultValue(true), 
		Category("Behavior")]
		public bool AddExtension
		{
			get {
				return GetOption(OPTION_ADDEXTENSION);
			}

			set {
				SetOption(OPTION_ADDEXTENSION, value);
			}
		}

		/// <summary>
		/// When set, ProcessFileNames also gives a filter extension to names whose extension is not
		/// from the current filter, unless CheckFileExists is on.
		/// </summary>
		public bool AlwaysAddExtension {
			get {
				return GetOption(OPTION_ALWAYSADDEXTENSION);
			}

			set {
				SetOption(OPTION_ALWAYSADDEXTENSION, value);
			}
		}

		/// <summary>
		/// Indicates whether the dialog box displays a warning if the user specifies a filename that does not exist.
		/// </summary>
		[Description("Checks that the file exists before returning from the dialog."), 
		DefaultValue(false), 
		Category("Behavior")]
		public bool CheckFileExists
		{
			get {
				// Besides the native check, makes ProcessFileNames pick only extensions that name
				// an existing file, and makes ValidataFile report missing files.
				return GetOption(OFN_FILEMUSTEXIST);
			}

			set {
				SetOption(OFN_FILEMUSTEXIST, value);
			}
		}
	
		/// <summary>
		/// Indicates whether the dialog box displays a warning if the user specifies a path that does not exist.
		/// </summary>
		[Description("Checks that the path exists before returning from the dialog."), 
		DefaultValue(true), 
		Category("Behavior")]
		public bool CheckPathExists
		{
			get {
				return GetOption(OFN_PATHMUSTEXIST);
			}

			set {
				SetOption(OFN_PATHMUSTEXIST, value);
			}
		}

		/// <summary>
		/// The default extension that's applied to filenames when they don't have an extension.
		/// </summary>
		[Description("The extension to use if none is entered."), 
		DefaultValue(""), 
		Category("Data")]
		public string DefaultExt {
			get {
				return ((defaultExt != null) ? defaultExt : "");
			}

			set {
				defaultExt = value;
			}
		}

		/// <summary>
		/// Indicates whether shortcut links are dereferenced.
		/// </summary>
		[Description("Indicates whether links should be dereferenced."), 
		DefaultValue(true),
		Category("Behavior")]
		public bool DereferenceLinks {
			// Stored inverted as OFN_NODEREFERENCELINKS.
			get {
				return !GetOption(OFN_NODEREFERENCELINKS);
			}

			set {
				SetOption(OFN_NODEREFERENCELINKS, !value);
			}
		}

		/// <summary>
		/// The name of the selected file (or first if MultiSelect is true)
		/// </summary>
		[Description("The file name that will appear in the dialog."), 
		DefaultValue(""), 
		Category("Data")]
		public string FileName {
			get {
				// With multiselect, this is the first of the names parsed from the last native
				// result.
				if (fileNames != null)
					return fileNames[0];
				else
					return string.Empty;
			}
			set {
				// A null value clears the list, so FileNames then returns an empty array.
				if ( value != null ) {
					fileNames = new string[]{value};
				}
				else
					fileNames = null;
				// While the dialog is open, the text is also pushed into the file name combo
				// (cmb13).
				if (hFileDialog!= IntPtr.Zero )
					User.SendMessage(hFileDialog, CDM_SETCONTROLTEXT, (IntPtr)cmb13, value);
			}
		}

		/// <summary>
		/// The names of the selected files (normally only one file is returned)
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		public string[] FileNames {
			get {
				if (fileNames != null)
					return fileNames;
				else
					return new string[ 0 ];
			}
		}

		/// <summary>
		/// Will return the path of the selected file.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SelectedFilePath {
			get {
				// Answers only while the native dialog exists, that is, during RunDialog after the
				// hook has stored its handle.
				if ( hFileDialog == IntPtr.Zero )
					return string.Empty;

				StringBuilder name = new StringBuilder( MAX_PATH );
				// CDM_GETSPEC returns the length including the null, so 1 or less means no name is
				// in the edit.
				int nameLen = (int)SendMessage(hFileDialog, CDM_GETSPEC, name.Capacity, name);
				if ( nameLen <= 1 )
					return string.Empty;

				StringBuilder path = new StringBuilder( MAX_PATH );
				// The full path is returned only when it ends with the spec; a path that does not
				// match the current name yields an empty string.
				if ( (int)SendMessage(hFileDialog, CDM_GETFILEPATH, path.Capacity, path) > 1 &&
					path.ToString().EndsWith( name.ToString() ) )
					return path.ToString();
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// The path of the folder that is currently visible in the dialog.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SelectedFolderPath {
			get {
				if ( hFileDialog == IntPtr.Zero )
					return string.Empty;

				StringBuilder path = new StringBuilder( MAX_PATH );
				// Returns the folder the dialog currently shows, as reported by CDM_GETFOLDERPATH.
				if ( (int)SendMessage(hFileDialog, CDM_GETFOLDERPATH, path.Capacity, path) > 1 )
					return path.ToString();
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Stored with bars as separators; MakeFilterString converts it for the native call, while
		/// GetFilterExtensions parses it as is.
		/// </summary>
		private string filter = null;
		/// <summary>
		/// The filter used in the dialog. In the form "Text files|*.txt|All files|*.*"
		/// </summary>
		[Description("The filter used in the dialog. In the form \"Text files|*.txt|All files|*.*\""), 
		DefaultValue(""), 
		Category("Data")]
		public string Filter {
			get {
				return (filter != null ? filter : string.Empty);
			}

			set {
				filter = value;
			}
		}

		private int filterIndex = 1;
		/// <summary>
		/// The index of the filter to use. 1 indicates the first filter 
		/// </summary>
		[Description("The index of the filter to use. 1 indicates the first filter"), 
		DefaultValue(1), 
		Category("Data")]
		public int FilterIndex {
			get {
				return filterIndex;
			}

			set {
				// The event fires only on an actual change. DoFileOk and the CDN_TYPECHANGE
				// handler both assign here, so handlers see type changes the user makes in the
				// dialog.
				if (filterIndex != value) {
					filterIndex = value;
					OnFilterIndexChanged(EventArgs.Empty);
				}
			}
		}

		private string initialDir;
		/// <summary>
		/// The initial directory to use when showing dialog.
		/// </summary>
		[Description("The initial directory to use when showing dialog."), 
		DefaultValue(""), 
		Category("Data")]
		public string InitialDir {
			get {
				return (initialDir != null ? initialDir : string.Empty);
			}

			set {
				initialDir = value;
			}
		}

		/// <summary>
		/// Indicates whether the dialog box restores the current directory before closing.
		/// </summary>
		[Description("Restores the directory to the same as when the dialog was opened."), 
		DefaultValue(false), 
		Category("Behavior")]
		public bool RestoreDirectory {
			get {
				return GetOption(OFN_NOCHANGEDIR);
			}

			set {
				// Note that internally OFN_NOCHANGEDIR has the meaning true when restore
				SetOption(OFN_NOCHANGEDIR, value);
			}
		}

		/// <summary>
		/// Read in InitDialog, only when a template form is embedded: when false, the file name
		/// label, edit and combo are hidden and the file list is stretched down instead.
		/// </summary>
		private bool showFileEdit = true;
		/// <summary>
		/// Indicates whether the filename edit and the file format edit should be shown.
		/// </summary>
		[Description("Indicates whether the filename edit and the file format edit should be shown."), 
		DefaultValue(true), 
		Category("Appearance")]
		public bool ShowFileEdit {
			get {
				return showFileEdit;
			}
			set {
				showFileEdit = value;
			}
		}

		/// <summary>
		/// Read in InitDialog, only when a template form is embedded: when false, the file type
		/// label and combo are hidden.
		/// </summary>
		private bool showTypeEdit = true;
		/// <summary>
		/// Indicates whether the filename edit and the file format edit should be shown.
		/// </summary>
		[Description("Indicates whether the filename edit and the file format edit should be shown."), 
		DefaultValue(true), 
		Category("Appearance")]
		public bool ShowTypeEdit {
			get {
				return showTypeEdit;
			}
			set {
				showTypeEdit = value;
			}
		}
		
		/// <summary>
		/// Indicates whether the dialog box contains a help button.
		/// </summary>
		[Description("Indicates that the help button should be shown in the dialog."), 
		DefaultValue(false), 
		Category("Appearance")]
		public bool ShowHelp {
			get {
				// Also decides in InitDialog whether a missing help placeholder blocks the
				// realignment of the name and type fields.
				return GetOption(OFN_SHOWHELP);
			}
			
			set {
				SetOption(OFN_SHOWHELP, value);
			}
		}
		
		private string title = null;
		/// <summary>
		/// The title of the dialog.
		/// </summary>
		[Description("The title of the dialog."), 
		DefaultValue(""), 
		Category("Appearance")]
		public string Title {
			// An explicit title wins. Otherwise the live dialog's caption is read back, or an
			// empty string is returned when no dialog is open.
			get {
				if (title != null)
					return title;
				else {
					if (hFileDialog != IntPtr.Zero) {
						int len = GetWindowTextLength(hFileDialog);
						StringBuilder buf = new StringBuilder(len);
						GetWindowText(hFileDialog, buf, buf.Capacity + 1 );
						return buf.ToString();
					}
					else {
						return "";
					}
				}
			}
			
			set {
				title = value;
			}
		}

		/// <summary>
		/// Client size remembered from the last WM_SIZE of the embedded dialog. FileDlgWindow
		/// applies nonzero values when the dialog is next shown; zero keeps the native size for
		/// that dimension.
		/// </summary>
		int width = 0;

		public int Width {
			get {
				return width;
			}
			set {
				width = value;
			}
		}

		int height = 0;

		public int Height {
			get {
				return height;
			}
			set {
				height = value;
			}
		}

		/// <summary>
		/// Indicates whether the dialog accepts names with invalid filename characters.
		/// </summary>
		[Description("Validates filenames before returning from the dialog box."), 
		DefaultValue(true), 
		Category("Behavior")]
		public bool ValidateNames {
			get {
				// Stored inverted as OFN_NOVALIDATE; it also gates all of ProcessFileNames.
				return !GetOption(OFN_NOVALIDATE);
			}

			set {
				SetOption(OFN_NOVALIDATE, !value);
			}
		}
		
		protected virtual void OnFileOk(CancelEventArgs e) {
			if (FileOk != null) FileOk(this, e);
		}

		/// <summary>
		/// Walks every child of the native dialog; ChildEnumCallBack reads the lParam of 1 or 0 as
		/// show or hide. Nothing is touched before initDone.
		/// </summary>
		private void InternalSetBrowserVisible( bool visible ) {
			if ( initDone )
				EnumChildWindows(
					hFileDialog, 
					new EnumChildProcCallBack( ChildEnumCallBack ),
					visible ? (IntPtr)1 : IntPtr.Zero );
		}

		private bool browserVisible = true;
		[Browsable( false ),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool BrowserVisible {
			get {
				return browserVisible;
			}
			set {
				// Only a real change triggers the walk over the child windows.
				if ( value != browserVisible) {
					browserVisible = value;
					InternalSetBrowserVisible( value );
				}
			}
		}

		/// <summary>
		/// Tab pages were replaced by panels in ScanTemplateForm. This handler shows the panel for
		/// the selected tab at the page's position, offset by the TabControl's location, and hides
		/// the rest. It then shows the native browser only when the selected page is the one that
		/// held the browserControl label.
		/// </summary>
		private void tabControl_SelectedIndexChanged( object source, EventArgs e ) {
			TabControl tabControl = ( (TabControl)source );
			TabPage tabPage = tabControl.SelectedTab;
			Panel tabPanel = null;
			for ( int i = 0; i < tabPanels.Length; i++) {
				if ( tabControl.SelectedIndex == i ) {
					tabPanels[i].Size = tabPage.Size;
					tabPanels[i].Location = tabPage.Location + new Size( tabControl.Left, tabControl.Top );
					tabPanels[i].Visible = true;
					tabPanels[i].BringToFront();
					tabPanel = tabPanels[i];
				}
				else 
					tabPanels[i].Visible = false;
			}

			if ( browserPage != null ) {
				BrowserVisible = (browserPage == tabPage);
				tabPanel.Focus();
			}
		}

		/// <summary>
		/// Lets code close the dialog from outside the native flow. OK or Cancel is stored and
		/// IDCANCEL is posted, so the native dialog closes as cancelled and RunDialog turns a
		/// stored OK into success. Other values are ignored.
		/// </summary>
		public DialogResult DialogResult {
			get {
				return dialogResult;
			}
			set {
				if ( value == DialogResult.OK || value == DialogResult.Cancel ) {
					dialogResult = value;
					PostMessage( hFileDialog, WM_COMMAND, (IntPtr)IDCANCEL, IntPtr.Zero );
				}
			}
		}

		/// <summary>
		/// SetTemplateForm sets canUseTemplateForm and each RunDialog clears it, so a form is
		/// embedded at most once per SetTemplateForm call.
		/// </summary>
		private Form templateForm = null;
		private bool canUseTemplateForm = false;
		private TabControl tabControl = null;
		private Panel[] tabPanels = null;

		/// <summary>
		/// Placeholder rectangles in template form client coordinates, taken from controls found by
		/// ScanTemplateForm. The has flags, or IsEmpty for the type rectangles, tell InitDialog and
		/// ChildEnumCallBack which native controls to move and to leave visible.
		/// </summary>
		private Rectangle browserRect;
		private bool hasBrowserRect = false;
		private TabPage browserPage = null;

		private Rectangle okButtonRect;
		private bool hasOkButtonRect = false;

		private Rectangle cancelButtonRect;
		private bool hasCancelButtonRect = false;

		private Rectangle helpButtonRect;
		private bool hasHelpButtonRect = false;

		private Rectangle typeLabelRect;

		private Rectangle typeComboRect;

		/// <summary>
		/// hFileDialog is the explorer dialog and hTemplateDialog the child hook dialog created
		/// from the template; HookProc refreshes both on every message.
		/// </summary>
		private IntPtr hFileDialog = IntPtr.Zero;
		private IntPtr hTemplateDialog = IntPtr.Zero;

		/// <summary>
		/// Windows reparented into the native dialog; ChildEnumCallBack skips them, and WM_DESTROY
		/// hands them back to the template form.
		/// </summary>
		private IntPtr[] children = null;

		/// <summary>
		/// Walks the template form recursively, finds placeholders by their Text and removes them
		/// from the form. With scanForBrowser set, it looks only for the "browserControl" label.
		/// Otherwise it replaces the TabControl's pages by panels and collects the OK, Cancel,
		/// help, type combo and type label places. x and y accumulate the parents' offsets, so a
		/// label at (10, 20) inside a panel at (5, 5) gives browserRect (15, 25).
		/// </summary>
		private void ScanTemplateForm( Control parent, int x, int y, TabPage currTabPage, bool scanForBrowser )
		{
			Control[] controls = null;
			bool isTabControl = false;

			// Only one TabControl is allowed. A second one found while scanning for the browser is
			// an error; on the later pass the same control is met again and accepted.
			if ( parent is TabControl ) {
				if ( tabControl != null ) {
					if ( scanForBrowser )
						throw new ArgumentException( "Cannot have more than one TabControl in the template form" );
				}

				isTabControl = true;
				tabControl = (TabControl)parent;
				// Moves each page's controls onto a panel placed where the page sits within the
				// TabControl's parent. The TabControl is sent behind the panels, and the panels
				// are scanned instead of the pages.
				if ( ! scanForBrowser ) {
					tabPanels = new Panel[tabControl.Controls.Count];
					for ( int tabIndex = 0; tabIndex < tabControl.Controls.Count; tabIndex++) {
						TabPage tp = (TabPage)tabControl.Controls[tabIndex];
						Control[] tpControls = new Control[tp.Controls.Count];
						tp.Controls.CopyTo( tpControls, 0 );

						Panel panel = new Panel();
						panel.BackColor = tp.BackColor;
						tabPanels[tabIndex] = panel;
						panel.Size = tp.Size;
						panel.Location = tp.Location + new Size( tabControl.Left, tabControl.Top );
						panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
						panel.Visible = (tabControl.SelectedIndex == tabIndex);
						panel.Controls.AddRange( tpControls );
					}
					parent.Parent.Controls.AddRange( tabPanels );
					tabControl.SendToBack();
					controls = tabPanels;
				}
			}

			if ( controls == null ) {
				controls = new Control[parent.Controls.Count];
				parent.Controls.CopyTo( controls, 0 );
			}

			// Iterates from the end because matched controls are removed from parent.Controls
			// during the loop.
			int i = controls.Length;
			while ( (--i) >= 0 ) {
				Control c = controls[i];

				// Inside a TabControl, the i-th child is the i-th page, which tells nested matches
				// which tab they belong to; on the panel pass the panels share the page indexes.
				if ( isTabControl )
					currTabPage = (TabPage)parent.Controls[i];

				string ctrlTag = c.Text;

				// Only the first match of each tag counts; later controls with the same text are
				// left in place.
				if ( scanForBrowser 
					&& c is Label
					&& ctrlTag.Equals( "browserControl" ) 
					&& !hasBrowserRect ) {

					browserRect = c.Bounds;
					browserRect.Offset( x, y );
					hasBrowserRect = true;
					if ( tabControl != null )
						tabControl.SelectedIndexChanged += new EventHandler( tabControl_SelectedIndexChanged );

					browserPage = currTabPage;
					// The browser starts visible only if there is no TabControl or its page is the
					// selected tab.
					browserVisible = ( tabControl == null || tabControl.SelectedTab == browserPage );
					parent.Controls.Remove( c );
				}
				else if ( ! scanForBrowser 
					&& c is Button ) {

					if ( ctrlTag.Equals( "okButton" ) 
						&& !hasOkButtonRect ) {

						okButtonRect = c.Bounds;
						okButtonRect.Offset( x, y );
						hasOkButtonRect = true;
						parent.Controls.Remove( c );
					}
					else if ( ctrlTag.Equals( "cancelButton" ) 
						&& !hasCancelButtonRect ) {

						cancelButtonRect = c.Bounds;
						cancelButtonRect.Offset( x, y );
						hasCancelButtonRect = true;
						parent.Controls.Remove( c );
					}
					else if ( ctrlTag.Equals( "helpButton" ) 
						&& !hasHelpButtonRect ) {

						helpButtonRect = c.Bounds;
						helpButtonRect.Offset( x, y );
						hasHelpButtonRect = true;
						parent.Controls.Remove( c );
					}
				}
				else if ( ! scanForBrowser 
					&& c is ComboBox ) {

					if ( ctrlTag.Equals( "typeComboBox" ) 
						&& typeComboRect.IsEmpty ) {

						typeComboRect = c.Bounds;
						typeComboRect.Offset( x, y );
						parent.Controls.Remove( c );
					}
				}
				else if ( ! scanForBrowser
					&& c is Label ) {

					if ( ctrlTag.Equals( "typeLabel" ) 
						&& typeLabelRect.IsEmpty ) {

						typeLabelRect = c.Bounds;
						typeLabelRect.Offset( x, y );
						parent.Controls.Remove( c );

					}
				}

				// Recurses with this control's offset added. Removed controls are still descended
				// into, since c comes from the copied array.
				if ( c.HasChildren)
					ScanTemplateForm( c, x + c.Left, y + c.Top, currTabPage, scanForBrowser );
			}
		}

		/// <summary>
		/// Disposes the previous template form and its TabControl, and clears the browser, button
		/// and type combo placeholders so the next scan starts fresh.
		/// </summary>
		private void ResetTemplateForm() {
			if ( templateForm != null ) {
				templateForm.Dispose();
				templateForm = null;
				if ( tabControl != null )
					tabControl.Dispose();
				tabControl = null;
				tabPanels = null;
				hasBrowserRect = false;
				browserPage = null;
				hasOkButtonRect = false;
				hasCancelButtonRect = false;
				hasHelpButtonRect = false;
				typeComboRect = Rectangle.Empty;
			}
		}

		/// <summary>
		/// Takes ownership of the form, which is disposed on the next call or on Dispose, and pins
		/// it at the origin. It runs the browser pass of ScanTemplateForm now because RunDialog
		/// needs browserRect before the native dialog exists. A null form just clears the previous
		/// one.
		/// </summary>
		public void SetTemplateForm( Form templateForm ) {
			ResetTemplateForm();
			this.templateForm = templateForm;
			if ( templateForm != null ) {
				templateForm.StartPosition = FormStartPosition.Manual;
				templateForm.Location = new Point( 0, 0 );
				ScanTemplateForm( templateForm, 0, 0, null, true );
				canUseTemplateForm = true;
			}
		}

		/// <summary>
		/// Centers the dialog horizontally and places it one third down the working area of the
		/// screen under the mouse pointer. For example, a 1920 by 1040 working area at the origin
		/// and a 600 by 400 window give x = (1920 - 600) / 2 = 660 and y = (1040 - 400) / 3 = 213.
		/// Size and z-order stay unchanged.
		/// </summary>
		private static void MoveToScreenCenter(IntPtr hDlg, int wantedWidth, int wantedHeight)
		{
			RECT rc = new RECT();

			GetWindowRect(hDlg, rc);

			Rectangle workingArea = Screen.GetWorkingArea( Control.MousePosition );

			int xpos = workingArea.X + ( workingArea.Width - rc.right + rc.left)/2;
			int ypos = workingArea.Y + ( workingArea.Height - rc.bottom + rc.top)/3;

			SetWindowPos(hDlg, IntPtr.Zero, xpos, ypos, rc.right - rc.left, rc.bottom - rc.top, SWP_NOZORDER|SWP_NOACTIVATE|SWP_NOSIZE);
		}


		/// <summary>
		/// Lists the extensions of the filter entry at FilterIndex (1-based), followed by
		/// DefaultExt. Only patterns of the form *.ext count; *.* and similar patterns are skipped.
		/// </summary>
		private string[] GetFilterExtensions() {
			ArrayList al = new ArrayList();

			if (filter != null) {
				/* Advance to selected filter */
				int index = 0, length = filter.Length;

				// Skips 2 * FilterIndex - 1 bar-separated fields to land on the pattern part of
				// the chosen pair. With "Text|*.txt;*.log|All|*.*" and FilterIndex 1, one field is
				// skipped and the result is txt and log. With FilterIndex 2, three are skipped,
				// *.* is ignored, and only DefaultExt remains, if set.
				int i = FilterIndex * 2;
				while (--i > 0) {
					while (index < length && filter[index] != '|')
						index++;
					if (index < length)
						index++;
				}
				while (index < length && filter[index]!='|') {
					int startPos = index;
					while (index < length && filter[index] != ';' && filter[index] != '|')
						index++;

					if ((index - startPos) >= 3 && filter[startPos] == '*' && filter[startPos+1]=='.' && filter[startPos+2]!='*') {
						al.Add(filter.Substring(startPos + 2, index - startPos - 2));
					}

					if (index < length && filter[index] == ';')
						index++;
				}

				// DefaultExt is appended last, so a filter extension comes first when
				// ProcessFileNames takes extension[0]. It is added only when a filter is set.
				if (defaultExt != null) {
					al.Add(defaultExt);
				}
			}

			string[] extension = new string[al.Count];
			al.CopyTo( extension );
			return extension;
		}

		/// <summary>
		/// Shows a message box titled with the native dialog's caption.
		/// </summary>
		protected DialogResult ShowMessage( string msg, MessageBoxButtons buttons ) {
			int len = GetWindowTextLength(hFileDialog);
			StringBuilder buf = new StringBuilder(len);
			GetWindowText( hFileDialog , buf, buf.Capacity + 1 );
			return MessageBox.Show(null, msg, buf.ToString(), buttons );
		}

		protected bool PromptFileCreate( string fileName ) {
			return ( ShowMessage( "Do you want to create?", MessageBoxButtons.YesNo ) == DialogResult.Yes );
		}

		protected void PromptFileNotFound( string fileName ) {
			ShowMessage( "File not found", MessageBoxButtons.OK );
		}

		/// <summary>
		/// Per-name validation hook that ProcessFileNames calls after applying extensions;
		/// returning false keeps the dialog open.
		/// </summary>
		protected virtual bool ValidataFile( string fileName ) {
			if ( CheckFileExists && !File.Exists( fileName ) ) {
				PromptFileNotFound( fileName );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adjusts and validates each name in fileNames in place, returning false at the first name
		/// ValidataFile rejects. Nothing is done when ValidateNames is off.
		/// </summary>
		private bool ProcessFileNames()
		{
			if (ValidateNames) {
				string[] extension = GetFilterExtensions();

				for ( int i = 0; i < fileNames.Length; i++ ) {
					string fileName = fileNames[i];
					// A name gets an extension when either add option is on and it has none.
					bool addExt = ( AddExtension || AlwaysAddExtension ) && !Path.HasExtension( fileName );

					// Special work around for AlwaysAddExtension, since it's not possible to always add a specific extension
					// when multiple are defined.
					if ( ! addExt && AlwaysAddExtension && !CheckFileExists ) {
						bool extensionFound = false;

						for ( int j = 0; j < extension.Length; j++ )  {
							if ( fileName.EndsWith( "." + extension[j] ) )
								extensionFound = true;
						}
						// A name whose extension is not from the filter gets a trailing dot, so
						// Path.ChangeExtension appends rather than replaces: "report.v2" becomes
						// "report.v2." and then "report.v2.txt".
						if ( !extensionFound ) {
							addExt = true;
							if ( Path.HasExtension( fileName ) )
								fileName += ".";
						}
					}

					if ( addExt ) {
						// Without the existence check, the first filter extension is used. With
						// it, each extension is tried and the first that names an existing file
						// wins; otherwise the name stays unchanged.
						if ( !CheckFileExists ) {
							if ( extension.Length > 0 )
								fileName = Path.ChangeExtension( fileName, extension[0] );
						}
						else {
							for ( int j = 0; j < extension.Length; j++ )  {
								string newFileName = Path.ChangeExtension( fileName, extension[j] );
								if ( File.Exists( newFileName ) ) {
									fileName = newFileName;
									break;
								}
							}
						}
						fileNames[i] = fileName;
					}

					if ( !ValidataFile( fileName ) )
						return false;
				}
			}
					
			return true;
		}

		/// <summary>
		/// Parses the native multiselect result: the first string is the directory, and the
		/// following strings are names, ending at an empty string. A single string means one file
		/// was picked, and it is already a full path.
		/// </summary>
		private string[] GetMultiselectFiles( CharBuffer charBuffer ) {
			string dir = charBuffer.GetString();
			string fileName = charBuffer.GetString();

			if ( fileName.Length == 0 )
				return new string[]{ dir };

			// Adds a separator to a directory such as "C:\Data", but not to a root such as "C:\".
			if ( dir[dir.Length -  1] != '\\' )
				dir += "\\";

			ArrayList filesArr = new ArrayList();

			while ( fileName.Length > 0) {
				// Names that start with a backslash, or that are longer than three characters and
				// start with a drive such as "C:\", are kept as they are; others are joined to the
				// directory.
				if ( fileName[0] != '\\' 
					&& ( fileName.Length <= 3 
					|| fileName[1] != ':'
					|| fileName[2] != '\\' ) ) {

					fileName = dir + fileName;
				}

				filesArr.Add( fileName );

				fileName = charBuffer.GetString();
			}
			string[] files = new string[ filesArr.Count ];
			filesArr.CopyTo ( files );
			return files;
		}

		/// <summary>
		/// Reads the native structure, copies its file buffer back into charBuffer and replaces
		/// fileNames from it. It is called on selection changes and when OK is pressed.
		/// </summary>
		private void UpdateFileNames( IntPtr pOfn )
		{
			OPENFILENAME50_I ofn = (OPENFILENAME50_I)Marshal.PtrToStructure( pOfn, typeof( OPENFILENAME50_I ) );

			charBuffer.PutCoTaskMem( ofn.lpstrFile );

			if ( ( options & OFN_ALLOWMULTISELECT ) != 0 ) {
				fileNames = GetMultiselectFiles( charBuffer );
			}
			else {
				this.fileNames = new string[] { charBuffer.GetString() };
			}
		}


		/// <summary>
		/// Handles CDN_FILEOK: syncs the read-only state and filter index from the native
		/// structure, reloads and processes the names, then raises FileOk. Returns true only when
		/// processing succeeds and no handler cancels.
		/// </summary>
		private bool DoFileOk(IntPtr pOfn) {
			OPENFILENAME50_I  ofn = (OPENFILENAME50_I)Marshal.PtrToStructure( pOfn, typeof( OPENFILENAME50_I ) );

			// Not nice, but we must update read only flags and filter index
			options = (options & ~OFN_READONLY) | ((ofn.Flags) & OFN_READONLY);
			// Assigning through the property raises FilterIndexChanged when the user switched
			// type.
			FilterIndex = ofn.nFilterIndex;

			UpdateFileNames( pOfn );

			if (ProcessFileNames() ) {
				CancelEventArgs ce = new CancelEventArgs();
				// Exceptions from FileOk handlers go to the application's thread exception handler
				// instead of unwinding through the native hook. The dialog then closes unless
				// Cancel was set before the exception.
				try {
					OnFileOk(ce);
				} 
				catch (Exception ex) {
					Application.OnThreadException(ex);
				}
				if (!ce.Cancel)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Moves and resizes a native dialog control to rect in dialog client coordinates; controls
		/// that are not found are skipped.
		/// </summary>
		private void MoveControl( int id, Rectangle rect ) {
			IntPtr hControl = GetDlgItem( hFileDialog, id );
			if ( hControl != IntPtr.Zero ) {
				SetWindowPos( hControl, IntPtr.Zero,
					rect.X,
					rect.Y,
					rect.Width,
					rect.Height,
					SWP_NOZORDER | SWP_NOACTIVATE 
					);
			}
		}

		/// <summary>
		/// Keeps the control's left and top, converted from screen to dialog client coordinates,
		/// and sets its width so its right edge lands at right.
		/// </summary>
		private void SetControlRight( int id, int right ) {
			RECT rc = new RECT();
			POINT pt = new POINT();
			IntPtr hControl = GetDlgItem(hFileDialog, id);
			if (hControl != IntPtr.Zero) {
				GetWindowRect(hControl, rc);
				pt.x = rc.left;
				pt.y = rc.top;
				ScreenToClient(hFileDialog, pt);
				SetWindowPos(hControl, IntPtr.Zero,
					pt.x,
					pt.y,
					right - pt.x,
					rc.bottom - rc.top,
					SWP_NOZORDER | SWP_NOACTIVATE
					);
			}
		}

		/// <summary>
		/// Called from HookProc on CDN_INITDONE. Without a usable template form, it only centers
		/// the dialog and sets initDone. Otherwise it turns the form into a borderless child sized
		/// to the dialog's client area and rescans it for placeholders. It then shrinks the hook
		/// dialog, reparents the form into the dialog at the bottom of the z-order and moves the
		/// native controls onto the placeholders.
		/// </summary>
		private void InitDialog() { 
			MoveToScreenCenter( hFileDialog, width, height );

			if ( templateForm != null && canUseTemplateForm ) {

				RECT rcMain = new RECT();
				GetClientRect( hFileDialog, rcMain );
				templateForm.TopLevel = false;
				templateForm.FormBorderStyle = FormBorderStyle.None;
				templateForm.Visible = true;
				templateForm.CreateControl();

				// Ensure handle so that the form is resized properly
				IntPtr hTplForm = templateForm.Handle;

				// Sizing before the second scan lets anchored controls and panels settle, so the
				// recorded rectangles match the dialog's client area.
				templateForm.ClientSize = new Size( rcMain.right - rcMain.left, rcMain.bottom - rcMain.top );
				ScanTemplateForm( templateForm, 0, 0, null, false );

				RECT rcFormDlg = new RECT();
				GetClientRect( hTemplateDialog, rcFormDlg );
				// Without SWP_NOSIZE, this resizes the hook dialog to zero by zero.
				SetWindowPos( hTemplateDialog, IntPtr.Zero, 0, 0, 0, 0, SWP_NOZORDER | SWP_NOMOVE | SWP_NOACTIVATE );

				// Recorded so ChildEnumCallBack never hides the form and WM_DESTROY hands it back
				// before the dialog is destroyed.
				children = new IntPtr[1];
				children[0] = templateForm.Handle;

				SetParent( templateForm.Handle, hFileDialog );

				// Placed at the bottom so the native controls drawn over it stay visible.
				SetWindowPos( templateForm.Handle, HWND_BOTTOM, 0,0,0,0, SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE );

				// The name and type fields are realigned only when both main buttons have
				// placeholders and the help button is either placed or not shown.
				if ( hasOkButtonRect && hasCancelButtonRect ) {
					if ( hasHelpButtonRect || !ShowHelp ) {
						// Stretches the file name edit and both combos so their right edges line
						// up with the file list's.
						if ( showFileEdit ) {
							IntPtr hList = GetDlgItem( hFileDialog, lst1 );
							if ( hList != IntPtr.Zero ) {
								POINT pt = new POINT();
								GetWindowRect( hList, rcMain );
								pt.x = rcMain.right;
								pt.y = rcMain.top;
								ScreenToClient ( hFileDialog, pt );

								int right = pt.x;

								SetControlRight( edt1, right );
								SetControlRight( cmb1, right );
								SetControlRight( cmb13, right );
							}
						}
						else {
							// With the name edit hidden, the file list is extended down to the
							// bottom of the places bar, or of the type combo when there is no
							// places bar.
							IntPtr hList = GetDlgItem( hFileDialog, lst1 );
							if ( hList != IntPtr.Zero ) {
								IntPtr hPlacesBar = GetDlgItem( hFileDialog, ID_PLACESBAR );
								if ( hPlacesBar == IntPtr.Zero )
									hPlacesBar = GetDlgItem( hFileDialog, cmb1 );
								if ( hPlacesBar != IntPtr.Zero ) {
									POINT pt = new POINT();
									GetWindowRect( hPlacesBar, rcMain );
									int placesBarBottom = rcMain.bottom;

									GetWindowRect( hList, rcMain );
									SetWindowPos( hList, IntPtr.Zero, 0, 0, rcMain.right - rcMain.left, placesBarBottom - rcMain.top,
										SWP_NOZORDER | SWP_NOMOVE | SWP_NOACTIVATE );
								}
							}
						}
					}
				}

				if ( hasOkButtonRect )
					MoveControl( IDOK, okButtonRect );
				if ( hasCancelButtonRect )
					MoveControl( IDCANCEL, cancelButtonRect );
				if ( hasHelpButtonRect )
					MoveControl( psh15, helpButtonRect );

				if ( !typeComboRect.IsEmpty )
					MoveControl( cmb1, typeComboRect );
				if ( !typeLabelRect.IsEmpty )
					MoveControl( stc2, typeLabelRect );

				// Hiding goes through CDM_HIDECONTROL, so the explorer dialog itself hides its
				// controls.
				if ( !showTypeEdit ) {
					SendMessage(
						hFileDialog, 
						CDM_HIDECONTROL, 
						(IntPtr)stc2, 
						(IntPtr)0);
					SendMessage(
						hFileDialog, 
						CDM_HIDECONTROL, 
						(IntPtr)cmb1, 
						(IntPtr)0);
				}

				if ( !showFileEdit ) {
					SendMessage(
						hFileDialog, 
						CDM_HIDECONTROL, 
						(IntPtr)stc3, 
						(IntPtr)0);
					SendMessage(
						hFileDialog, 
						CDM_HIDECONTROL, 
						(IntPtr)edt1, 
						(IntPtr)0);
					SendMessage(
						hFileDialog, 
						CDM_HIDECONTROL, 
						(IntPtr)cmb13, 
						(IntPtr)0);
				}

				fileDlgWindow = new FileDlgWindow( this );
			}
			initDone = true;
		}


		internal delegate IntPtr WndProcCallBack(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);




		/// <summary>
		/// Hook procedure of the child template dialog. hDlg is that child and its parent is the
		/// explorer dialog, so both handles are stored on every message. Only WM_NOTIFY is handled,
		/// and the return value is 0 except when a file OK is refused.
		/// </summary>
		protected override IntPtr HookProc(IntPtr hDlg, int uiMsg, IntPtr wParam, IntPtr lParam) {
			hTemplateDialog = hDlg;
			IntPtr parentDlg = GetParent( hDlg );
			hFileDialog = parentDlg;

			switch ( uiMsg ) {
				case WM_NOTIFY:
					NMHDR h = (NMHDR)Marshal.PtrToStructure( lParam, typeof(NMHDR));
					switch ( h.code ) {
						case CDN_SELCHANGE:
							/// Invoked when the selection in the filelist was changed. The application can get the new selection by sending the CDM_GETSPEC message to the Open or Save As dialog box.
							OFNOTIFY ofNotify = (OFNOTIFY)Marshal.PtrToStructure( lParam, typeof(OFNOTIFY));
							UpdateFileNames( ofNotify.lpOFN );


							OnSelectionChanged( EventArgs.Empty );

							break;
						case CDN_FOLDERCHANGE:
							/// Invoked when the path shown in the dialog box changes. The application can get the File Open dialog box's current path by sending the CDM_GETFOLDERPATH message to the Open or Save As dialog box.
							OnFolderChanged( EventArgs.Empty );
							OnSelectionChanged( EventArgs.Empty );
							break;
						case CDN_TYPECHANGE:
							/// Invoked when the user changes the file type. The dialog box passes in the OFNOTIFY structure the current zero-based index of the file type. The dialog procedure can get a copy of this OFNOTIFY structure by processing the WM_NOTIFY message. The dialog procedure can get the index of the new file type by checking the nFilterIndex member of the OPENFILENAME structure pointed to by the lpOFN member of the OFNOTIFY structure.
							OFNOTIFY ofNotifyType = (OFNOTIFY)Marshal.PtrToStructure(lParam, typeof(OFNOTIFY));
							OPENFILENAME50_I ofn1 = (OPENFILENAME50_I)Marshal.PtrToStructure( ofNotifyType.lpOFN, typeof( OPENFILENAME50_I ) );
							FilterIndex = ofn1.nFilterIndex;
							break;
						case CDN_FILEOK:
							/// Invoked when the user chooses an Open or Save As dialog box's Open or Save button. If the dialog box procedure monitors this notification and returns zero, the dialog box closes. If it returns a nonzero value, the dialog box remains open.
							OFNOTIFY ofNotifyFileOk = (OFNOTIFY)Marshal.PtrToStructure(lParam, typeof(OFNOTIFY));
							if ( ! DoFileOk(ofNotifyFileOk.lpOFN) ) {
								// For CDN_FILEOK, the dialog reads the answer from its message
								// result. Setting it to nonzero here, along with the return value,
								// keeps the dialog open.
								SetWindowLongPtr( hDlg, 0, (IntPtr)(-1) );
								return (IntPtr)(-1);
							}
							break;
						case CDN_INITDONE:
							/// Invoked when the Open or Save As dialog box has finished painting. Used because, although an application monitoring the WM_INITDIALOG message knows when the initial dialog box has been created, it does not know when the dialog box is actually ready to be seen by the user.
							InitDialog();
	
							break;
					}
					break;
				default:
					break;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Turns "Text|*.txt" into "Text\0*.txt\0". Each bar becomes a null, and the extra array
		/// slot adds the trailing null, so the marshalled string ends with the double null the
		/// native filter list needs.
		/// </summary>
		private static string MakeFilterString( string str ) {
			if ( str == null )
				return null;

			char[] chars = new char[str.Length + 1];

			for ( int i = 0; i < str.Length; i++ ) {
				if ( str[i] == '|' )
					chars[i] = '\x00';
				else
					chars[i] = str[i];
			}
			return new string( chars );
		}

		/// <summary>
		/// Managed mirror of OPENFILENAME with Pack=1; the string fields are marshalled as LPTStr
		/// and lpfnHook as a function pointer to HookProc.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Auto)]
		protected sealed class OPENFILENAME50_I 
		{
			public int lStructSize;
			public IntPtr hwndOwner;
			public IntPtr hInstance;
			[MarshalAs(UnmanagedType.LPTStr)] public string lpstrFilter;
			public IntPtr lpstrCustomFilter;
			public int nMaxCustFilter = 0;
			public int nFilterIndex = 0;
			public IntPtr lpstrFile;
			public int nMaxFile = 0;
			public IntPtr lpstrFileTitle;
			public int nMaxFileTitle = 0;
			[MarshalAs(UnmanagedType.LPTStr)] public string lpstrInitialDir;
			[MarshalAs(UnmanagedType.LPTStr)] public string lpstrTitle;
			public int Flags = 0;
			public short nFileOffset = 0;
			public short nFileExtension = 0;
			[MarshalAs(UnmanagedType.LPTStr)] public string lpstrDefExt;
			public IntPtr lCustData;
			internal WndProcCallBack lpfnHook;
			[MarshalAs(UnmanagedType.LPTStr)] public string lpTemplateName;
			public IntPtr pvReserved;
			public int dwReserved = 0; 
			public int FlagsEx = 0;
		}

		/// <summary>
		/// Builds the native structure, hands it to the subclass's RunFileDialog and frees the
		/// native memory afterwards, even on failure.
		/// </summary>
		protected override bool RunDialog(IntPtr hWndOwner) {

			OPENFILENAME50_I ofn = new OPENFILENAME50_I();

			WndProcCallBack cb = new WndProcCallBack(HookProc);

			IntPtr templateDialog = IntPtr.Zero;

			// A browser placeholder yields an in-memory template sized to the template form; it is
			// passed as hInstance together with OFN_ENABLETEMPLATEHANDLE.
			if ( hasBrowserRect ) {
				Size size = templateForm.ClientSize;
				DLGTEMPLATE dlgTemplate = new DLGTEMPLATE( size.Width, size.Height,
					browserRect.X, browserRect.Y,
					browserRect.Width, browserRect.Height );
				int structSize = Marshal.SizeOf( dlgTemplate );
				templateDialog = Marshal.AllocHGlobal( structSize );
				Marshal.StructureToPtr( dlgTemplate, templateDialog, false );
			}

			try {
				// Room for MAX_FILES_LENGTH characters, seeded with the first current file name so
				// the dialog opens with it.
				charBuffer = CharBuffer.CreateBuffer( MAX_FILES_LENGTH );

				{
					string[] fNames = this.FileNames;
					if ( fNames.Length > 0 )
						charBuffer.PutString( FileNames[0] );
				}

				OperatingSystem os = Environment.OSVersion;

				// Uses the full structure size on NT 5.0 and later, and the shorter size
				// elsewhere.
				if (os.Version.Major >= 5 && os.Platform == PlatformID.Win32NT )
				{
					ofn.lStructSize = Marshal.SizeOf(ofn);
				}
				else
					ofn.lStructSize = OPENFILENAME_SIZE_VERSION_400;

				ofn.hwndOwner = hWndOwner;
				ofn.hInstance = templateDialog;
				ofn.lpstrFilter = MakeFilterString(Filter);
				ofn.nFilterIndex = FilterIndex;
				ofn.lpstrFile = charBuffer.AllocCoTaskMem();
				ofn.nMaxFile = MAX_FILES_LENGTH;
				ofn.lpstrInitialDir = InitialDir;
				ofn.lpstrTitle = Title;
				// Explorer style, the hook and sizing are always requested on top of the masked
				// options.
				ofn.Flags = GetOptions() | OFN_EXPLORER | OFN_ENABLEHOOK | OFN_ENABLESIZING | ( templateDialog != IntPtr.Zero ? OFN_ENABLETEMPLATEHANDLE : 0 );
				// cb stays referenced by ofn for the whole native call.
				ofn.lpfnHook = cb;
				ofn.FlagsEx = GetExOptions();

				dialogResult = DialogResult.None;
				if ( templateForm != null )
					UICommandManager.ActiveForm = templateForm;

				// A stored DialogResult of OK still counts as success; it is set when the template
				// form's own OK path closes the dialog by posting Cancel.
				bool result = ( RunFileDialog(ofn) || dialogResult == DialogResult.OK );
				UICommandManager.ActiveForm = null;
				return result;
			}
			finally {
				if ( templateDialog != IntPtr.Zero )
					Marshal.FreeHGlobal( templateDialog );

				charBuffer = null;

				if (ofn.lpstrFile != IntPtr.Zero)
					Marshal.FreeCoTaskMem(ofn.lpstrFile);
				// After this, the form is not embedded again until SetTemplateForm is called.
				canUseTemplateForm = false;
			}
		}

		/// <summary>
		/// Implemented by subclasses to run the native open or save call with the prepared
		/// structure; returns whether the user confirmed.
		/// </summary>
		protected abstract bool RunFileDialog( OPENFILENAME50_I of );

		/// <summary>
		/// Disposes the template form along with the dialog.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if ( disposing ) {
				ResetTemplateForm();
			}
			base.Dispose (disposing);
		}

		private static int HIWORD(int val) {
			return (val >> 16) & 0xFFF;
		}

		private static int LOWORD(int val) {
			return (val) & 0xFFF;
		}


		/// <summary>
		/// Called for each descendant of the native dialog, but acts only on its direct children
		/// other than the hook dialog. It skips the embedded form, the controls moved onto
		/// placeholders and scroll bars, so those stay visible with the template. When hiding, it
		/// remembers visible windows in prevVisibles and hides them; when showing, it shows only
		/// remembered windows and keeps the rest hidden. It always returns true so the enumeration
		/// continues.
		/// </summary>
		private bool ChildEnumCallBack(IntPtr hWnd, IntPtr lParam) {
			bool visible = ( lParam != IntPtr.Zero );

			if ( hWnd != hTemplateDialog && GetParent( hWnd ) == hFileDialog ) {
				// We don't want child windows of the template window to be moved
				for ( int i = 0; children != null && i < children.Length; i++) {
					if ( children[i] == hWnd )
						return true;
				}
				if ( hasOkButtonRect && GetDlgItem( hFileDialog, IDOK ) == hWnd )
					return true;
				if ( hasCancelButtonRect && GetDlgItem( hFileDialog, IDCANCEL ) == hWnd )
					return true;
				if ( hasHelpButtonRect && GetDlgItem( hFileDialog, psh15 ) == hWnd )
					return true;

				if ( !typeLabelRect.IsEmpty && GetDlgItem( hFileDialog, stc2 ) == hWnd )
					return true;

				if ( !typeComboRect.IsEmpty && GetDlgItem( hFileDialog, cmb1 ) == hWnd )
					return true;

				if ( User.GetClassName( hWnd, tmpBuff, tmpBuff.Capacity ) > 0 && tmpBuff.ToString() == "ScrollBar" )
					return true;

				// Get window loc
				RECT rc = new RECT();
				GetWindowRect( hWnd, rc );
				POINT pt = new POINT();
				pt.x = rc.left;
				pt.y = rc.top;
				ScreenToClient( hFileDialog, pt );

				bool wasVisible = false;
				if ( visible ) {
					wasVisible = prevVisibles.Contains( (int)hWnd );
				} else {
					// Index -16 reads the window style, whose WS_VISIBLE bit tells whether the
					// window is shown.
					bool isVisible = ( ( (int)User.GetWindowLongPtr( hWnd, -16 ) & WS_VISIBLE )
						!= 0 );
					if ( isVisible )
						prevVisibles.Add( (int)hWnd );
				}

				SetWindowPos( hWnd, IntPtr.Zero,
					pt.x,
					pt.y,
					0, 0,
					SWP_NOZORDER | SWP_NOACTIVATE | SWP_NOSIZE | SWP_NOMOVE |
					( wasVisible ? SWP_SHOWWINDOW : SWP_HIDEWINDOW ) );
			}

			return true;
		} 

		/// <summary>
		/// Makes the first WM_SIZE or WM_SHOWWINDOW after InitDialog apply the initial browser
		/// visibility exactly once.
		/// </summary>
		private bool browserUpdated = false;

		/// <summary>
		/// Subclasses the explorer dialog window while a template form is embedded, so the form
		/// follows the dialog's activation, size and destruction, and the form's own OK path can
		/// close the dialog.
		/// </summary>
		private sealed class FileDlgWindow : NativeWindow
		{
			private AdvancedFileDialog fileDialog;
			private Form templateForm;
			internal FileDlgWindow( AdvancedFileDialog fileDialog ) 
			{
				AssignHandle( fileDialog.hFileDialog );

				this.fileDialog = fileDialog;
				this.templateForm = fileDialog.templateForm;
			}

			protected override void WndProc(ref System.Windows.Forms.Message msg)
			{
				switch ( msg.Msg ) {
					// Activation and position messages are also sent to the template form, so it
					// paints as active along with the dialog.
					case 0x06:	// WM_ACTIVATE
					case 0x1c:	// WM_ACTIVATEAPP
					case 0x46:  // WM_WINDOWPOSCHANGING
					case 0x7E:  // WM_DISPLAYCHANGE
					case 0x86:  // WM_NCACTIVATE
						User.SendMessage( templateForm.Handle, msg.Msg, msg.WParam, msg.LParam );
						base.WndProc (ref msg);
						break;
					case WM_COMMAND:
						// When the browser is hidden, an OK click is answered here. FileOk is
						// raised and, unless cancelled, DialogResult is set to OK, which closes
						// the dialog. The message is then swallowed so the native dialog does not
						// check its file name.
						if ( HIWORD((int)msg.WParam) == BN_CLICKED  && LOWORD((int)msg.WParam) == IDOK ) { // Click on OK button
							if ( ! fileDialog.BrowserVisible )  { // Button OK but no browser. Hence, this window is processing ok, thus we need to handle it
								CancelEventArgs cancel = new CancelEventArgs();
								fileDialog.OnFileOk( cancel );
								if ( ! cancel.Cancel )
									fileDialog.DialogResult = DialogResult.OK;
								return;
							}
						} 
						break;
					case WM_DESTROY:
						// Gives the embedded windows back to the template form so they are not
						// destroyed with the dialog.
						for (int i = 0; i < fileDialog.children.Length; i++) {
							AdvancedFileDialog.SetParent( fileDialog.children[i], templateForm.Handle );
						}
						break;
					case 532:
						DefWndProc (ref msg);
						break;
					case 0x05:   // WM_SIZE
						// On the first size message after init, hides the native browser if it was
						// turned off or a non-browser tab is selected.
						if ( fileDialog.initDone ) {
							if ( ! fileDialog.browserUpdated ) {
								if ( !fileDialog.browserVisible 
									|| (fileDialog.tabControl != null && fileDialog.browserPage != null 
									&& fileDialog.tabControl.SelectedTab != fileDialog.browserPage ) ) {
									fileDialog.InternalSetBrowserVisible( false );
									fileDialog.browserVisible = false;
								}
								fileDialog.browserUpdated = true;
							}
						}

						V_RECT rc;
						// Keeps the template form covering the whole client area and remembers the
						// size for the next show.
						User.GetClientRect( fileDialog.hFileDialog, out rc);
						templateForm.Bounds = Rectangle.FromLTRB( rc.left, rc.top, rc.right, rc.bottom );
						DefWndProc (ref msg);

						fileDialog.width = rc.right - rc.left;
						fileDialog.height = rc.bottom - rc.top;

						break;
					case 0x18:	// WM_SHOWWINDOW
						if ( fileDialog.initDone ) {
							if ( ! fileDialog.browserUpdated ) {

								if ( !fileDialog.browserVisible 
									|| (fileDialog.tabControl != null && fileDialog.browserPage != null 
									&& fileDialog.tabControl.SelectedTab != fileDialog.browserPage ) ) {
									fileDialog.InternalSetBrowserVisible( false );
									fileDialog.browserVisible = false;
								}

								// Restores a remembered size before the dialog first appears,
								// keeping the current value for any zero dimension.
								if ( fileDialog.width > 0 || fileDialog.height > 0 ) {
									V_RECT wndRect;
									AdvancedFileDialog.GetWindowRect(fileDialog.hFileDialog, out wndRect);
									int newWidth = fileDialog.width > 0 ? fileDialog.width : wndRect.right - wndRect.left;
									int newHeight = fileDialog.height > 0 ? fileDialog.height : wndRect.bottom - wndRect.top;
									AdvancedFileDialog.MoveWindow(
										fileDialog.hFileDialog, 
										wndRect.left, 
										wndRect.top, newWidth, newHeight, true );
								}
								fileDialog.browserUpdated = true;

							}
						}
						DefWndProc (ref msg);
						break;
				}
				base.WndProc (ref msg);
			}
		} // Class FileDlgWindow

		/// <summary>
		/// Overload that takes the buffer size as an int, used with the CDM_GET queries.
		/// </summary>
		private static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lParam) {
			return SendMessage(hWnd, msg, (IntPtr)wParam, lParam);
		}

	} // Class AdvancedFileDialog
}
