/*
 * Reads, verifies and stores license state using two key schemes and the Windows registry. Signed
 * registration keys are decoded into a KK by splitting off a 40-byte signature, unmasking the
 * remaining data with that signature and checking it with LK.K against SignaturePublicKey.
 * LoadMachineRegistration reads a name and key from HKLM and turns a verified KK into an FK.
 * Per-user license blobs are stored as the binary "Data" value under HKCU paths: LoadLicense reads
 * them in order and SaveLicense writes them to every path. A numeric 20-digit scheme, reached
 * through LC, recomputes a checksum from the registration name. Registry and decoding failures are
 * swallowed and reported as null or 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace A
{
    /// <summary>
    /// Implements DK through SC, NC, PC and LC; the static members handle registry storage and
    /// signed-key decoding.
    /// </summary>
    internal class LicenseKeyManager : DK
    {
        /// <summary>
        /// Product ids used as switch labels by NC, PC, LC and GetProductCategory.
        /// </summary>
        internal const uint ProductId1 = 4640468u;
        internal const uint ProductId2 = 4532294u;
        internal const uint ProductId3 = 4544729u;
        internal const uint ProductId4 = 4543403u;
        internal const uint ProductId5 = 838973u;
        internal const uint ProductId6 = 1246695u;
        internal const uint ProductId7 = 1246683u;
        internal const uint ProductId8 = 1246393u;
        internal const uint ProductId9 = 1246420u;
        internal const uint ProductId10 = 1246712u;
        internal const uint ProductId11 = 202820u;
        internal const uint ProductId12 = 164752u;
        internal const uint ProductId13 = 4544819u;
        internal const uint ProductId14 = 4641066u;
        internal const uint ProductId15 = 4641069u;
        internal const uint ProductId16 = 4641106u;
        internal const uint ProductId17 = 4541264u;
        internal const uint ProductId18 = 4541264u;
        internal const uint ProductId19 = 4543713u;
        internal const uint ProductId20 = 4544730u;
        internal const uint ProductId21 = 4543409u;
        internal const uint ProductId22 = 4543410u;
        internal const uint ProductId23 = 4543710u;
        internal const uint ProductId24 = 4640469u;
        internal const uint ProductId25 = 4538027u;
        internal const uint ProductId26 = 4544732u;
        internal const uint ProductId27 = 4543404u;
        internal const uint ProductId28 = 4543703u;
        internal const uint ProductId29 = 4544731u;
        internal const uint ProductId30 = 4543704u;
        internal const uint ProductId31 = 4543705u;
        internal const uint ProductId32 = 4543711u;
        internal const uint ProductId33 = 4641072u;
        internal const uint ProductId34 = 4642337u;
        internal const uint ProductId35 = 4543407u;
        internal const uint ProductId36 = 4642339u;
        internal const uint ProductId37 = 4538032u;
        internal const uint ProductId38 = 4642340u;

        internal const int Edition0 = 0;
        internal const int Edition1 = 1;
        internal const int Edition2 = 2;
        internal const int Edition3 = 3;

        /// <summary>
        /// Constants for the standard numeric scheme, used only by ParseStandardKey and
        /// CheckStandardKey; the Extended set that follows feeds the extended scheme in the same
        /// way.
        /// </summary>
        private const uint StandardKeyNameFactor = 113u;
        private const ulong StandardKeySeed = 36211126412UL;
        private const ulong StandardKeyMultiplier = 89205781849UL;
        private const ulong StandardKeyMask = 90981233UL;
        private const ulong StandardKeyOffset = 32978124923UL;
        private const uint StandardKeyDataOffset = 53u;
        private const uint StandardKeyDataXor = 52925127u;
        private const uint ExtendedKeyNameFactor = 137u;
        private const ulong ExtendedKeySeed = 29019826417UL;
        private const ulong ExtendedKeyMultiplier = 79205781869UL;
        private const ulong ExtendedKeyMask = 92132347UL;
        private const ulong ExtendedKeyOffset = 35519612497UL;
        private const uint ExtendedKeyDataOffset = 59u;
        private const uint ExtendedKeyDataXor = 53775691u;
        /// <summary>
        /// Bit layout of a decoded numeric data word: bit 11 type, bit 10 disabled, bit 8 subtype,
        /// low 8 bits quantity.
        /// </summary>
        private const uint TypeFlag = 2048u;
        private const uint DisabledFlag = 1024u;
        private const uint SubTypeFlag = 256u;
        private const uint QuantityMask = 255u;
        /// <summary>
        /// MaxNameLength caps how many encoded name bytes enter the checksum; SignatureLength is
        /// the size of the signature prefix in a decoded signed key.
        /// </summary>
        private const int MaxNameLength = 100;
        private const int SignatureLength = 40;

        // DSS public key blob used to verify signed registration keys; supply the real key here.
        private static readonly byte[] SignaturePublicKey = new byte[] { 0x00 };

        /// <summary>
        /// Returns the decoded KK only when its signature verifies and its VK.R flag is clear; a
        /// bad signature, a short key or any exception gives null.
        /// </summary>
        internal static KK DecodeRegistrationKey(string registrationName, string registrationKey)
        {
            try
            {
                var decoder = new L();
                // The key is normalized by TK.K before L.F turns it into bytes, so the same
                // normalization must be applied wherever the key is stored (see
                // LoadMachineRegistration).
                string normalizedKey = TK.K(registrationKey);
                byte[] keyBytes = decoder.F(normalizedKey);
                // A key of 40 bytes or fewer has no data after the signature and is rejected.
                if (keyBytes.Length > SignatureLength)
                {
                    byte[] signature = new byte[SignatureLength];
                    byte[] data = new byte[keyBytes.Length - SignatureLength];
                    Array.Copy(keyBytes, 0, signature, 0, SignatureLength);
                    Array.Copy(keyBytes, SignatureLength, data, 0, data.Length);
                    // Unmasks the data with the signature read backwards: data[0] is XORed with
                    // signature[39], data[1] with signature[38].
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] ^= signature[signature.Length - 1 - i];
                    }
                    var keyData = new KK(registrationName, data);
                    // The signature is verified over the bytes KK.IE produces, not over the raw
                    // key bytes.
                    byte[] signedData = keyData.IE();
                    if (LK.K(signedData, signature, SignaturePublicKey))
                    {
                        // A key whose signature verifies is still refused when VK.R is set in its
                        // flags.
                        if ((keyData.DE & VK.R) != 0)
                        {
                            return null;
                        }
                        return keyData;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Tries each path in order and keeps the first readable license; if none is found, a fresh
        /// FK is built only when createIfMissing is set, otherwise null is returned. CE(context)
        /// runs on whichever license is returned.
        /// </summary>
        internal static FK LoadLicense(RK context, string[] keyPaths, bool createIfMissing)
        {
            FK license = null;
            for (int i = 0; i < keyPaths.Length && license == null; i++)
            {
                license = ReadLicenseData(keyPaths[i]);
            }
            if (license == null && createIfMissing)
            {
                license = new FK(context);
            }
            if (license != null)
            {
                license.CE(context);
            }
            return license;
        }

        /// <summary>
        /// Opens HKCU\keyPath read-only; a missing key, a missing or non-binary "Data" value, or an
        /// exception from FK's constructor all give null.
        /// </summary>
        private static FK ReadLicenseData(string keyPath)
        {
            FK license = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, false))
                {
                    if (key != null)
                    {
                        byte[] data = key.GetValue("Data") as byte[];
                        if (data != null)
                        {
                            license = new FK(data);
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
        /// Builds a license from the machine-wide RegistrationName and RegistrationKey values; both
        /// must be non-empty strings and must decode through DecodeRegistrationKey, or null is
        /// returned.
        /// </summary>
        internal static FK LoadMachineRegistration(RK context, string keyPath)
        {
            string registrationName = null;
            string registrationKey = null;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, false))
                {
                    if (key != null)
                    {
                        registrationName = key.GetValue("RegistrationName") as string;
                        registrationKey = key.GetValue("RegistrationKey") as string;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (!string.IsNullOrEmpty(registrationName) && !string.IsNullOrEmpty(registrationKey))
            {
                KK keyData = DecodeRegistrationKey(registrationName, registrationKey);
                if (keyData != null)
                {
                    var license = new FK(context);
                    // ME selects the state: 3 gives IK.F, 1 gives IK.T, 0 gives IK.R; any other
                    // value leaves whatever state FK(context) set.
                    if (keyData.ME == 3)
                    {
                        license.State = IK.F;
                    }
                    else if (keyData.ME == 1)
                    {
                        license.State = IK.T;
                    }
                    else if (keyData.ME == 0)
                    {
                        license.State = IK.R;
                    }
                    license.RegistrationName = registrationName;
                    // The normalized form is stored, matching what DecodeRegistrationKey verified.
                    license.RegistrationKey = TK.K(registrationKey);
                    license.Quantity = keyData.HE;
                    license.RegFlags = keyData.DE;
                    license.LastLicenseServiceUpdate = null;
                    license.LicenseType = keyData.YE;
                    // Expiration is counted in days from KK.PE; for example, UE = 30 gives a date
                    // 30 days after PE.
                    license.ExpirationDate = KK.PE + TimeSpan.FromDays(keyData.UE);
                    // The VK.P flag selects ZK.S; otherwise the activation state is ZK.P.
                    if ((keyData.DE & VK.P) != 0)
                    {
                        license.ActivationState = ZK.S;
                    }
                    else
                    {
                        license.ActivationState = ZK.P;
                    }
                    license.ActivationName = "";
                    license.ActivationEmail = "";
                    license.ActivationUserId = 0;
                    // CE runs after every field is set, and RE is read only afterwards; a license
                    // with RE false is discarded.
                    license.CE(context);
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
        /// Writes the same license to every path, so each location SaveLicense wrote holds an
        /// identical blob.
        /// </summary>
        internal static void SaveLicense(FK license, string[] keyPaths)
        {
            for (int i = 0; i < keyPaths.Length; i++)
            {
                SaveLicenseData(license, keyPaths[i]);
            }
        }

        internal static void SaveLicenseData(FK license, string keyPath)
        {
            // SE runs outside the try, so serialization errors reach the caller while registry
            // errors are swallowed.
            byte[] data = license.SE();
            try
            {
                // CreateSubKey opens the key for writing and creates it if it is missing.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    if (key != null)
                    {
                        key.SetValue("Data", data);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the array itself, so any change a caller makes to it also changes the key used
        /// for verification.
        /// </summary>
        public byte[] SC()
        {
            return SignaturePublicKey;
        }

        /// <summary>
        /// Maps three product ids to 1, 0 and 3; any other id throws ArgumentException.
        /// </summary>
        public int NC(uint productId)
        {
            switch (productId)
            {
                case ProductId2:
                    return 1;
                case ProductId4:
                    return 0;
                case ProductId1:
                    return 3;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Builds a new twelve-element array on each call, so callers may keep or change it freely.
        /// </summary>
        public ICollection<uint> PC()
        {
            return new uint[]
            {
                ProductId1, ProductId24, ProductId33, ProductId2, ProductId4, ProductId5,
                ProductId9, ProductId11, ProductId8, ProductId6, ProductId7, ProductId10
            };
        }

        /// <summary>
        /// Returns the licensed quantity (the low 8 bits of the decoded data) when the key fits the
        /// product, else 0; normalizedKey is set even when the key is rejected. For example,
        /// extended data 2053 (bit 11 set, bit 8 clear, quantity 5) yields 5 for ProductId5 and 0
        /// for ProductId9.
        /// </summary>
        public int LC(uint productId, string registrationName, string registrationKey, out string normalizedKey)
        {
            normalizedKey = TK.K(registrationKey);
            switch (productId)
            {
                case ProductId5:
                case ProductId8:
                case ProductId9:
                    uint extendedData;
                    if (CheckExtendedKey(registrationName, normalizedKey, out extendedData) == KeyCheckResult.Valid)
                    {
                        int quantity = (int)(extendedData & QuantityMask);
                        switch (productId)
                        {
                            case ProductId5:
                                // ProductId5 needs TypeFlag set and SubTypeFlag clear; ProductId9
                                // needs both clear; ProductId8 needs both set and a nonzero
                                // quantity.
                                if ((extendedData & TypeFlag) != 0u && (extendedData & SubTypeFlag) == 0u)
                                {
                                    return quantity;
                                }
                                break;
                            case ProductId9:
                                if ((extendedData & TypeFlag) == 0u && (extendedData & SubTypeFlag) == 0u)
                                {
                                    return quantity;
                                }
                                break;
                            case ProductId8:
                                if ((extendedData & TypeFlag) != 0u && (extendedData & SubTypeFlag) != 0u && quantity > 0)
                                {
                                    return quantity;
                                }
                                break;
                        }
                    }
                    break;
                case ProductId11:
                    {
                        uint standardData;
                        // The standard scheme imposes no type flags: any valid key returns its
                        // quantity, including 0.
                        if (CheckStandardKey(registrationName, normalizedKey, out standardData) == KeyCheckResult.Valid)
                        {
                            return (int)(standardData & QuantityMask);
                        }
                        break;
                    }
            }
            return 0;
        }

        /// <summary>
        /// Maps related ids to one representative id per category; unknown ids give 0.
        /// </summary>
        internal static uint GetProductCategory(uint productId)
        {
            switch (productId)
            {
                case ProductId5:
                case ProductId7:
                case ProductId6:
                case 300134115:
                case 300134117:
                case 300134119:
                case 300138645:
                    return ProductId5;
                case ProductId8:
                case 300134123:
                case 300134124:
                    return ProductId8;
                case ProductId9:
                case ProductId10:
                case 300134114:
                case 300134116:
                case 300134120:
                    return ProductId9;
                case ProductId11:
                case 202821:
                case 218134:
                    return ProductId11;
                case ProductId12:
                case 170204:
                case 170205:
                    return ProductId12;
                default:
                    return 0u;
            }
        }

        /// <summary>
        /// Collects digitCount digits from start, skipping dashes before each one, and returns the
        /// characters consumed or 0 on failure. For example, "12-34" with four digits gives value
        /// 1234 and returns 5. Dashes after the last digit are not consumed, and at most 8 digits
        /// fit in a uint without overflow.
        /// </summary>
        private static int ReadDigits(string text, int start, int digitCount, out uint value)
        {
            var digits = new StringBuilder();
            int pos = start;
            for (int count = 0; count < digitCount; count++)
            {
                while (pos < text.Length && text[pos] == '-')
                {
                    pos++;
                }
                if (pos >= text.Length || !char.IsDigit(text[pos]))
                {
                    value = 0u;
                    return 0;
                }
                digits.Append(text[pos++]);
            }
            value = uint.Parse(digits.ToString());
            return pos - start;
        }

        /// <summary>
        /// The key is a 4-digit divisor, an 8-digit checksum and an 8-digit data field; any
        /// characters after the twentieth digit are ignored.
        /// </summary>
        private static KeyCheckResult ParseStandardKey(string key, out uint divisor, out uint checksum, out uint data)
        {
            divisor = checksum = data = 0u;
            int pos = 0;
            int length = ReadDigits(key, pos, 4, out divisor);
            if (length == 0)
            {
                return KeyCheckResult.Invalid;
            }
            pos += length;
            length = ReadDigits(key, pos, 8, out checksum);
            if (length == 0)
            {
                return KeyCheckResult.Invalid;
            }
            pos += length;
            length = ReadDigits(key, pos, 8, out data);
            if (length == 0)
            {
                return KeyCheckResult.Invalid;
            }
            // A zero divisor is rejected before the division below.
            if (divisor == 0u)
            {
                return KeyCheckResult.Invalid;
            }
            // Recovers the data word in uint arithmetic. For example, if the XOR gives 2000 and
            // the divisor is 10, the data is 200 - 53 = 147.
            data = (data ^ StandardKeyDataXor) / divisor - StandardKeyDataOffset;
            return KeyCheckResult.Valid;
        }

        /// <summary>
        /// Same layout as ParseStandardKey, but uses the extended XOR constant and an offset of 59.
        /// </summary>
        private static KeyCheckResult ParseExtendedKey(string key, out uint divisor, out uint checksum, out uint data)
        {
            divisor = checksum = data = 0u;
            int pos = 0;
            int length = ReadDigits(key, pos, 4, out divisor);
            if (length == 0)
            {
                return KeyCheckResult.Invalid;
            }
            pos += length;
            length = ReadDigits(key, pos, 8, out checksum);
            if (length == 0)
            {
                return KeyCheckResult.Invalid;
            }
            pos += length;
            length = ReadDigits(key, pos, 8, out data);
            if (length == 0)
            {
                return KeyCheckResult.Invalid;
            }
            if (divisor == 0u)
            {
                return KeyCheckResult.Invalid;
            }
            data = (data ^ ExtendedKeyDataXor) / divisor - ExtendedKeyDataOffset;
            return KeyCheckResult.Valid;
        }

        /// <summary>
        /// Parses the key, refuses words with DisabledFlag set, then recomputes the checksum from
        /// the name: the seed plus each of the first 100 name bytes weighted 114, 115, and so on,
        /// times the divisor, then multiplied, reduced modulo the mask, offset and masked.
        /// </summary>
        private static KeyCheckResult CheckStandardKey(string name, string key, out uint data)
        {
            uint checksum, divisor;
            KeyCheckResult result = ParseStandardKey(key, out divisor, out checksum, out data);
            if (result != KeyCheckResult.Valid)
            {
                return result;
            }
            if ((data & DisabledFlag) != 0u)
            {
                return KeyCheckResult.Invalid;
            }
            // Encoding.Default decides the bytes for non-ASCII names, so the checksum depends on
            // the runtime's default encoding.
            byte[] nameBytes = Encoding.Default.GetBytes(name);
            ulong hash = StandardKeySeed;
            for (int i = 0; i < MaxNameLength && i < nameBytes.Length; i++)
            {
                hash += nameBytes[i] * (StandardKeyNameFactor + (ulong)i + 1ul);
            }
            hash *= divisor;
            // The ulong products wrap silently in unchecked arithmetic; the key must reproduce
            // that exact wrapped value.
            hash = ((hash * StandardKeyMultiplier) % StandardKeyMask + StandardKeyOffset) & StandardKeyMask;
            if (hash != checksum)
            {
                return KeyCheckResult.Invalid;
            }
            return KeyCheckResult.Valid;
        }

        /// <summary>
        /// Mirrors CheckStandardKey with the extended constants and weights 138, 139 and so on.
        /// </summary>
        private static KeyCheckResult CheckExtendedKey(string name, string key, out uint data)
        {
            uint checksum, divisor;
            KeyCheckResult result = ParseExtendedKey(key, out divisor, out checksum, out data);
            if (result != KeyCheckResult.Valid)
            {
                return result;
            }
            if ((data & DisabledFlag) != 0u)
            {
                return KeyCheckResult.Invalid;
            }
            byte[] nameBytes = Encoding.Default.GetBytes(name);
            ulong hash = ExtendedKeySeed;
            for (int i = 0; i < MaxNameLength && i < nameBytes.Length; i++)
            {
                // Unlike the standard check, bytes are read as signed, so a byte such as 0xE9
                // counts as -23 and its product wraps as a subtraction.
                hash += (ulong)(sbyte)nameBytes[i] * (ExtendedKeyNameFactor + (ulong)i + 1ul);
            }
            hash *= divisor;
            hash = ((hash * ExtendedKeyMultiplier) % ExtendedKeyMask + ExtendedKeyOffset) & ExtendedKeyMask;
            if (hash != checksum)
            {
                return KeyCheckResult.Invalid;
            }
            return KeyCheckResult.Valid;
        }

        /// <summary>
        /// Result of the numeric key checks; only Valid lets LC report a quantity.
        /// </summary>
        private enum KeyCheckResult
        {
            Invalid = 0,
            Valid = 1,
        }
    }
}
