using System;

namespace GaltaVan.Profiler.VsIntegration
{
	/// <summary>
	/// Helper methods for handling IntPtr arguments both in 32-bit and 64-bit out-of-process services.
	/// </summary>
	public static class OutOfProcParameter
	{
		/// <summary>
		/// Keeps only the low 32 bits of a 64-bit value in an unchecked context.
		/// </summary>
		public static Int32 NarrowSigned(IntPtr value)
		{
			return (int) value.ToInt64();
		}

		public static Int32 NarrowUnsigned(IntPtr value)
		{
			// 0xFFFFFFFF becomes -1; higher bits are dropped.
			return unchecked((int) (uint) value.ToInt64());
		}

		public static IntPtr WidenSigned(Int32 value)
		{
			return (IntPtr) value;
		}

		public static IntPtr WidenUnsigned(Int32 value)
		{
			// On 64-bit, -1 widens to 0xFFFFFFFF, not -1; the 32-bit branch avoids the overflow
			// the long conversion would throw.
			return IntPtr.Size == 4 ? (IntPtr) value : (IntPtr) unchecked((uint) value);
		}
	}
}
