using System;

namespace GaltaVan.Licensing
{
    /// <summary>
    /// The text codec of registration keys (CryptoHelper.EncodeData/DecodeData). It is part of the
    /// key checks and is in no file here, so it refuses: no key text is decoded and none is made.
    /// </summary>
    internal sealed class WQ
    {
        internal string W(byte[] data)
        {
            throw new NotSupportedException("Registration key text is not encoded.");
        }

        internal byte[] D(string text)
        {
            throw new FormatException("Registration key text is not decoded.");
        }
    }
}
