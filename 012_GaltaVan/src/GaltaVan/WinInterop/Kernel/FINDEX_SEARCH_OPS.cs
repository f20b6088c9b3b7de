namespace GaltaVan.WinInterop.Kernel
{
  /// <summary>
  /// Specifies the filtering to be performed if the underlying file system supports structured searches.
  /// </summary>
  internal enum FINDEX_SEARCH_OPS
  {
    /// <summary>
    /// Search for a file that matches the specified file name. This is the normal search operation performed by <c>FindFirstFileEx</c>.
    /// </summary>
    FindExSearchNameMatch,
    /// <summary>
    /// Search for a directory. This is an advisory value; if the file system does not support directory filtering, 
    /// it is silently ignored by <c>FindFirstFileEx</c>.
    /// </summary>
    FindExSearchLimitToDirectories,
    /// <summary>
    /// Reserved for future use.
    /// </summary>
    FindExSearchLimitToDevices
  }
}
