/*
 * Computes SHA-1 hashes and checks DSA signatures against a public key blob, logging each step.
 * Both verifiers first try a DSACng type found once by reflection, importing the key as a generic
 * CNG public blob. If that type is absent or any CNG step throws, they fall back to
 * DSACryptoServiceProvider with the same key bytes imported as a CSP blob. VerifyData hashes the
 * raw data through ComputeHash before the CNG check, while VerifyHash takes a hash the caller has
 * already computed. Errors in the fallback path are logged and returned as false, not thrown, and
 * encoding and decoding are handed to WQ.
 */
using GaltaVan.Diagnostics;
using System;
using System.Security.Cryptography;
using System.Text;

namespace GaltaVan.Licensing
{
    internal static class CryptoHelper
    {
        private static readonly ILogger Log = LoggerManager.GetLogger("-GaltaVan.Licensing.CryptoHelper");

        /// <summary>
        /// One instance serves every ComputeHash call; if it throws, the error is logged and the
        /// hash is computed again with a new SHA1Managed that is disposed afterward.
        /// </summary>
        private static readonly SHA1Cng Sha1Cng = new SHA1Cng();

        #region Helper methods

        /// <summary>
        /// Hashes the UTF-8 bytes of the text, so the same string always gives the same 20-byte
        /// SHA-1 digest.
        /// </summary>
        internal static byte[] ComputeHash(string text)
        {
            return ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        internal static byte[] ComputeHash(byte[] data)
        {
            try
            {
                return Sha1Cng.ComputeHash(data);
            }
            catch (Exception ex)
            {
                Log.Error("Error while computing hash using Cng.", ex);
                // Fall back to the managed implementation
            }

            // Reached only when the CNG call threw, because a successful CNG hash returns from
            // inside the try.
            using (var csp = new SHA1Managed())
            {
                return csp.ComputeHash(data);
            }
        }

        internal static bool VerifyData(byte[] rawData, byte[] signature, byte[] publicKey)
        {
            Log.Info("Begin VerifyData");

            try
            {
                // Copied into a local so the null check and the Invoke below use the same value.
                var dsaCngCtor = DsaCngCtor;
                if (dsaCngCtor != null)
                {
                    Log.Info("Importing CngKey");
                    // The CNG path reads publicKey as a generic public blob, while the fallback
                    // below reads the same bytes with ImportCspBlob.
                    using (CngKey cngKey = CngKey.Import(publicKey, CngKeyBlobFormat.GenericPublicBlob))
                    {
                        Log.Info("Creating Cng");
                        // The constructor takes the CngKey and is called through reflection
                        // because the type was only looked up at run time; casting to DSA gives
                        // access to VerifySignature.
                        DSA dsaCng = (DSA)dsaCngCtor.Invoke(new object[] { cngKey });
                        Log.Info("Verifying data using Cng");
                        // DSA.VerifySignature expects a hash, so the raw data is hashed with SHA-1
                        // first; the CSP fallback's VerifyData hashes the data itself.
                        byte[] hashValue = ComputeHash(rawData);
                        bool ret = dsaCng.VerifySignature(hashValue, signature);
                        if (ret)
                            Log.Info("VerifyData using Cng succeeded.");
                        else
                            Log.Info("VerifyData using Cng failed.");

                        // A false result from CNG is returned here and does not trigger the
                        // fallback; only a missing constructor or an exception does.
                        return ret;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while verifying data using Cng. Trying with CryptoServiceProvider", ex);
                // Try with CryptoServiceProvider instead
            }

            try
            {
                Log.Info("Creating CryptoServiceProvider");
                using (var csp = new DSACryptoServiceProvider())
                {
                    Log.Info("Importing publicKey");
                    // If this import or the verify throws, the catches below return false, so
                    // callers see an unreadable key and a bad signature as the same result.
                    csp.ImportCspBlob(publicKey);

                    Log.Info("Verifying data");
                    bool ret = csp.VerifyData(rawData, signature);
                    if (ret)
                        Log.Info("VerifyData succeeded.");
                    else
                        Log.Info("VerifyData failed.");

                    return ret;
                }
            }
            catch (CryptographicException ex)
            {
                Log.Error("CryptographicException while verifying data", ex);
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("Error while verifying data", ex);
                return false;
            }
        }

        /// <summary>
        /// Becomes true once the lookup below has run, whether or not it found a constructor, so
        /// later reads skip the reflection search.
        /// </summary>
        private static bool dsaCngInitialized;
        private static System.Reflection.ConstructorInfo dsaCngCtor;
        private static System.Reflection.ConstructorInfo DsaCngCtor
        {
            get
            {
                // This volatile read pairs with the volatile write below, so a thread that sees
                // true also sees the dsaCngCtor value stored before it.
                if (!System.Threading.Volatile.Read(ref dsaCngInitialized))
                {
                    Log.Info("Retrieving DsaCngCtor");
                    try
                    {
                        // DSACng is searched for in the assembly that defines CngKey; when GetType
                        // returns null, the ?. leaves dsaCngCtor null and callers go straight to
                        // the CSP path.
                        Type dsaCngType = typeof(CngKey).Assembly.GetType("System.Security.Cryptography.DSACng");
                        dsaCngCtor = dsaCngType?.GetConstructor(new Type[] { typeof(CngKey) });

                        if (dsaCngCtor != null)
                            Log.Info("DsaCngCtor retrieved");
                        else
                            Log.Info("DsaCngCtor not available");
                    }
                    catch (Exception ex)
                    {
                        Log.Info("Error while retrieving DsaCngCtor ", ex);
                    }

                    // Set even after an exception, so a failed lookup is not retried.
                    System.Threading.Volatile.Write(ref dsaCngInitialized, true);  // volatile write
                }

                return dsaCngCtor;
            }
        }

        /// <summary>
        /// Follows the same CNG-then-CSP path as VerifyData, but the hash is passed straight to the
        /// verifier without hashing again.
        /// </summary>
        internal static bool VerifyHash(byte[] hash, byte[] signature, byte[] publicKey)
        {
            Log.Info("Begin VerifyHash");

            try
            {
                var dsaCngCtor = DsaCngCtor;
                if (dsaCngCtor != null)
                {
                    Log.Info("Importing CngKey");
                    using (CngKey cngKey = CngKey.Import(publicKey, CngKeyBlobFormat.GenericPublicBlob))
                    {
                        Log.Info("Creating Cng");
                        DSA dsaCng = (DSA)dsaCngCtor.Invoke(new object[] { cngKey });
                        Log.Info("Verifying hash using Cng");
                        bool ret = dsaCng.VerifySignature(hash, signature);
                        if (ret)
                            Log.Info("VerifyHash using Cng succeeded.");
                        else
                            Log.Info("VerifyHash using Cng failed.");

                        return ret;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while verifying hash using Cng. Trying with CryptoServiceProvider", ex);
                // Try with CryptoServiceProvider instead
            }

            try
            {
                Log.Info("Creating CryptoServiceProvider");
                using (var csp = new DSACryptoServiceProvider())
                {
                    Log.Info("Importing publicKey");
                    csp.ImportCspBlob(publicKey);

                    Log.Info("Verifying hash");
                    // The named null local shows that no hash algorithm name is passed to the CSP
                    // verify call.
                    string noHashAlgorithm = null;
                    bool ret = csp.VerifyHash(hash, noHashAlgorithm, signature);
                    if (ret)
                        Log.Info("VerifyHash succeeded.");
                    else
                        Log.Info("VerifyHash failed.");

                    return ret;
                }
            }
            catch (CryptographicException ex)
            {
                Log.Error("CryptographicException while verifying hash", ex);
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("Error while verifying has", ex);
                return false;
            }
        }

        /// <summary>
        /// Each call creates a new WQ and returns what its W method gives for the data.
        /// </summary>
        internal static string EncodeData(byte[] data)
        {
            return new WQ().W(data);
        }

        /// <summary>
        /// Each call creates a new WQ and returns what its D method gives for the string.
        /// </summary>
        internal static byte[] DecodeData(string base64Data)
        {
            return new WQ().D(base64Data);
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so { 0x0A, 0xFF } gives "0aff" and an empty
        /// array gives "". The builder capacity of Length * 2 is exactly the output length.
        /// </summary>
        private static string ToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (var b in data)
            {
                sb.AppendFormat("{0:x2}", b);
            }

            return sb.ToString();
        }
        #endregion
    }
}
