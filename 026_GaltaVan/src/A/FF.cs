/*
 * Validates license keys and numeric serials and stores license records in the registry. TC
 * decodes a z-base-32 key, splits off a 40-byte signature and unmasks the remaining bytes with
 * that signature reversed. It accepts the resulting WF only when YF.K verifies the signature and
 * the BV.R flag is clear. FC reads a name and key from HKEY_LOCAL_MACHINE, verifies them through
 * TC and copies the decoded fields onto a new XF, while RC and AC read and write per-user XF data
 * under HKEY_CURRENT_USER. LC checks numeric serials for a few product identifiers by parsing
 * three digit groups and comparing a hash of the name with the embedded check group.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace A
{
    /// <summary>
    /// FF derives from LV. Its instance methods SC, NC, PC and LC expose the key blob, identifier
    /// mappings, an identifier list and serial counts, and the static methods handle signed keys
    /// and registry storage.
    /// </summary>
    internal class FF : LV
    {
        /// <summary>
        /// Identifiers that NC, LC and IC compare against productId and that PC returns.
        /// </summary>
        internal const uint S = 4640468;
        internal const uint P = 4532294;
        internal const uint L = 4544729;
        internal const uint T = 4543403;
        internal const uint R = 838973;
        internal const uint K = 1246695;
        internal const uint F = 1246683;
        internal const uint V = 1246393;
        internal const uint I = 1246420;
        internal const uint Z = 1246712;
        internal const uint Q = 202820;
        internal const uint M = 164752;

        internal const uint D = 4544819;
        internal const uint J = 4641066;
        internal const uint H = 4641069;
        internal const uint U = 4641106;
        internal const uint O = 4541264;
        internal const uint G = 4541264;
        internal const uint W = 4543713;
        internal const uint BE = 4544730;
        internal const uint EE = 4543409;
        internal const uint SE = 4543410;
        internal const uint CE = 4543710;

        internal const uint NE = 4640469;
        internal const uint PE = 4538027;

        internal const uint LE = 4544732;
        internal const uint TE = 4543404;
        internal const uint RE = 4543703;
        internal const uint KE = 4544731;
        internal const uint FE = 4543704;
        internal const uint VE = 4543705;
        internal const uint AE = 4543711;
        internal const uint IE = 4641072;
        internal const uint ZE = 4642337;
        internal const uint QE = 4543407;
        internal const uint ME = 4642339;
        internal const uint DE = 4538032;
        internal const uint JE = 4642340;

        internal const int HE = 0;
        internal const int UE = 1;
        internal const int YE = 2;
        internal const int OE = 3;

        #region serial magic number

        /// <summary>
        /// Parameters for the option serial. CheckOptionSerial weights each name byte by
        /// OptionNameFactor plus index plus one and reduces the hash with the seed, multiplier,
        /// modulus and offset. ParseOptionSerial uses the XOR mask and divisor offset to recover
        /// the flags.
        /// </summary>
        private const uint OptionNameFactor = 113;
        private const ulong OptionSeed = 36211126412;
        private const ulong OptionMultiplier = 89205781849;
        private const ulong OptionModulus = 90981233;
        private const ulong OptionOffset = 32978124923;

        private const uint OptionDivisorOffset = 53;

        private const uint OptionXorMask = 52925127;

        /// <summary>
        /// Same roles as the option parameters, used by ParseProductSerial and CheckProductSerial.
        /// </summary>
        private const uint ProductNameFactor = 137;
        private const ulong ProductSeed = 29019826417;
        private const ulong ProductMultiplier = 79205781869;
        private const ulong ProductModulus = 92132347;
        private const ulong ProductOffset = 35519612497;

        private const uint ProductDivisorOffset = 59;

        private const uint ProductXorMask = 53775691;

        private const uint ExtendedFlag = 2048;
        private const uint BlockedFlag = 1024;
        private const uint SecondaryFlag = 256;
        private const uint CountMask = 255;

        /// <summary>
        /// Only the first 100 encoded name bytes enter the hash, so longer names that share those
        /// bytes produce the same check value.
        /// </summary>
        private const int MaxNameBytes = 100;

        #endregion

        /// <summary>
        /// Outcome of parsing and checking a numeric serial. A parse failure, a blocked flag and a
        /// hash mismatch all yield Invalid.
        /// </summary>
        private enum SerialCheckResult
        {
            Invalid,
            Valid
        }

        // DSS public key blob used to verify license key signatures.
        private static readonly byte[] LicenseKeyBlob = new byte[] { 0x00 };

        /// <summary>
        /// Returns the decoded license data for a name and key, or null. The key is normalized by
        /// OF.K and decoded from z-base-32, and it must be longer than 40 bytes.
        /// </summary>
        internal static WF TC(string name, string key)
        {
            try
            {
                ZBase32Encoder encoder = new ZBase32Encoder();
                string normalizedKey = OF.K(key);
                byte[] keyBytes = encoder.Decode(normalizedKey);

                if (keyBytes.Length > 40)
                {
                    byte[] signature = new byte[40];
                    byte[] data = new byte[keyBytes.Length - 40];
                    Array.Copy(keyBytes, 0, signature, 0, 40);
                    Array.Copy(keyBytes, 40, data, 0, data.Length);
                    for (int i = 0; i < data.Length; i++)
                    {
                        // The signature is read backwards as the mask: data byte 0 is XORed with
                        // signature byte 39, and data byte 1 with byte 38.
                        data[i] ^= signature[signature.Length - 1 - i];
                    }
                    WF licenseData = new WF(name, data);
                    // Passes IE() of the decoded data, the signature and LicenseKeyBlob to YF.K.
                    // Only a true result lets the data be returned.
                    if (YF.K(licenseData.IE(), signature, LicenseKeyBlob))
                    {
                        // A correctly signed key is still rejected when its DE flags include BV.R.
                        if ((licenseData.DE & BV.R) != 0)
                        {
                            return null;
                        }

                        return licenseData;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Exceptions during decoding or verification end here as well, so callers get null
            // rather than an exception.
            return null;
        }

        /// <summary>
        /// Tries each HKEY_CURRENT_USER subkey in P in order and stops at the first one that yields
        /// an XF. If none does and L is true, a new XF built from S is used instead. Any license
        /// returned has CE(S) applied first, and null is returned only when no subkey yields a
        /// license and L is false.
        /// </summary>
        internal static XF RC(JF S, string[] P, bool L)
        {
            int index = 0;
            XF license = null;
            while (index < P.Length && license == null)
            {
                license = ReadUserLicense(P[index]);
                ++index;
            }
            if (license == null && L)
            {
                license = new XF(S);
            }
            if (license != null)
            {
                license.CE(S);
            }
            return license;
        }

        /// <summary>
        /// Opens the subkey read-only and builds an XF from its binary Data value. A missing key, a
        /// value that is not a byte array, or an exception while opening the key or constructing
        /// the XF gives null.
        /// </summary>
        private static XF ReadUserLicense(string keyPath)
        {
            XF license = null;
            try
            {
                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(keyPath, false))
                {
                    if (registryKey != null)
                    {
                        byte[] data = registryKey.GetValue("Data") as byte[];
                        if (data != null)
                        {
                            license = new XF(data);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return license;
        }

        /// <summary>
        /// Builds a license from RegistrationName and RegistrationKey under the HKEY_LOCAL_MACHINE
        /// subkey P. Both values must be non-empty strings and the key must pass TC. Returns null
        /// when the values are missing, verification fails, or RE is false after CE(S).
        /// </summary>
        internal static XF FC(JF S, string P)
        {
            string registrationName = null;
            string registrationKey = null;
            try
            {
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(P, false))
                {
                    if (registryKey != null)
                    {
                        registrationName = registryKey.GetValue("RegistrationName") as string;
                        registrationKey = registryKey.GetValue("RegistrationKey") as string;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (!String.IsNullOrEmpty(registrationName) && !String.IsNullOrEmpty(registrationKey))
            {
                WF licenseData = TC(registrationName, registrationKey);
                if (licenseData != null)
                {
                    XF license = new XF(S);
                    // ME selects the State: 3 gives SV.F, 1 gives SV.T and 0 gives SV.R. Any other
                    // value leaves whatever State the XF constructor set.
                    if (licenseData.ME == 3)
                    {
                        license.State = SV.F;
                    }
                    else if (licenseData.ME == 1)
                    {
                        license.State = SV.T;
                    }
                    else if (licenseData.ME == 0)
                    {
                        license.State = SV.R;
                    }
                    license.RegistrationName = registrationName;
                    // The license stores the key as normalized by OF.K, not the raw registry
                    // string.
                    license.RegistrationKey = OF.K(registrationKey);
                    license.Quantity = licenseData.HE;
                    license.RegFlags = licenseData.DE;
                    license.LastLicenseServiceUpdate = null;
                    license.LicenseType = licenseData.YE;
                    // UE counts days after WF.PE. For example, UE = 30 sets the expiration 30 days
                    // after WF.PE.
                    license.ExpirationDate = WF.PE + TimeSpan.FromDays(licenseData.UE);
                    // Activation state depends only on the BV.P flag. The activation name, email
                    // and user id are then reset to empty or zero.
                    if ((licenseData.DE & BV.P) != 0)
                    {
                        license.ActivationState = CV.S;
                    }
                    else
                    {
                        license.ActivationState = CV.P;
                    }
                    license.ActivationName = "";
                    license.ActivationEmail = "";
                    license.ActivationUserId = 0;
                    // CE(S) runs only after every field is set, and RE is read afterwards to
                    // decide whether the license is returned.
                    license.CE(S);
                    if (!license.RE)
                    {
                        return null;
                    }
                    return license;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the same license to each subkey path in P through AC, in order. A registry
        /// failure on one path does not stop the others.
        /// </summary>
        internal static void VC(XF S, string[] P)
        {
            for (int i = 0; i < P.Length; ++i)
            {
                AC(S, P[i]);
            }
        }

        /// <summary>
        /// SE() is called outside the try block, so an exception from serializing reaches the
        /// caller. Errors while creating the subkey or writing the value are swallowed. The bytes
        /// go into the Data value that ReadUserLicense reads.
        /// </summary>
        internal static void AC(XF S, string P)
        {
            byte[] data = S.SE();
            try
            {
                using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(P))
                {
                    if (registryKey != null)
                    {
                        registryKey.SetValue("Data", data);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the same array instance that TC passes to YF.K.
        /// </summary>
        public byte[] SC()
        {
            return LicenseKeyBlob;
        }

        /// <summary>
        /// Maps three identifiers to small integers: P to 1, T to 0 and S to 3. Any other
        /// identifier throws ArgumentException.
        /// </summary>
        public int NC(uint productId)
        {
            switch (productId)
            {
                case P:
                    return 1;
                case T:
                    return 0;
                case S:
                    return 3;
                default:
                    throw new ArgumentException();
            }
        }

        public System.Collections.Generic.ICollection<uint> PC()
        {
            // Twelve identifiers in a fixed order, in a new array on each call.
            return new uint[] { S, NE, IE, P, T, R, I, Q, V, K, F, Z };
        }

        public int LC(uint productId, string name, string key, out string normalizedKey)
        {
            normalizedKey = OF.K(key);
            switch (productId)
            {
                case R:
                case V:
                case I:
                    uint flags;
                    if (CheckProductSerial(name, normalizedKey, out flags) == SerialCheckResult.Valid)
                    {
                        // Example: decoded flags 2053 = 2048 + 5 give count 5 with ExtendedFlag
                        // set and SecondaryFlag clear, so only R accepts it.
                        int count = (int)(flags & CountMask);
                        switch (productId)
                        {
                            case R:
                                if ((flags & ExtendedFlag) != 0 && (flags & SecondaryFlag) == 0)
                                {
                                    return count;
                                }
                                break;
                            case I:
                                if ((flags & ExtendedFlag) == 0 && (flags & SecondaryFlag) == 0)
                                {
                                    return count;
                                }
                                break;
                            case V:
                                // V requires both ExtendedFlag and SecondaryFlag set.
                                if ((flags & ExtendedFlag) != 0 && (flags & SecondaryFlag) != 0 && count > 0)
                                {
                                    return count;
                                }
                                break;
                        }
                    }
                    break;
                case Q:
                    uint optionFlags;
                    if (CheckOptionSerial(name, normalizedKey, out optionFlags) == SerialCheckResult.Valid)
                    {
                        return (int)(optionFlags & CountMask);
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Collapses related identifiers onto a base identifier: R, F, K and four numeric codes map
        /// to R; V and two codes map to V; I, Z and three codes map to I; Q and two codes map to Q;
        /// M and two codes map to M. Everything else maps to 0.
        /// </summary>
        internal static uint IC(uint productId)
        {
            switch (productId)
            {
                case R:
                case F:
                case K:
                case 300134115:
                case 300134117:
                case 300134119:
                case 300138645:
                    return R;
                case V:
                case 300134123:
                case 300134124:
                    return V;
                case I:
                case Z:
                case 300134114:
                case 300134116:
                case 300134120:
                    return I;
                case Q:
                case 202821:
                case 218134:
                    return Q;
                case M:
                case 170204:
                case 170205:
                    return M;
                case 300151296:
                case 300181210:
                case 300185282:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Collects count digits starting at start, skipping any dashes before each digit, and
        /// parses them as a uint. Returns the characters consumed, dashes included, or 0 with value
        /// 0 when the text ends or another non-digit comes first. For example, 4 digits read from
        /// "12-34" at 0 give 1234 and return 5. Dashes after the last digit are left for the next
        /// call.
        /// </summary>
        private static int ReadDigits(string text, int start, int count, out uint value)
        {
            StringBuilder digits = new StringBuilder();
            int i = start;
            int n = 0;
            while (n < count)
            {
                while (i < text.Length && text[i] == '-')
                {
                    ++i;
                }
                if (i >= text.Length || !char.IsDigit(text[i]))
                {
                    value = 0;
                    return 0;
                }
                digits.Append(text[i++]);
                ++n;
            }
            // Callers ask for at most eight digits, so the parsed value always fits in a uint.
            value = uint.Parse(digits.ToString());

            return i - start;
        }

        /// <summary>
        /// Reads a 4-digit prefix, an 8-digit check group and an 8-digit encoded flags group,
        /// allowing dashes between digits. Anything after the twentieth digit is ignored. The flags
        /// are recovered by XORing with OptionXorMask, dividing by the prefix and subtracting
        /// OptionDivisorOffset in uint arithmetic.
        /// </summary>
        private static SerialCheckResult ParseOptionSerial(string serial, out uint prefix, out uint check, out uint flags)
        {
            int zero = 0;
            check = prefix = flags = (uint)zero;
            int position, length;
            position = 0;
            length = ReadDigits(serial, position, 4, out prefix);
            if (length == 0)
            {
                return SerialCheckResult.Invalid;
            }
            position += length;

            length = ReadDigits(serial, position, 8, out check);
            if (length == 0)
            {
                return SerialCheckResult.Invalid;
            }
            position += length;

            length = ReadDigits(serial, position, 8, out flags);
            if (length == 0)
            {
                return SerialCheckResult.Invalid;
            }
            position += length;

            flags = ((flags ^ OptionXorMask) / prefix - OptionDivisorOffset);
            return SerialCheckResult.Valid;
        }

        /// <summary>
        /// Same layout and decoding as ParseOptionSerial, using ProductXorMask and
        /// ProductDivisorOffset.
        /// </summary>
        private static SerialCheckResult ParseProductSerial(string serial, out uint prefix, out uint check, out uint flags)
        {
            int zero = 0;
            check = prefix = flags = (uint)zero;
            int position, length;
            position = 0;
            length = ReadDigits(serial, position, 4, out prefix);
            if (length == 0)
            {
                return SerialCheckResult.Invalid;
            }
            position += length;

            length = ReadDigits(serial, position, 8, out check);
            if (length == 0)
            {
                return SerialCheckResult.Invalid;
            }
            position += length;

            length = ReadDigits(serial, position, 8, out flags);
            if (length == 0)
            {
                return SerialCheckResult.Invalid;
            }
            position += length;

            flags = ((flags ^ ProductXorMask) / prefix - ProductDivisorOffset);
            return SerialCheckResult.Valid;
        }

        /// <summary>
        /// Accepts a serial when it parses, its flags lack BlockedFlag, and the name hash equals
        /// the check group. flags keeps the parsed value even when the result is Invalid.
        /// </summary>
        private static SerialCheckResult CheckOptionSerial(string name, string serial, out uint flags)
        {
            uint check, prefix;
            SerialCheckResult result = ParseOptionSerial(serial, out prefix, out check, out flags);
            if (result != SerialCheckResult.Valid)
            {
                return result;
            }
            if ((flags & BlockedFlag) != 0)
            {
                return SerialCheckResult.Invalid;
            }

            // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET
            // Core, so a non-ASCII name can encode, and hash, differently between machines.
            byte[] nameBytes = Encoding.Default.GetBytes(name);
            ulong hash = OptionSeed;
            for (int g = 0; g < MaxNameBytes && g < nameBytes.Length; ++g)
            {
                // Bytes count as unsigned here, each adding 0 to 255 times its weight. Byte 0 is
                // weighted 114, byte 1 is weighted 115.
                hash += (ulong)nameBytes[g] * (OptionNameFactor + (uint)g + 1);
            }
            hash *= prefix;
            // Multiplies by OptionMultiplier, takes the remainder modulo OptionModulus, adds
            // OptionOffset, then masks with OptionModulus bitwise. Multiplication is unchecked
            // ulong and wraps, and the result must equal the check group exactly.
            hash = ((hash * OptionMultiplier) % OptionModulus + OptionOffset) & OptionModulus;
            if (hash != check)
            {
                return SerialCheckResult.Invalid;
            }
            return SerialCheckResult.Valid;
        }

        private static SerialCheckResult CheckProductSerial(string name, string serial, out uint flags)
        {
            uint check, prefix;
            SerialCheckResult result = ParseProductSerial(serial, out prefix, out check, out flags);
            if (result != SerialCheckResult.Valid)
            {
                return result;
            }
            if ((flags & BlockedFlag) != 0)
            {
                return SerialCheckResult.Invalid;
            }

            byte[] nameBytes = Encoding.Default.GetBytes(name);
            ulong hash = ProductSeed;
            for (int g = 0; g < MaxNameBytes && g < nameBytes.Length; ++g)
            {
                // Unlike the option check, each byte is cast to sbyte first, so bytes 128 to 255
                // turn negative and, converted to ulong, subtract modulo 2^64. ASCII bytes behave
                // the same either way. Byte 0 is weighted 138.
                hash += (ulong)(sbyte)nameBytes[g] * (ProductNameFactor + (uint)g + 1);
            }
            hash *= prefix;
            // Same reduction as the option check, with the product constants.
            hash = ((hash * ProductMultiplier) % ProductModulus + ProductOffset) & ProductModulus;
            if (hash != check)
            {
                return SerialCheckResult.Invalid;
            }
            return SerialCheckResult.Valid;
        }
    }
}
