/*
 * Shows the Windows shell folder-browse dialog as a designer component and records the chosen
 * path. The boolean properties each set or clear one bit in publicOptions through SetOptionField.
 * ShowDialog ORs those bits with privateOptions and turns StartLocation into a root item ID list.
 * It then runs SHBrowseForFolder and converts the selected ID list into a file-system path stored
 * in directoryPath. Both ID lists are freed through the shell allocator whatever the outcome. A
 * cancelled or non-file-system selection returns Cancel and leaves any earlier DirectoryPath value
 * as it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.UI
{
	[ToolboxBitmap(typeof(FolderBrowser))]
	public sealed class FolderBrowser : Component
	{
		/// <summary>
		/// Default bits match the DefaultValue attributes below: OnlyFilesystem reads true and
		/// ShowNetworkFolders reads false.
		/// </summary>
		private int publicOptions = (int)(Win32API.Shell32.BffmOptions.BIF_RETURNONLYFSDIRS | Win32API.Shell32.BffmOptions.BIF_DONTGOBELOWDOMAIN);
		/// <summary>
		/// No property exposes these bits; ShowDialog always ORs them into the flags and tests this
		/// same bit to decide whether OLE must be initialised.
		/// </summary>
		private int privateOptions = 0x40; // BIF_NEWDIALOGSTYLE
		private string descriptionText = "Please select a folder below:";
		private string directoryPath = string.Empty;
		/// <summary>
		/// Left at the enum default, so browsing starts from Desktop (0) unless set.
		/// </summary>
		private FolderID startLocation;

		/// <summary>
		/// Used both as the byte size of the display-name buffer and as the capacity of the path
		/// StringBuilder in ShowDialog.
		/// </summary>
		private static readonly int MAX_PATH = 260;

		/// <summary>
		/// Each value is cast to int and passed straight to SHGetSpecialFolderLocation, so the
		/// numbers must stay equal to the shell's special-folder IDs.
		/// </summary>
		public enum FolderID
		{
			Desktop    = 0,

			Printers = 4,

			MyDocuments = 5, // CSIDL_PERSONAL
			Favorites = 6, // CSIDL_FAVORITES
            

			Recent = 8, // CSIDL_RECENT
			SendTo = 9, // CSIDL_SENDTO

			StartMenu = 11, // CSIDL_STARTMENU

			MyComputer = 17, // my computer - CSIDL_DRIVES
			NetworkNeighborhood = 18, //network neighborhood (My Network Places) CSIDL_NETWORK

            Templates = 21, // CSIDL_TEMPLATES

			MyPictures = 39, // CSIDL_MYPICTURES

			NetAndDialUpConnections = 49, 
		}


		/// <summary>
		/// Sets or clears the mask bits in publicOptions without touching the other bits. For
		/// example, options 0x3 with mask 0x10 on gives 0x13, and mask 0x1 off gives 0x2.
		/// </summary>
		private void SetOptionField( int mask, bool turnOn )
		{
			if( turnOn )
				publicOptions |= mask;
			else
				publicOptions &= ~mask;
		}

		[
			DefaultValue(true),
			Category("Navigation"),
			Description("Only return file system directories. If the user selects folders that are not part of the file system, the OK button is grayed.")
		]
		public bool OnlyFilesystem
		{
			get
			{
				return (publicOptions & (int)Win32API.Shell32.BffmOptions.BIF_RETURNONLYFSDIRS) != 0;
			}

			set
			{
				SetOptionField( (int)Win32API.Shell32.BffmOptions.BIF_RETURNONLYFSDIRS, value );
			}
		}

		[
			DefaultValue(false),
			Category("Navigation"),
			Description("Include network folders below the domain level in the dialog box's tree view control.")
		]
		public bool ShowNetworkFolders
		{
			// Inverted flag: the bit means "don't go below the domain", so the property is true
			// when the bit is clear.
			get
			{
				return (publicOptions & (int)Win32API.Shell32.BffmOptions.BIF_DONTGOBELOWDOMAIN) == 0;
			}

			set
			{
				// Passes !value so that turning the property on clears the underlying bit.
				SetOptionField( (int)Win32API.Shell32.BffmOptions.BIF_DONTGOBELOWDOMAIN, !value );
			}
		}

		[
			DefaultValue(false),
			Category("Navigation"),
			Description("Only return file system ancestors. An ancestor is a subfolder that is beneath the root folder in the namespace hierarchy. If the user selects an ancestor of the root folder that is not part of the file system, the OK button is grayed.")
		]
		public bool OnlySubfolders
		{
			get
			{
				return (publicOptions & (int)Win32API.Shell32.BffmOptions.BIF_RETURNFSANCESTORS) != 0;
			}

			set
			{
				SetOptionField( (int)Win32API.Shell32.BffmOptions.BIF_RETURNFSANCESTORS, value );
			}
		}

		[
			DefaultValue(false),
			Description("Include an edit control in the browse dialog box that allows the user to type the name of an item.")
		]
		public bool ShowTextBox
		{
			get
			{
				return (publicOptions & (int)Win32API.Shell32.BffmOptions.BIF_EDITBOX) != 0;
			}

			set
			{
				SetOptionField( (int)Win32API.Shell32.BffmOptions.BIF_EDITBOX, value );
			}
		}

		[
			DefaultValue(false),
			Description("If the user types an invalid name into the edit box, the browse dialog box will call the application's BrowseCallbackProc with the BFFM_VALIDATEFAILED message. This flag is ignored if ShowTextBox is false.")
		]
		public bool ValidateUserInput
		{
			get
			{
				return (publicOptions & (int)Win32API.Shell32.BffmOptions.BIF_VALIDATE) != 0;
			}

			set
			{
				SetOptionField( (int)Win32API.Shell32.BffmOptions.BIF_VALIDATE, value );
			}
		}


		[
		Category("Selection Target"),
		DefaultValue(false),
		Description("Only return computers. If the user selects anything other than a computer, the OK button is grayed.")
		]
		public bool SelectComputer
		{
			get
			{
				return (publicOptions & (int)Win32API.Shell32.BffmOptions.BIF_BROWSEFORCOMPUTER) != 0;
			}

			set
			{
				SetOptionField( (int)Win32API.Shell32.BffmOptions.BIF_BROWSEFORCOMPUTER, value );
			}
		}
		
		[
		Category("Selection Target"),
		DefaultValue(false),
		Description("Only return printers. If the user selects anything other than a printer, the OK button is grayed.")
		]
		public bool SelectPrinter
		{
			get
			{
				return (publicOptions & (int)Win32API.Shell32.BffmOptions.BIF_BROWSEFORPRINTER) != 0;
			}

			set
			{
				SetOptionField( (int)Win32API.Shell32.BffmOptions.BIF_BROWSEFORPRINTER, value );
			}
		}

		[
		Category("Selection Target"),
		DefaultValue(false),
		Description("The browse dialog box will display files as well as folders.")
		]
		public bool SelectFiles
		{
			get
			{
				return (publicOptions & (int)Win32API.Shell32.BffmOptions.BIF_BROWSEINCLUDEFILES) != 0;
			}

			set
			{
				SetOptionField( (int)Win32API.Shell32.BffmOptions.BIF_BROWSEINCLUDEFILES, value );
			}
		}

		[
			Description("Contains the directory path of the folder the user picked.")
		]
		public string DirectoryPath
		{
			get
			{
				// The PathDiscovery demand runs only once a path has been stored; an empty path is
				// returned without any demand. If the caller lacks the permission, the demand
				// throws.
				if( this.directoryPath.Length != 0 )
					new FileIOPermission( FileIOPermissionAccess.PathDiscovery, this.directoryPath ).Demand();

				return this.directoryPath;
			}
		}

        [Category("Navigation")]
        [DefaultValue( typeof( FolderID), "0")]
		[Description("Location of the root folder from which to start browsing. Only the specified folder and any subfolders beneath it in the namespace hierarchy will appear in the dialog box.")]
        public FolderID StartLocation
        {
            get
            {
                return startLocation;
            }

            set
            {
				// Changing the start location requires permission for all windows; without it the
				// demand throws before the field changes.
				new UIPermission( UIPermissionWindow.AllWindows ).Demand();

                startLocation = value;
            }
        }

		[
			DefaultValue("Please select a folder below:"),
			Description("Description to be displayed above the folders tree view. It can provide instructions for selecting a folder.")
		]		
		public string Description
		{
			get
			{
				return this.descriptionText;
			}

			set
			{
				new UIPermission( UIPermissionWindow.AllWindows ).Demand();

				// Null is stored as an empty string, so the getter never returns null.
				this.descriptionText = value ?? string.Empty;
			}
		}

		[SuppressMessage( "Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification="Not my concern..." )]
		private static Win32API.IMalloc GetSHMalloc()
		{
			Win32API.IMalloc ppMalloc;

			Win32API.Shell32.SHGetMalloc( out ppMalloc );

			return ppMalloc;
		}

		#region ShowDialog
		public DialogResult ShowDialog()
		{
			return this.ShowDialog( null );
		}

		/// <summary>
		/// With no owner, the currently active window becomes the dialog's parent.
		/// </summary>
		public DialogResult ShowDialog( IWin32Window owner )
		{
            IntPtr rootPIDL = IntPtr.Zero;

			IntPtr hwndOwner;
			if( owner != null )
				hwndOwner = owner.Handle;
			else
				hwndOwner = Win32API.GetActiveWindow();

			Win32API.Shell32.SHGetSpecialFolderLocation( hwndOwner, (int)this.startLocation, out rootPIDL );
			// Without a root ID list the dialog is never shown, and nothing has been allocated
			// that needs freeing.
			if( rootPIDL == IntPtr.Zero )
			{
				return DialogResult.Cancel;
			}

			int flags       = this.publicOptions | this.privateOptions;
		
			// The flag tested here is the one set in privateOptions, so OLE is always required on
			// the calling thread before the dialog opens.
			if( ( flags & 0x40 ) != 0 )
				Application.OleRequired();

			IntPtr pidlSelected = IntPtr.Zero;

			try
			{
				Win32API.Shell32.BROWSEINFO bi = new Win32API.Shell32.BROWSEINFO();
				// Receives the display name; it is freed right after the dialog closes because
				// only the path from the selected ID list is used.
				IntPtr pszPath = Marshal.AllocHGlobal(MAX_PATH);
				
				bi.pidlRoot = rootPIDL; 
				bi.hwndOwner = hwndOwner;
				bi.pszDisplayName = pszPath;
				bi.lpszTitle = this.descriptionText;
				bi.ulFlags   = flags;
		
				pidlSelected = Win32API.Shell32.SHBrowseForFolder(ref bi);

				Marshal.FreeHGlobal(pszPath);
		
				// A zero ID list means no item was chosen, so Cancel is returned; the finally
				// block still frees the root.
				if( pidlSelected == IntPtr.Zero )
				{
					return DialogResult.Cancel;
				}

                StringBuilder pathBuilder = new StringBuilder(MAX_PATH);
			    // A return of 0 means the selected item has no file-system path, so Cancel is
			    // returned and directoryPath keeps its old value.
			    if( Win32API.Shell32.SHGetPathFromIDList(pidlSelected, pathBuilder) == 0 )
				{
					return DialogResult.Cancel;
				}

		        this.directoryPath = pathBuilder.ToString();
			}
			finally
			{
				// Runs on every exit from the try, including the early Cancel returns. The root is
				// always non-zero here, while the selection is freed only if the dialog returned
				// one.
				Win32API.IMalloc ppMalloc = GetSHMalloc();

				ppMalloc.Free( rootPIDL );
				if( pidlSelected != IntPtr.Zero )
					ppMalloc.Free( pidlSelected );
			}

            return DialogResult.OK;
        }

		#endregion
	}
}
