/*
 * Packs registration fields into a fixed 10-byte little-endian block and unpacks them again; for
 * values that fit their bit widths, the byte[] constructor and GetRawData are inverses. The first
 * 8 bytes hold product count, expiration, registration day and user count in bit ranges. The last
 * 2 bytes hold a format version, flags and license type, and the constructor rejects a block whose
 * version field is not FormatVersion. GetSignedData appends the trimmed, lower-cased UTF-8 name to
 * that block.
 */
using System;
using System.Text;

namespace GaltaVan.Licensing
{
    internal class RegistrationData
    {
        private const byte FormatVersion = 1;

        public const int SignatureSize = 40;
        /// <summary>
        /// Eight bytes for the first packed word plus two for the second.
        /// </summary>
        public const int DataSize = 10;

        /// <summary>
        /// First word layout: bits 0-4 product count, 5-16 expiration, 17-32 registration day,
        /// 33-58 user count; bits 59-63 are unused.
        /// </summary>
        private const int ProductBitsStart = 0;
        private const int ProductBits = 5;
        private const int ExpirationBitsStart = 5;

        private const int ExpirationBits = 12;
        private const int RegistrationDayBitsStart = 17;
        private const int RegistrationDayBits = 16;

        private const int UserBitsStart = 33;
        private const int UserBits = 26;

        /// <summary>
        /// Second word layout: bits 0-2 format version, 3-8 flags, 9-11 license type; bits 12-15
        /// are unused.
        /// </summary>
        private const int VersionBitsStart = 0;
        private const int VersionBits = 3;
        private const int FlagBitsStart = 3;
        private const int FlagBits = 6;
        private const int LicenseTypeBitsStart = 9;

        private const int LicenseTypeBits = 3;

        /// <summary>
        /// Each mask keeps the low N bits of its field, for example ProductMask 31, ExpirationMask
        /// 4095, RegistrationDayMask 65535 and UserMask 67108863.
        /// </summary>
        public const int ProductMask = (1 << ProductBits) - 1;
        public const int ExpirationMask = (1 << ExpirationBits) - 1;
        private const int RegistrationDayMask = (1 << RegistrationDayBits) - 1;
        private const int UserMask = (1 << UserBits) - 1;
        private const int FlagMask = (1 << FlagBits) - 1;

        private const int LicenseTypeMask = (1 << LicenseTypeBits) - 1;

        private const int VersionMask = (1 << VersionBits) - 1;

        private string registeredTo;
        private int productCount;
        private OJ regFlags;
        private FJ licenseType;
        private int userCount;
        private int expiration;
        private int registrationDay;

        /// <summary>
        /// Values are stored as given and GetRawData ORs them in without masking, so each value
        /// must fit its field width for a round trip to return it unchanged.
        /// </summary>
        public RegistrationData(string registeredTo, OJ regflags, FJ licenseType,
    int productCount, int userCount, int expiration, DateTime registrationDate)
        {
            this.productCount = productCount;
            this.registeredTo = registeredTo;
            this.regFlags = regflags;
            this.licenseType = licenseType;
            this.expiration = expiration;
            this.userCount = userCount;
            // The day is rounded up. For example, BaseDate plus 10.5 days gives 11, and BaseDate
            // plus exactly 10 days gives 10.
            this.registrationDay = (int)Math.Ceiling((registrationDate - BaseDate).TotalDays);
        }

        public RegistrationData(string registeredTo, byte[] rawData)
        {
            if (rawData == null)
                throw new ArgumentNullException(nameof(rawData));

            if (rawData.Length != DataSize)
                throw new ArgumentException("Invalid data", nameof(rawData));

            // Bytes 0-7 form one little-endian 64-bit word, the same order GetRawData writes.
            UInt64 firstData = (ulong)rawData[0]
                | ((ulong)rawData[1] << 8)
                | ((ulong)rawData[2] << 16)
                | ((ulong)rawData[3] << 24)
                | ((ulong)rawData[4] << 32)
                | ((ulong)rawData[5] << 40)
                | ((ulong)rawData[6] << 48)
                | ((ulong)rawData[7] << 56);

            uint secondData = (uint)rawData[8]
                | ((uint)rawData[9] << 8);

            // The version field is checked before any other field is used, so data in another
            // format is rejected as a whole.
            byte version = (byte)((secondData >> VersionBitsStart) & VersionMask);
            if (version != FormatVersion)
                throw new ArgumentException("Invalid data", nameof(rawData));

            this.regFlags = (OJ)(byte)((secondData >> FlagBitsStart) & FlagMask);
            this.licenseType = (FJ)(short)((secondData >> LicenseTypeBitsStart) & LicenseTypeMask);

            // A null name becomes an empty string, which makes GetSignedData return only the raw
            // block.
            this.registeredTo = (registeredTo ?? "").Trim();
            this.productCount = (int)((firstData >> ProductBitsStart) & ProductMask);
            this.expiration = (int)((firstData >> ExpirationBitsStart) & ExpirationMask);
            this.userCount = (int)((firstData >> UserBitsStart) & UserMask);
            this.registrationDay = (int)((firstData >> RegistrationDayBitsStart) & RegistrationDayMask);
        }

        /// <summary>
        /// Day 0 for registration days here and for the day numbers in LicensingState; the 16-bit
        /// day field reaches 65535 days past it.
        /// </summary>
        public static readonly DateTime BaseDate = new DateTime(2000,1,1);
        public byte[] GetSignedData()
        {
            var data = this.GetRawData();
            // The name is trimmed and lower-cased with the invariant culture, so " ABC " and "abc"
            // give the same bytes.
            if (!string.IsNullOrEmpty(this.registeredTo))
            {
                string t = this.registeredTo.Trim().ToLowerInvariant();
                var encoding = new UTF8Encoding();
                var result = encoding.GetBytes(t);

                var combinedData = new byte[data.Length + result.Length];
                data.CopyTo(combinedData, 0);
                result.CopyTo(combinedData, data.Length);
                return combinedData;
            }
            else
                return data;
        }
        public byte[] GetRawData()
        {
            ulong firstData = 0;
            firstData |= (ulong)productCount << ProductBitsStart;
            firstData |= (ulong)registrationDay << RegistrationDayBitsStart;
            firstData |= (ulong)expiration << ExpirationBitsStart;
            firstData |= (ulong)userCount << UserBitsStart;

            ushort secondData = 0;
            // FormatVersion 1 in bits 0-2 means the second word starts at 1 before the flags and
            // license type are added.
            secondData |= FormatVersion << VersionBitsStart;
            secondData |= (ushort)(((byte)regFlags) << FlagBitsStart);
            secondData |= (ushort)(((ushort)licenseType) << LicenseTypeBitsStart);

            // Written little-endian, the low byte first, matching the reader in the byte[]
            // constructor.
            return new byte[]{
                (byte)firstData, (byte)(firstData >> 8), (byte)(firstData >> 16), (byte)(firstData >> 24),
                (byte)(firstData >> 32), (byte)(firstData >> 40), (byte)(firstData >> 48), (byte)(firstData >> 56),
                (byte)secondData, (byte)(secondData >> 8) };
        }

        public string RegisteredTo
        {
            get { return this.registeredTo; }
        }

        public int ProductCount
        {
            get { return this.productCount; }
        }

        public OJ RegFlags
        {
            get { return this.regFlags; }
        }

        public int UserCount
        {
            get { return this.userCount; }
        }

        public int Expiration
        {
            get { return this.expiration; }
        }

        public int RegistrationDay
        {
            get { return this.registrationDay; }
        }

        public FJ LicenseType
        {
            get { return this.licenseType; }
        }
    }
}
