using System;
using System.Drawing;
using GaltaVan.WinInterop.Gdi;
using Gdi = GaltaVan.WinInterop.Gdi;
using User = GaltaVan.WinInterop.User;




namespace GaltaVan.UI
{
	
	/// <remarks>
	/// A Bitmap-wrapper in old Gdi-style (as oposed to GDI+) that supports bit-depth=1.
	/// As always, remember to call Dispose().
	/// One purpose is that it allows memory-effective handling of many different bitmaps 
	/// without the GDI+ restriction of max 10000 bitmaps.
	/// 
	/// Another purpose is to discover how to use palettes fully.
	/// </remarks>
	public sealed class GdiBitmap : IDisposable
	{
		// wrapped data
		IntPtr hBitmap;
		
		// implementation helper-members
		IntPtr hOrgGraphicsBitmap;
		/// <summary>
		/// Non-zero only while a Graphics or device context is held; Dispose refuses to run while
		/// it is set.
		/// </summary>
		IntPtr hMemDC;
		Graphics graphics;
		int width;
		int height;
		int bitCount;
		int bitPlanes;

		/// <remarks>
		/// The constructor's purpose is to establish the instance-variable hBitmap, which points 
		/// to a Gdi-bitmap.
		/// There are two different overloads. Both copy the value in sizeAndFormat into the underlying 
		/// native bitmap-format.
		/// This overload uses CreateDIBitmap, which can set the palette.
		/// 
		/// </remarks>
		public GdiBitmap(int width, int height, int bitPlanes, int bitCount, byte[] bits, int[] paletteEntries)
		{
			// local variables for the Win32 version
			int nPaletteEntries = paletteEntries.Length;
			
			// note params
			this.width = width;
			// The stored geometry is reused by LockBits to size its buffer and describe the
			// requested format.
			this.height = height;
			this.bitPlanes = bitPlanes;
			this.bitCount = bitCount;
			
			// create the native bitmap
			BITMAPINFOHEADER bitmapInfoHeader = new BITMAPINFOHEADER();
			bitmapInfoHeader.biWidth = width;
			bitmapInfoHeader.biHeight = height;

			BITMAPINFO256 bitmapInfo256 = new BITMAPINFO256();
			bitmapInfo256.bmiHeader_biPlanes = (short) bitPlanes;
			bitmapInfo256.bmiHeader_biBitCount = (short) bitCount;
			bitmapInfo256.bmiHeader_biWidth = width;
			bitmapInfo256.bmiHeader_biHeight = height;
			// At most 256 palette entries are used, because the colour table has room for 256;
			// extra entries are ignored.
			bitmapInfo256.bmiHeader_biClrUsed = Math.Min(256,nPaletteEntries);
			bitmapInfo256.bmiColors = new int[256];
			// Copies the palette into a fixed 256-slot table, so a shorter palette leaves the
			// remaining slots zero.
			Array.Copy( paletteEntries, 0, bitmapInfo256.bmiColors, 0, Math.Min(256, nPaletteEntries) );

			using ( Graphics graphics = Graphics.FromHwnd(IntPtr.Zero) )
			{
				// The screen DC only supplies a reference device for CreateDIBitmap and is
				// released right after the call.
				IntPtr hThisDC = graphics.GetHdc();
				hBitmap = UnsafeNativeMethods.CreateDIBitmap( hThisDC, bitmapInfoHeader, Gdi.Constants.CBM_INIT, bits, bitmapInfo256, Gdi.Constants.DIB_RGB_COLORS);
				graphics.ReleaseHdc(hThisDC);
			}
		}
		/// <remarks>
		/// This overload uses CreateBitmap for one color-plane and one bit per pixel, and otherwise 
		/// CreateDIBitmap with a two-color palette.
		/// </remarks>
		public GdiBitmap(int width, int height, int bitPlanes, int bitCount, byte[] bits )
		{
			// note params 
			this.width = width;
			this.height = height;
			this.bitPlanes = bitPlanes;
			this.bitCount = bitCount;
			
			// Supports the kind of monochrome bitmap, which the Win32-API uses with Imagelists. This kind if bitmap 
			// cannot be created with CreateDIBitmap, which has bad support for bit-depths. 
			if ( bitPlanes==1 && bitCount==1 )
			{
				// One plane and one bit per pixel goes through CreateBitmap, so bits must be in
				// device-dependent monochrome layout with rows padded as CreateBitmap expects.
				hBitmap = UnsafeNativeMethods.CreateBitmap(width, height, 1  /* bitplanes */, 1 /* bit per pixel */, 
					bits );
			}
			else // e.g. greyscale or PalettedRGB
			{
				// create the native bitmap with formats that can be handled by CreateDIBitmap
				BITMAPINFOHEADER bitmapInfoHeader = new BITMAPINFOHEADER();
				bitmapInfoHeader.biWidth = width;
				bitmapInfoHeader.biHeight = height;
				
				// use local palette in a local BITMAPINFO structure, which is also used in CreateDIBitmap
				BITMAPINFO256 bitmapInfo256 = new BITMAPINFO256();
				bitmapInfo256.bmiHeader_biPlanes =(short) bitPlanes;
				bitmapInfo256.bmiHeader_biBitCount = (short) bitCount;
				bitmapInfo256.bmiHeader_biWidth = width;
				bitmapInfo256.bmiHeader_biHeight = height;
				// This path always describes a two-entry palette, so it suits only images whose
				// pixel values are 0 or 1.
				bitmapInfo256.bmiHeader_biClrUsed = 2;
				bitmapInfo256.bmiColors = new int[256];
				// Index 0 is white and index 1 is black here, the reverse of the table LockBits
				// reads back with.
				bitmapInfo256.bmiColors[0] = Gdi.Constants.RGB( Color.White.ToArgb() );
				bitmapInfo256.bmiColors[1] = Gdi.Constants.RGB( Color.Black.ToArgb() );
								
				// The screen DC must be released with the same window handle it was obtained with,
				// here zero for the whole screen.
				IntPtr hThisDC = User.UnsafeNativeMethods.GetDC(IntPtr.Zero);
				hBitmap = UnsafeNativeMethods.CreateDIBitmap( hThisDC, bitmapInfoHeader, Gdi.Constants.CBM_INIT, bits, bitmapInfo256, Gdi.Constants.DIB_RGB_COLORS);
				User.UnsafeNativeMethods.ReleaseDC(IntPtr.Zero, hThisDC);
			}
		}
		
