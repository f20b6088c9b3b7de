/*
 * Verifies DSA signatures and computes SHA-1 hashes, preferring the CNG implementations and
 * falling back to the older managed or CryptoServiceProvider ones when CNG fails. VerifyData and
 * VerifyHash both try the CNG path first, through a DSACng constructor that is looked up by
 * reflection only once and then cached in DsaCngCtor. If that constructor is missing, or the CNG
 * path throws, they fall back to DSACryptoServiceProvider with the same public key bytes.
 * ComputeHash is used by the CNG branch of VerifyData, and it has its own fallback. Z-Base-32 and
 * hex helpers turn bytes into text and back.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GaltaVan.Diagnostics;

namespace A
{
    static class CryptoHelper
    {        
        static readonly ILogger
            Logger = LoggerManager.GetLogger("-GaltaVan.Licensing.CryptoHelper");

        /// <summary>
        /// A single shared SHA-1 instance, reused by every ComputeHash call rather than created per
        /// call.
        /// </summary>
        static readonly SHA1Cng Sha1Cng = new SHA1Cng();
        /// <summary>
        /// The text is hashed as UTF-8, so a character such as "é" counts as two input bytes.
        /// </summary>
        internal static byte[] ComputeHash(string text)
        {
            return ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Returns the 20-byte SHA-1 digest. Any exception from the CNG hasher is logged and the
        /// managed hasher is tried instead, so a caller only sees exceptions from the second
        /// attempt (for example, null data fails in both and surfaces from SHA1Managed).
        /// </summary>
        internal static byte[] ComputeHash(byte[] data)
        {
            try
            {

                return Sha1Cng.ComputeHash(data);
            } catch (Exception x)
            {
                Logger.Error("Error while computing hash using Cng.", x);
            }

            // The managed fallback is created per call and disposed at once; the shared CNG
            // instance is not touched again here.
            using (var sha1 = new SHA1Managed())
            {
                return sha1.ComputeHash(data);
            }
        }

        /// <summary>
        /// Returns true only when one path verifies the signature. A false result from CNG is
        /// returned as is, without trying the CryptoServiceProvider. A CNG exception, or a missing
        /// DSACng type, moves on to the CryptoServiceProvider path. Any exception there yields
        /// false.
        /// </summary>
        internal static bool VerifyData(byte[] data, byte[] signature, byte[] publicKey)
        {
            Logger.Info("Begin VerifyData");

            try
            {
                // Reading the property does the reflection lookup on first use. A null result
                // skips the CNG block with no exception, so control goes straight to the fallback.
                ConstructorInfo constructor = DsaCngCtor;
                if (constructor != null)
                {
                    Logger.Info("Importing CngKey");
                    // Here the key bytes are parsed as a generic public blob. The fallback below
                    // parses the same bytes as a CSP blob, so the key only has to be valid for
                    // whichever path actually runs.
                    using (var generic = CngKey.Import(publicKey, CngKeyBlobFormat.GenericPublicBlob))
                    {
                        Logger.Info("Creating Cng");
                        DSA dsa = (DSA)(constructor?.Invoke(new object[] { generic }));
                        Logger.Info("Verifying data using Cng");
                        // VerifySignature on the CNG object expects a digest, not raw data, so the
                        // data is SHA-1 hashed first. This matches the fallback, whose VerifyData
                        // hashes internally with SHA-1.
                        var hash = ComputeHash(data);
                        bool verified = dsa.VerifySignature(hash, signature);
                        if (verified)
                        {
                            Logger.Info("VerifyData using Cng succeeded.");
                        }
                        else
                        {
                            Logger.Info("VerifyData using Cng failed.");
                        }
                        return verified;
                    }
                }

            } 
            catch (Exception x)
            {
                Logger.Error("Error while verifying data using Cng. Trying with CryptoServiceProvider", x);
            }

            try
            {
                Logger.Info("Creating CryptoServiceProvider");

                using (var cryptoServiceProvider = new DSACryptoServiceProvider())
                {
                    Logger.Info("Importing publicKey");

                    // A key that is not a valid CSP blob throws CryptographicException here, which
                    // the handler below turns into false.
                    cryptoServiceProvider.ImportCspBlob(publicKey);

                    Logger.Info("Verifying data");
                    bool verified = cryptoServiceProvider.VerifyData(data, signature);
                    if (verified)
                    {
                        Logger.Info("VerifyData succeeded.");
                    }
                    else
                    {
                        Logger.Info("VerifyData failed.");
                    }
                    return verified;
                }
            } catch (CryptographicException x)

            {
                Logger.Error("CryptographicException while verifying data", x);
                return false;
            }
            catch (Exception x)
            {
                Logger.Error("Error while verifying data", x);
                return false;
            }
        }

        /// <summary>
        /// Gives the DSACng constructor that takes a CngKey, or null when that type is not present
        /// in the cryptography assembly. The lookup result, null included, is cached after the
        /// first read.
        /// </summary>
        private static ConstructorInfo DsaCngCtor
        {
            get
            {
                // dsaCngCtor is written before the volatile write of isInit, so a thread that
                // reads isInit as true also sees the stored constructor.
                if (!Volatile.Read(ref isInit))
                {
                    Logger.Info("Retrieving DsaCngCtor");
                    try
                    {
                        // The type is found by name in the assembly that defines CngKey. The
                        // null-conditional turns a missing type into a null constructor instead of
                        // an exception.
                        dsaCngCtor = typeof(CngKey).Assembly.GetType("System.Security.Cryptography.DSACng")?.GetConstructor(new Type[] { typeof(CngKey) });
                        if (dsaCngCtor != null)
                        {
                            Logger.Info("DsaCngCtor retrieved");

                        } else
                        {
                            Logger.Info("DsaCngCtor not available");

                        }
                    } catch (Exception x)
                    {
                        Logger.Info("Error while retrieving DsaCngCtor ", x);
                    }

                    // The flag is set even when the lookup found nothing or threw, so a failed
                    // lookup is cached and never repeated.
                    Volatile.Write(ref isInit, true);
                }
                return dsaCngCtor;
            }
        }

        /// <summary>
        /// Backing field for DsaCngCtor; it stays meaningful only once isInit is true.
        /// </summary>
        static ConstructorInfo dsaCngCtor;
        static bool isInit;

        /// <summary>
        /// Same two-stage flow as VerifyData, except that the caller supplies the digest. It is
        /// passed unchanged to both paths, so it must come from the algorithm the signature was
        /// made with.
        /// </summary>
        internal static bool VerifyHash(byte[] hash, byte[] signature, byte[] publicKey)
        {
            Logger.Info("Begin VerifyHash");

            try
            {
                ConstructorInfo constructor = DsaCngCtor;
                if (constructor != null) {
                    Logger.Info("Importing CngKey");
                    using (var generic = CngKey.Import(publicKey, CngKeyBlobFormat.GenericPublicBlob)) {
                        Logger.Info("Creating Cng");
                        DSA dsa = (DSA)(constructor?.Invoke(new object[] { generic }));
                        Logger.Info("Verifying hash using Cng");
                        bool verified = dsa.VerifySignature(hash, signature);
                        if (verified)
                        {
                            Logger.Info("VerifyHash using Cng succeeded.");
                        } else
                        {
                            Logger.Info("VerifyHash using Cng failed.");
                        }
                        return verified;
                    }
                }
            } catch (Exception x)
            {
                Logger.Error("Error while verifying hash using Cng. Trying with CryptoServiceProvider", x);
            }

            try
            {
                Logger.Info("Creating CryptoServiceProvider");

                using (var cryptoServiceProvider = new DSACryptoServiceProvider())
                {
                    Logger.Info("Importing publicKey");

                    cryptoServiceProvider.ImportCspBlob(publicKey);

                    // A null hash name leaves the choice of hash algorithm to the provider's
                    // default.
                    string hashName = null;

                    Logger.Info("Verifying hash");

                    bool verified = cryptoServiceProvider.VerifyHash(hash, hashName, signature);
                    if (verified)
                    {
                        Logger.Info("VerifyHash succeeded.");
                    }
                    else
                    {
                        Logger.Info("VerifyHash failed.");
                    }
                    return verified;
                }
            }
            catch (CryptographicException x)
            {
                Logger.Error("CryptographicException while verifying hash", x);
                return false;
            }
            catch (Exception x)
            {
                Logger.Error("Error while verifying has", x);
                return false;
            }
        }

        /// <summary>
        /// Creates a new encoder on each call and returns its Z-Base-32 text for the bytes;
        /// FromZBase32 is the inverse.
        /// </summary>
        internal static string ToZBase32(byte[] data)
        {
            ZBase32Encoder enc = new ZBase32Encoder();
            return enc.Encode(data);
        }

        internal static byte[] FromZBase32(string text)
        {
            ZBase32Encoder enc = new ZBase32Encoder();
            return enc.Decode(text);
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so {0x0A, 0xFF} becomes "0aff". The builder's
        /// capacity is exactly twice the byte count.
        /// </summary>
        private static string ToHexString(byte[] data)
        {
            var hashBuilder = new StringBuilder(data.Length * 2);

            foreach (byte part in data)
            {
                hashBuilder.AppendFormat("{0:x2}", part);
            }

            return hashBuilder.ToString();
        }
    }
}
