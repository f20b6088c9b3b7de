namespace GaltaVan.Internal.IO
{
	/// <summary>
	/// Additional special path enums used with <b>CSIDL</b> folder values.
	/// </summary>
	public enum AdditionalSpecialFolders
	{
        /// <summary>
        /// Raw CSIDL number, so it can be cast to a folder id.
        /// </summary>
        Systemx64 = 0x29, 
	}
}
