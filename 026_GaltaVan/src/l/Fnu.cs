/*
 * Checks and stores product licenses. Signed license text goes through P, which z-base-32 decodes
 * it, unmasks the payload with the signature bytes and checks the signature against publicKeyBlob
 * before returning an FnY. Numeric serial keys go through the four-argument Q, which picks the
 * legacy or current parser and checksum by product code, then gates the decoded level on edition
 * and variant flags. J, Q and a load and save Fnc license records as binary values under
 * HKEY_CURRENT_USER, trying registry paths in order. y folds related product codes onto the base
 * codes that the key check accepts.
 */
namespace l {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Microsoft.Win32;

    internal sealed class Fnu : FnF
    {
        /// <summary>
        /// Product codes compared by the Q overloads, b and y; j and o hold the same value.
        /// </summary>
        internal const uint M = 4640468u;
        internal const uint c = 4532294u;
        internal const uint A = 4544729u;
        internal const uint bcu = 4543403u;
        internal const uint bcv = 838973u;
        internal const uint G = 1246695u;
        internal const uint Y = 1246683u;
        internal const uint bcw = 1246393u;
        internal const uint K = 1246420u;
        internal const uint F = 1246712u;
        internal const uint bcx = 202820u;
        internal const uint E = 164752u;
        internal const uint bcy = 4544819u;
        internal const uint N = 4641066u;
        internal const uint x = 4641069u;
        internal const uint t = 4641106u;
        internal const uint j = 4541264u;
        internal const uint o = 4541264u;
        internal const uint p = 4543713u;
        internal const uint L = 4544730u;
        internal const uint r = 4543409u;
        internal const uint h = 4543410u;
        internal const uint d = 4543710u;
        internal const uint u = 4640469u;
        internal const uint S = 4538027u;
        internal const uint z = 4544732u;
        internal const uint cM = 4543404u;
        internal const uint cc = 4543703u;
        internal const uint cA = 4544731u;
        internal const uint cQ = 4543704u;
        internal const uint cw = 4543705u;
        internal const uint cG = 4543711u;
        internal const uint cY = 4641072u;
        internal const uint ci = 4642337u;
        internal const uint cK = 4543407u;
        internal const uint cF = 4642339u;
        internal const uint cb = 4538032u;
        internal const uint cE = 4642340u;
        internal const int bcz = 0;
        internal const int D = 1;
        internal const int bda = 2;
        internal const int bdb = 3;

        /// <summary>
        /// Legacy constants drive ParseLegacyKey and ValidateLegacyKey, and the unprefixed set
        /// drives ParseKey and ValidateKey, so the two key formats differ only in these numbers.
        /// </summary>
        private const uint LegacySumWeight = 113u;
        private const ulong LegacySumSeed = 36211126412uL;
        private const ulong LegacyMixMultiplier = 89205781849uL;
        private const ulong LegacyMixModulus = 90981233uL;
        private const ulong LegacyMixOffset = 32978124923uL;
        private const uint LegacyInfoOffset = 53u;
        private const uint LegacyInfoXor = 52925127u;
        private const uint SumWeight = 137u;
        private const ulong SumSeed = 29019826417uL;
        private const ulong MixMultiplier = 79205781869uL;
        private const ulong MixModulus = 92132347uL;
        private const ulong MixOffset = 35519612497uL;
        private const uint InfoOffset = 59u;
        private const uint InfoXor = 53775691u;
        private const uint AuxValue1 = 29870383u;
        private const uint AuxValue2 = 5993u;
        private const uint AuxValue3 = 2927u;
        private const uint AuxValue4 = 9973u;
        private const uint AuxValue5 = 1431u;
        private const uint Flag0x1000 = 4096u;
        /// <summary>
        /// Bits of the decoded key info: EditionFlag and VariantFlag decide which product code a
        /// key fits, RejectedFlag fails the key outright, and LevelMask keeps the low eight bits as
        /// the returned level.
        /// </summary>
        private const uint EditionFlag = 2048u;
        private const uint RejectedFlag = 1024u;
        private const uint LowBitsMask = 63u;
        private const uint HighBitsMask = 0xFFFFFFC0u;
        private const uint CombinedFlagsMask = 1408u;
        private const uint Flag0x200 = 512u;
        private const uint VariantFlag = 256u;
        private const uint LevelMask = 255u;
        /// <summary>
        /// Only the first 100 bytes of the user name feed the checksum, so a longer name gets the
        /// same checksum as its 100-byte prefix.
        /// </summary>
        private const int MaxHashedBytes = 100;
        private const int AuxLength = 25;

