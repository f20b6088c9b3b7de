/*
 * Declares GetRegName from the native ProfilerCallBack library, which fills two caller-sized
 * wide-string buffers and three out ints and returns a bool.
 */
namespace S {
	using System.Text;
	using System.Runtime.InteropServices;

	internal sealed class RegistrationNativeMethods
	{
		[DllImport("ProfilerCallBack", EntryPoint="GetRegName")]
		internal static extern bool GetRegName(
			[MarshalAs(UnmanagedType.LPWStr)]
			StringBuilder firstBuffer,
			[MarshalAs(UnmanagedType.LPWStr)]
			StringBuilder secondBuffer,
			out int firstValue,
			out int secondValue,
			out int thirdValue
			);

		private RegistrationNativeMethods()
		{
		}
	}

}