		/// <remarks>
		/// Returns a Graphics that can be used for direct drawing to the underlying Gdi-bitmap.
		/// Dispose() will fail unless all obtained Graphics has been disposed first.
		/// </remarks>
		public Graphics GetGraphics()
		{
			// Only one Graphics may be outstanding at a time, since it owns the single memory DC.
			if ( graphics==null )
			{
				IntPtr hResetDC = User.UnsafeNativeMethods.GetDC(IntPtr.Zero);
				// The memory DC is made compatible with the screen, then the screen DC is released
				// at once because only the memory DC is kept.
				hMemDC = UnsafeNativeMethods.CreateCompatibleDC( hResetDC );
				User.UnsafeNativeMethods.ReleaseDC(IntPtr.Zero, hResetDC);
				
				// select bitmap into dc
				hOrgGraphicsBitmap = UnsafeNativeMethods.SelectObject(hMemDC, this.hBitmap);
			
				// Get GDI Drawing surface
				graphics = Graphics.FromHdc(hMemDC);
			}
			else
			{ throw new InvalidOperationException("Cannot obtain more than one Graphics at the time"); }
			return graphics;
		}
		
		/// <remarks>
		/// Release the Graphics. The programmer should ensure that the supplied Graphics is the same 
		/// as the one returned by GetGraphics, since it will be disposed.
		/// </remarks>
		public void ReleaseGraphics(Graphics graphics)
		{
			if ( graphics==null )
			{ throw new ArgumentNullException("Cannot release a null Graphics"); }
			// Only the Graphics from GetGraphics is accepted, because releasing also restores and
			// deletes the shared memory DC.
			if ( graphics!=this.graphics )
			{ throw new ArgumentException("The supplied Graphics was not obtained using GetGraphics"); }
		
	
			// The Graphics is disposed before the old bitmap is selected back and the DC deleted,
			// so the DC is not destroyed while still in use.
			this.graphics.Dispose();
			// deselect the ugly mem-stuff from the old GDI system
			UnsafeNativeMethods.SelectObject(this.hMemDC, this.hOrgGraphicsBitmap);
			// release memdc
			DeleteDC(this.hMemDC);
			// Clearing the handle lets Dispose and GetHdc see that nothing is held any more.
			this.hMemDC = IntPtr.Zero;
			this.graphics = null;
		}
		