        /// <summary>
        /// Returns null on any failure: fewer than 41 decoded bytes, a failed signature check, the
        /// bit with value 16 set in X, or any exception thrown while decoding.
        /// </summary>
        internal static FnY P(string name, string licenseText) {
            try {
                ZBase32Encoder encoder = new ZBase32Encoder();
                string normalizedText = Fpz.m(licenseText);
                byte[] data = encoder.Decode(normalizedText);
                // Exactly 40 bytes would leave an empty payload, so at least 41 decoded bytes are
                // required.
                if (data.Length <= 40) {
                    return null;
                }
                byte[] signature = new byte[40];
                byte[] payload = new byte[data.Length - 40];
                Array.Copy(data, 0, signature, 0, 40);
                Array.Copy(data, 40, payload, 0, payload.Length);
                // Payload byte i is XORed with signature byte 39 - i, so byte 0 uses signature[39]
                // and byte 39 uses signature[0]; a payload longer than 40 bytes indexes below
                // zero, throws, and the catch turns that into null.
                for (int i = 0; i < payload.Length; i++) {
                    payload[i] ^= signature[signature.Length - 1 - i];
                }
                FnY license = new FnY(name, payload);
                // The signature is checked over whatever license.i() returns, so the FnY must be
                // built before verification.
                byte[] signedData = license.i();
                if (!Fps.t(signedData, signature, publicKeyBlob)) {
                    return null;
                }
                // A license that passes the signature check is still refused when the bit with
                // value 16 in the low byte of X is set.
                if (((byte)license.X & 16) != 0) {
                    return null;
                }
                return license;
            }
            catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// Paths are tried in order and the first one that yields a record wins; later paths are
        /// not read.
        /// </summary>
        internal static Fnc J(Fpr owner, string[] registryPaths, bool createIfMissing) {
            Fnc license = null;
            for (int i = 0; i < registryPaths.Length && license == null; i++) {
                license = ReadLicenseFromRegistry(registryPaths[i]);
            }
            // With no stored record and createIfMissing false, null is returned and KC is not
            // called.
            if (license == null && createIfMissing) {
                license = new Fnc(owner);
            }
            // KC(owner) runs on both loaded and newly created records.
            if (license != null) {
                license.KC(owner);
            }
            return license;
        }

        /// <summary>
        /// Opens the key read-only under HKEY_CURRENT_USER; a missing key, a value that is absent
        /// or not a byte array, or any exception, including one from the Fnc constructor, yields
        /// null.
        /// </summary>
        private static Fnc ReadLicenseFromRegistry(string registryPath) {
            Fnc license = null;
            try {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath, false)) {
                    if (key != null) {
                        byte[] data = key.GetValue(Fng.W(5, 1030888161, typeof(GaltaVan.NetMemProfiler.Views.TypeDetailsView))) as byte[];
                        if (data != null) {
                            license = new Fnc(data);
                        }
                    }
                }
            }
            catch (Exception) {
            }
            return license;
        }

        /// <summary>
        /// Writes the same record to every path, so all locations J may read hold the same data.
        /// </summary>
        internal static void Q(Fnc license, string[] registryPaths) {
            for (int i = 0; i < registryPaths.Length; i++) {
                a(license, registryPaths[i]);
            }
        }

