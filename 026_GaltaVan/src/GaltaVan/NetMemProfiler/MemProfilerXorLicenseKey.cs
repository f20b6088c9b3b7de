/*
 * Derives a licence hash from a version number and the holder's details, and checks a signature
 * against it. A separate static helper splits raw key bytes into a base part and an unmasked
 * trailing part. Both constructors set iPublicKey first because Initialize writes it into the
 * hashed text. VerifySignature relies on the hash that Initialize stores.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace GaltaVan.NetMemProfiler {
    public class MemProfilerXorLicenseKey {
        private const int PrivateKeyLength = 20;
        private const int PublicKeyLength = 5;

        private byte[] iPrivateKey;
        private int iPublicKey;

        public MemProfilerXorLicenseKey(int publicKey, string email, string name, int organizationCode, int licenseType) {
            iPublicKey = publicKey;
            Initialize(email, name, organizationCode, licenseType);
        }

        public MemProfilerXorLicenseKey(string email, string name, int organizationCode, int licenseType, byte[] licenseKeyAsBytes) {
            // BitConverter reads the first four bytes in machine byte order; an array of fewer
            // than four bytes throws ArgumentException.
            iPublicKey = BitConverter.ToInt32(licenseKeyAsBytes, 0);
            Initialize(email, name, organizationCode, licenseType);
        }

        private void Initialize(string email, string name, int organizationCode, int licenseType) {
            StringBuilder sb = new StringBuilder();
            sb.Append(organizationCode.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append("<separator>");
            sb.Append(iPublicKey.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append("<separator>");
            // Email and name are trimmed and lower-cased so that case and outer spaces don't
            // change the hash. A null email or name throws NullReferenceException at Trim.
            sb.Append(email.Trim().ToLowerInvariant());
            sb.Append("<separator>");
            sb.Append(name.Trim().ToLowerInvariant());
            sb.Append("<separator>");
            sb.Append(licenseType.ToString(System.Globalization.CultureInfo.InvariantCulture));
            iPrivateKey = GaltaVan.Licensing.CryptoHelper.ComputeHash(sb.ToString());
        }

        internal static void GetKeys(byte[] licenseAsKeyAntBytes, out byte[] privateKeyBaseBytes, out byte[] publicKey) {
            if (licenseAsKeyAntBytes == null || licenseAsKeyAntBytes.Length <= PublicKeyLength) {
                throw new ArgumentException("Invalid license key");
            }

            privateKeyBaseBytes = new byte[licenseAsKeyAntBytes.Length - PublicKeyLength];
            Array.Copy(licenseAsKeyAntBytes, privateKeyBaseBytes, privateKeyBaseBytes.Length);
            
            publicKey = new byte[PublicKeyLength];
            Array.Copy(licenseAsKeyAntBytes, privateKeyBaseBytes.Length, publicKey, 0, PublicKeyLength);

            // The last five bytes are the masked public part. For a 10-byte input b0..b9, the base
            // is b0..b4, publicKey[0] becomes b5 XOR b4, and so on down to publicKey[4], which is
            // b9 XOR b0.
            for (int i = 0; i < PublicKeyLength; i++) {
                publicKey[i] ^= privateKeyBaseBytes[privateKeyBaseBytes.Length - 1 - i];
            }
        }


        public int Version {
            get { return iPublicKey; }
        }

        public bool VerifySignature(byte[] signature, byte[] keyAsBytes) {
            return GaltaVan.Licensing.CryptoHelper.VerifyHash(iPrivateKey, signature, keyAsBytes);
        }
    }

}