		#region GetDIBits-support
		
		// P/Invoke for GetDIBits
		[System.Runtime.InteropServices.DllImport("Gdi32")]
		private static extern int GetDIBits(IntPtr hdc,
											IntPtr hbmp,
											int uStartScan, 
											int cScanLines, 
											IntPtr lpvBits,
											GaltaVan.WinInterop.Gdi.BITMAPINFO256 lpbi,
											int uUsage);

		// P/Invoke for DeleteDC
		[System.Runtime.InteropServices.DllImport("Gdi32")]
		private static extern bool DeleteDC(IntPtr hdc);
		/// <remarks>
		/// LockBits work in .Net only for GDI+ bitmaps, not old-style GDI-bitmaps such as this.
		/// This method is thus not inspired from .NET, instead it allocates 
		/// memory and lets GetDIBits copy the bits of the bitmap into it.
		/// The returned memory must be freed with UnlockBits.
		/// </remarks>
		public IntPtr LockBits()
		{
			IntPtr hThisDC = User.UnsafeNativeMethods.GetDC(IntPtr.Zero);
			try
			{
				// bytes per scanline, padded to a 32-bit boundary
				int widthInBytes = (width * bitPlanes * bitCount + 31)/32*4;

				// Allocate memory
				IntPtr ptrByteBmp = System.Runtime.InteropServices.Marshal.AllocHGlobal(this.height * widthInBytes);
				// The caller gets zero on failure and must check for it before using the pointer.
				if ( ptrByteBmp==IntPtr.Zero )
				{ return IntPtr.Zero; }

				// usage-parameter for GetDIBits
				BITMAPINFO256 bitmapInfo256 = new BITMAPINFO256();
				bitmapInfo256.bmiHeader_biPlanes = (short) bitPlanes;
				bitmapInfo256.bmiHeader_biBitCount = (short) bitCount;
				bitmapInfo256.bmiHeader_biWidth = width;
				bitmapInfo256.bmiHeader_biHeight = height;
				bitmapInfo256.bmiHeader_biClrUsed = 2;
				bitmapInfo256.bmiColors = new int[256];
				// Index 0 is black and index 1 is white in the table passed to GetDIBits.
				bitmapInfo256.bmiColors[0] = Gdi.Constants.RGB( Color.Black.ToArgb() );
				bitmapInfo256.bmiColors[1] = Gdi.Constants.RGB( Color.White.ToArgb() );
				
				// Get the GdiBits
				int numScans = GetDIBits(
					hThisDC,
					this.hBitmap,
					0, 
					this.height, 
					ptrByteBmp,
					bitmapInfo256, 
					Gdi.Constants.DIB_RGB_COLORS	
					);
				// Fewer scan lines than the height counts as failure; the buffer is freed here, so
				// the caller must not free it again.
				if ( numScans!=this.height )
				{ // failed
					System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrByteBmp);
					return IntPtr.Zero;
				}

                return ptrByteBmp;
			}
			finally
			{
				// The screen DC is released on every path, including the early returns.
				User.UnsafeNativeMethods.ReleaseDC(IntPtr.Zero, hThisDC);
			}
		}
		
