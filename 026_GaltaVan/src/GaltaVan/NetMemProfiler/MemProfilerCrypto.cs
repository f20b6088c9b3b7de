/*
 * Wraps the hashing, DSA signature checks and key text encoding used for licensing. Strings become
 * UTF-8 bytes before SHA-1 hashing. The signature checks load a DSA key from a CSP blob and report
 * a failed check as false. Key bytes are turned into text and back through ZBase32Encoder.
 */
using System.Text;
using System.Security.Cryptography;

namespace GaltaVan.NetMemProfiler {
    internal static class MemProfilerCrypto {
        internal static byte[] GetSha1Hash(string key) {
            return GetSha1Hash(System.Text.Encoding.UTF8.GetBytes(key));
        }

        internal static byte[] GetSha1Hash(byte[] keyAsBytes) {
            using (SHA1Managed sha1_managed = new SHA1Managed()) {
                byte[] hashBytes = sha1_managed.ComputeHash(keyAsBytes);
                return hashBytes;
            }
        }

        /// <summary>
        /// dataHash is passed to DSA VerifyData as raw data, so it is hashed again there, unlike
        /// VerifySignature, which treats it as an already computed hash. Only a
        /// CryptographicException, such as one from a malformed blob, becomes false; other
        /// exceptions propagate.
        /// </summary>
        static internal bool VerifyData(byte[] dataHash, byte[] signature, byte[] keyAsBytes) {
            try{
                using(DSACryptoServiceProvider dsa = new DSACryptoServiceProvider()) {
                    dsa.ImportCspBlob(keyAsBytes);
                    return dsa.VerifyData(dataHash, signature);
                }
            } catch(CryptographicException) {
                return false;
            }
        }

        static internal bool VerifySignature(byte[] dataHash, byte[] signature, byte[] keyAsBytes) {
            try {
                using(DSACryptoServiceProvider dsa = new DSACryptoServiceProvider()) {
                    dsa.ImportCspBlob(keyAsBytes);
                    string hashName = null;
                    return dsa.VerifyHash(dataHash, hashName, signature);
                }
            } catch(CryptographicException) {
                return false;
            }
        }

        internal static string EncodeKey(byte[] licenseAsKeyAntBytes) {
            ZBase32Encoder encode = new ZBase32Encoder();
            return encode.Encode(licenseAsKeyAntBytes);
        }

        /// <summary>
        /// Decode is the counterpart of the Encode call in EncodeKey, so a key encoded there can be
        /// read back here.
        /// </summary>
        internal static byte[] DecodeKey(string license) {
            ZBase32Encoder encode = new ZBase32Encoder();
            return encode.Decode(license);
        }
    }

}
