/*
 * Checksum algorithms numbered from zero: None, Md5, Sha1 and Sha256.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum ChecksumKind
    {
        None = 0, Md5, Sha1, Sha256
    }
}