		/// <remarks>
		/// Pairs with LockBits. The programmer must be sure to supply the pointer which LockBits returned 
		/// (or this method will fail badly).
		/// </remarks>
		public void UnlockBits(IntPtr data)
		{
			// The pointer must come from LockBits; freeing any other pointer with FreeHGlobal is
			// undefined.
			System.Runtime.InteropServices.Marshal.FreeHGlobal(data);
		}
		#endregion
	
		/// <remarks>
		/// Returns a device context which can be used by the client in direct calls to Win32-API.
		/// Never forget to call ReleaseHdc when done!
		/// </remarks>
		public IntPtr GetHdc()
		{
			// A Graphics and a raw DC cannot both be held, because both use the single hMemDC
			// field.
			if ( graphics!=null )
			{ throw new InvalidOperationException("Cannot obtain hDC before releasing a previously obtained Graphics");}
			
			if ( hMemDC==IntPtr.Zero )
			{ // bitmap has not already been obtained as dc -- so do that, and store it in member
				// A zero argument makes the memory DC compatible with the current screen.
				hMemDC = UnsafeNativeMethods.CreateCompatibleDC( IntPtr.Zero /* i.e. compatible with current screen*/  );
				this.hOrgGraphicsBitmap = UnsafeNativeMethods.SelectObject(hMemDC, this.hBitmap);
			}
			else
			{ throw new InvalidOperationException("Cannot obtain more than one device context at the time"); }

			// A second call before ReleaseHdc throws, so only one DC handle is ever outstanding.
			return hMemDC; // careful not to obtain more than one time
		}
		
		/// <remarks>
		/// Release the device context. The programmer should ensure that the supplied device context is the 
		/// same as the one returned by GetHdc, since it will be disposed.
		/// </remarks>
		public void ReleaseHdc(IntPtr hDC)
		{
			if ( hDC==IntPtr.Zero )
			{ throw new ArgumentNullException("Cannot release a null device context"); }
			if ( hDC!=hMemDC )
			{ throw new ArgumentException("The supplied device context was not obtained using GetGraphics"); }
			// A DC created for a Graphics has to be released through ReleaseGraphics, which also
			// disposes the Graphics.
			if ( graphics!=null )
			{ throw new InvalidOperationException("Cannot release the device context from a Graphics"); }

			// deselect the ugly mem-stuff from the old GDI system
			UnsafeNativeMethods.SelectObject(hMemDC, this.hOrgGraphicsBitmap);
			// release memdc
			DeleteDC(hMemDC);
			hMemDC = IntPtr.Zero;
		}
		
		#region IDisposable Members
		
		/// <remarks>
		/// This private dispose is where to put all the cleanup.
		/// This means releasing the Gdi-bitmap-handle
		/// </remarks>
		private void Dispose(bool disposing)
		{
			// Throwing here happens only on an explicit Dispose; the finalizer does not throw if a
			// Graphics or DC was never released.
			if ( disposing && hMemDC!=IntPtr.Zero )
			{ throw new InvalidOperationException("A Graphics or device context was not released."); }

			// Dispose of the underlying Win32-object

			UnsafeNativeMethods.DeleteObject(hBitmap);
		}
		public void Dispose()
		{
			Dispose(true /* disposing called explicitly in client code  */);
			// After an explicit Dispose the finalizer is suppressed, so the bitmap handle is
			// deleted only once.
			System.GC.SuppressFinalize(this);
		}
		~GdiBitmap()
		{
			Dispose(false /* extern resources freed, but not managed resources. Not interested in managed resources, only extern */);
		}

		#endregion

	}
}
