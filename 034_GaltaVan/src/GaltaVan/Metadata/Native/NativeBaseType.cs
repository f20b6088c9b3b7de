/*
 * Native base types with explicit values. Unknown is 0, the scalar, string and pointer types run
 * from 1 to 20 with no 7, Void is 99 and ResourceId is 100. The COM-related types run from 200 to
 * 207.
 */
namespace GaltaVan.Metadata.Native
{
	public enum NativeBaseType
	{
		Unknown = 0,

		Bool = 1,

		BOOL = 2,

		UnicodeString = 3,

		AnsiString = 4,

		UnicodeChar = 5,

		AnsiChar = 6,

		Byte = 8,

		Sbyte = 9,

		Int16 = 10,

		UInt16 = 11,

		Int32 = 12,

		UInt32 = 13,

		Int64 = 14,

		UInt64 = 15,

		IntPtr = 16,

		UIntPtr = 17,

		Float = 18,

		Double = 19,

		Pointer = 20,

		Void = 99,

		ResourceId = 100,

        KnownComInterface = 200,

		DynamicComInterface = 201,

		Variant = 202,

		Bstr = 203,

		VARIANT_BOOL = 204,

		Guid = 205,

		Iid = 206,

		HResult = 207,

		/// <summary>
		/// Each Ref member is its base member plus 0x1000 for In, 0x2000 for Out or 0x3000 for
		/// InOut, e.g. ResourceIdRefIn 4196 = 100 + 4096.
		/// </summary>
		ResourceIdRefIn = 4196,

		ResourceIdRefOut = 8292,

		ResourceIdRefInOut = 12388,

		KnownComInterfaceRefIn = 4296,

		KnownComInterfaceRefOut = 8392,

		KnownComInterfaceRefInOut = 12488,

		DynamicComInterfaceRefIn = 4297,

		DynamicComInterfaceRefOut = 8393,

		DynamicComInterfaceRefInOut = 12489,

		VariantRefIn = 4298,

		VariantRefOut = 8394,

		VariantRefInOut = 12490,

		GuidRefIn = 4301,

		GuidRefOut = 8397,

		GuidRefInOut = 12493,

		IidRefIn = 4302,

		IidRefOut = 8398,

		IidRefInOut = 12494,
	}
}
