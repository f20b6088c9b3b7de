namespace GaltaVan.Metadata.Managed
{
	/// <summary>
	/// The element type of a managed type, as the runtime's metadata (ECMA-335 ELEMENT_TYPE_*) gives it.
	/// Callers use both the metadata's upper-case names and the readable names; both stand for the same values.
	/// </summary>
	public enum CorElementType
	{
		END = 0x00,
		VOID = 0x01,
		BOOLEAN = 0x02,
		CHAR = 0x03,
		I1 = 0x04,
		U1 = 0x05,
		I2 = 0x06,
		U2 = 0x07,
		I4 = 0x08,
		U4 = 0x09,
		I8 = 0x0a,
		U8 = 0x0b,
		R4 = 0x0c,
		R8 = 0x0d,
		STRING = 0x0e,
		PTR = 0x0f,
		BYREF = 0x10,
		VALUETYPE = 0x11,
		CLASS = 0x12,
		VAR = 0x13,
		ARRAY = 0x14,
		GENERICINST = 0x15,
		TYPEDBYREF = 0x16,
		I = 0x18,
		U = 0x19,
		FNPTR = 0x1b,
		OBJECT = 0x1c,
		SZARRAY = 0x1d,
		MVAR = 0x1e,

		End = END,
		Void = VOID,
		Boolean = BOOLEAN,
		Char = CHAR,
		String = STRING,
		ValueType = VALUETYPE,
		Class = CLASS,
		Object = OBJECT,
	}
}
