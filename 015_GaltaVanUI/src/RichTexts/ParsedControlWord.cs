namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// One control word as read by the parser; parameterGiven tells a zero parameter from no
	/// parameter.
	/// </summary>
	internal struct ParsedControlWord
	{
		internal CtrlWordType cwType;
		internal int parameter;
		internal bool parameterGiven;
		internal byte[] data; // hex data from \' prefixed keywords
		internal char ch;
		internal CtrlWordId cwId;
	}
}