        internal static void a(Fnc license, string registryPath) {
            // wY() runs outside the try, so an exception from it reaches the caller, while
            // registry failures are swallowed.
            byte[] data = license.wY();
            try {
                // CreateSubKey opens the key for writing and creates it if absent.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath)) {
                    if (key != null) {
                        key.SetValue(Fng.W(3, 1030888167, typeof(GaltaVan.NetMemProfiler.Presenters.UnmanagedMemoryTreeBuilder2)), data);
                    }
                }
            }
            catch (Exception) {
            }
        }

        public byte[] Q() {
            return publicKeyBlob;
        }

        /// <summary>
        /// Maps c to 1, bcu to 0 and M to 3; any other code throws ArgumentException.
        /// </summary>
        public int Q(uint productCode) {
            if (productCode == c) {
                return 1;
            }
            if (productCode == bcu) {
                return 0;
            }
            if (productCode == M) {
                return 3;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Builds a fresh twelve-element array on each call.
        /// </summary>
        public ICollection<uint> b() {
            return new uint[] { M, u, cY, c, bcu, bcv, K, bcx, bcw, G, Y, F };
        }

        /// <summary>
        /// Returns the key's level (0 to 255) when the key fits the product, else 0; normalizedKey
        /// is set from Fpz.m before any check, so callers get it even when the key fails.
        /// </summary>
        public int Q(uint productCode, string userName, string licenseKey, out string normalizedKey) {
            normalizedKey = Fpz.m(licenseKey);
            switch (productCode) {
            // bcx keys use the legacy format and return the level without any flag checks.
            case bcx: {
                    uint legacyInfo;
                    if (ValidateLegacyKey(userName, normalizedKey, out legacyInfo) != KeyCheckResult.Valid) {
                        return 0;
                    }
                    return (int)legacyInfo & (int)LevelMask;
                }
            // bcv, bcw and K share the current format and differ only in the flag rules below;
            // every other code returns 0.
            case bcv:
            case bcw:
            case K:
                break;
            default:
                return 0;
            }
            uint info;
            if (ValidateKey(userName, normalizedKey, out info) != KeyCheckResult.Valid) {
                return 0;
            }
            // Example: info 2309 (2048 + 256 + 5) has EditionFlag and VariantFlag set and level 5,
            // so bcw returns 5 while bcv and K return 0.
            int level = (int)info & (int)LevelMask;
            if (productCode == bcv) {
                if ((info & EditionFlag) == 0u || (info & VariantFlag) != 0u) {
                    return 0;
                }
                return level;
            }
            // Unlike bcv and K, bcw also rejects level 0.
            if (productCode == bcw) {
                if ((info & EditionFlag) == 0u || (info & VariantFlag) == 0u || level <= 0) {
                    return 0;
                }
                return level;
            }
            // Reached only for K, which needs both flags clear.
            if ((info & EditionFlag) != 0u || (info & VariantFlag) != 0u) {
                return 0;
            }
            return level;
        }

        /// <summary>
        /// Folds variant codes onto the base code the key check uses; for example F and 300134119
        /// both give K, and unknown codes give 0, which the four-argument Q rejects.
        /// </summary>
        internal static uint y(uint productCode) {
            switch (productCode) {
            case E:
            case 170204u:
            case 170205u:
                return E;
            case bcx:
            case 202821u:
            case 218134u:
                return bcx;
            case bcv:
            case Y:
            case G:
            case 300134114u:
            case 300134117u:
            case 300134120u:
            case 300134123u:
            case 300138645u:
                return bcv;
            case bcw:
            case 300134115u:
            case 300134118u:
            case 300134124u:
            case 300151296u:
                return bcw;
            case K:
            case F:
            case 300134116u:
            case 300134119u:
            case 300134122u:
            case 300181210u:
                return K;
            default:
                return 0u;
            }
        }

        /// <summary>
        /// Collects digitCount digits from start, skipping dashes before each digit, and returns
        /// the count of characters consumed, or 0 if a non-digit or the end of text comes first.
        /// Example: "12-34-5" with digitCount 4 gives value 1234 and returns 5, leaving "-5" for
        /// the next call. Eight digits always fit in a uint.
        /// </summary>
        private static int ReadDigits(string text, int start, int digitCount, out uint value) {
            StringBuilder stringBuilder = new StringBuilder();
            int pos = start;
            int count = 0;
            while (count < digitCount) {
                while (pos < text.Length && text[pos] == '-') {
                    pos++;
                }
                if (pos >= text.Length || !char.IsDigit(text[pos])) {
                    value = 0u;
                    return 0;
                }
                stringBuilder.Append(text[pos++]);
                count++;
            }
            value = uint.Parse(stringBuilder.ToString());
            return pos - start;
        }

        private static KeyCheckResult ParseLegacyKey(string key, out uint prefix, out uint checksum, out uint info) {
            prefix = 0u;
            checksum = 0u;
            info = 0u;
            int pos = 0;
            // A key is 4 prefix digits, 8 checksum digits and 8 info digits, with dashes allowed
            // between digits; anything after the twentieth digit is ignored.
            int read = ReadDigits(key, pos, 4, out prefix);
            if (read == 0) {
                return KeyCheckResult.Invalid;
            }
            pos += read;
            read = ReadDigits(key, pos, 8, out checksum);
            if (read == 0) {
                return KeyCheckResult.Invalid;
            }
            pos += read;
            read = ReadDigits(key, pos, 8, out info);
            if (read == 0) {
                return KeyCheckResult.Invalid;
            }
            // The prefix divides info below, so zero is rejected after all three groups are read.
            if (prefix == 0u) {
                return KeyCheckResult.Invalid;
            }
            // The raw info is XORed, divided by the prefix and offset; with (info ^ LegacyInfoXor)
            // = 212 and prefix 2 this gives 106 - 53 = 53. A quotient below the offset wraps
            // around in uint.
            info = (info ^ LegacyInfoXor) / prefix - LegacyInfoOffset;
            return KeyCheckResult.Valid;
        }

        private static KeyCheckResult ParseKey(string key, out uint prefix, out uint checksum, out uint info) {
            prefix = 0u;
            checksum = 0u;
            info = 0u;
            int pos = 0;
            int read = ReadDigits(key, pos, 4, out prefix);
            if (read == 0) {
                return KeyCheckResult.Invalid;
            }
            pos += read;
            read = ReadDigits(key, pos, 8, out checksum);
            if (read == 0) {
                return KeyCheckResult.Invalid;
            }
            pos += read;
            read = ReadDigits(key, pos, 8, out info);
            if (read == 0) {
                return KeyCheckResult.Invalid;
            }
            if (prefix == 0u) {
                return KeyCheckResult.Invalid;
            }
            // Same steps as the legacy parser with InfoXor and InfoOffset; with (info ^ InfoXor) =
            // 236 and prefix 2 the result is 118 - 59 = 59.
            info = (info ^ InfoXor) / prefix - InfoOffset;
            return KeyCheckResult.Valid;
        }

        private static KeyCheckResult ValidateLegacyKey(string userName, string key, out uint info) {
            uint prefix;
            uint checksum;
            KeyCheckResult result = ParseLegacyKey(key, out prefix, out checksum, out info);
            if (result != KeyCheckResult.Valid) {
                return result;
            }
            // Checked before hashing, so a set RejectedFlag fails the key whatever the user name.
            if ((info & RejectedFlag) != 0u) {
                return KeyCheckResult.Invalid;
            }
            // Encoding.Default depends on the runtime and system code page, so non-ASCII names can
            // hash differently across machines.
            byte[] bytes = Encoding.Default.GetBytes(userName);
            ulong hash = LegacySumSeed;
            for (int i = 0; i < MaxHashedBytes && i < bytes.Length; i++) {
                // Byte i is weighted by 114 + i; for "A" (65) the first term adds 65 * 114 = 7410
                // to the seed.
                hash += bytes[i] * (LegacySumWeight + (ulong)i + 1uL);
            }
            hash *= prefix;
            // Since & binds looser than % and +, this is ((hash * multiplier) % modulus + offset)
            // & modulus; products past 64 bits wrap in the default unchecked context. The result
            // must equal the 8-digit checksum group.
            hash = hash * LegacyMixMultiplier % LegacyMixModulus + LegacyMixOffset & LegacyMixModulus;
            if (hash != checksum) {
                return KeyCheckResult.Invalid;
            }
            return KeyCheckResult.Valid;
        }

        private static KeyCheckResult ValidateKey(string userName, string key, out uint info) {
            uint prefix;
            uint checksum;
            KeyCheckResult result = ParseKey(key, out prefix, out checksum, out info);
            if (result != KeyCheckResult.Valid) {
                return result;
            }
            if ((info & RejectedFlag) != 0u) {
                return KeyCheckResult.Invalid;
            }
            byte[] bytes = Encoding.Default.GetBytes(userName);
            ulong hash = SumSeed;
            for (int i = 0; i < MaxHashedBytes && i < bytes.Length; i++) {
                // Unlike the legacy sum, each byte is cast to sbyte, so bytes above 127 count as
                // negative and, sign-extended to ulong, wrap the sum downward; weights run 138 +
                // i, so "A" adds 65 * 138 = 8970.
                hash += (ulong)(sbyte)bytes[i] * (SumWeight + (ulong)i + 1uL);
            }
            hash *= prefix;
            // Same mixing as the legacy path, using the current multiplier, modulus and offset.
            hash = hash * MixMultiplier % MixModulus + MixOffset & MixModulus;
            if (hash != checksum) {
                return KeyCheckResult.Invalid;
            }
            return KeyCheckResult.Valid;
        }

        // DSA public key blob (placeholder)
        private static readonly byte[] publicKeyBlob = new byte[] { };

        /// <summary>
        /// Callers compare only against Valid, so Invalid is the sole failure value.
        /// </summary>
        private enum KeyCheckResult : int {
            Invalid = 0,
            Valid = 1,
        }
    }
}
