namespace GaltaVan.WinInterop.Kernel
{
  /// <summary>
  /// Specifies the information level of the returned data. 
  /// </summary>
  internal enum FINDEX_INFO_LEVELS
  {
    /// <summary>
    /// The FindFirstFileEx function uses the standard set of attribute information. The data is returned 
    /// in the WIN32_FIND_DATA structure.
    /// </summary>
    FindExInfoStandard,
    /// <summary>
    /// When this value is used, some elements of the WIN32_FIND_DATA structure for which values cannot be 
    /// determined return <c>Nothing</c> or zero, as appropriate for their data types. For example, the 
    /// <c>cAlternateFileName</c> member of WIN32_FIND_DATA returns <c>Nothing</c>. Using this value can result 
    /// in significantly faster searches for systems that are running extensions that implement the FindFile 
    /// functions, such as remote protocol servers.
    /// </summary>
    FindExInfoBasic,
    /// <summary>
    /// This value is used for validation. Supported values are less than this value.
    /// </summary>
    FindExInfoMaxInfoLevel
  }
}
