/*
 * Packs a type's special kind into the low six bits and independent flags above them. The kinds
 * are plain numbers rather than bit flags, so compare kinds only after masking with TypeMask.
 */
namespace GaltaVan.Metadata.Managed
{
	using System;

	[Flags]
	public enum SpecialType
	{
		None = 0,
		Enum = 1,
		GCHandlePseudoType = 2,

		GCHandleStruct = 3,
		WeakReference = 4,

		IDisposable = 5,
		RuntimeType = 6,
		Delegate = 7,
		ComObject = 8,

		/// <summary>
		/// Masking with 63 gives the kind. For example, 0x43 &amp; 63 = 3 is GCHandleStruct, and
		/// the leftover 0x40 is HasFinalizer.
		/// </summary>
		TypeMask = 63,

		FlagsMask = HasFinalizer | Disposable | CompilerGenerated | IsDelegate,
		
		HasFinalizer = 0x40,
		Disposable = 0x80,
		CompilerGenerated = 0x0100,
		IsDelegate = 0x0200
	}
}
