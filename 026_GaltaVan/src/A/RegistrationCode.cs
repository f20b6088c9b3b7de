/*
 * Packs a registration's product code, quantity, expiration, user id, flags and license type into
 * a fixed 10-byte record, and decodes such a record back. The first eight bytes hold a
 * little-endian 64-bit word of bit fields, and the last two hold a 16-bit word with the format
 * version, flags and license type. GetSignatureData appends the normalized e-mail's UTF-8 bytes to
 * the raw record. Expiration is stored as whole days counted from BaseDate.
 */
using System;
using System.ServiceModel;

using Ninject.Activation;
using Ninject.Activation.Blocks;
using System.IO.Ports;
using System.Text;
using System.Security.Cryptography;
using GaltaVan.NetMemProfiler.LicensingService;

namespace A
{
    class RegistrationCode
    {
        #region Constants

        /// <summary>
        /// Stored in the low three bits of the 16-bit word; decoding rejects any record carrying a
        /// different value.
        /// </summary>
        const byte FormatVersion = (byte)1;
        public const int KeyLength = 40;
        public const int DataLength = 10;
        /// <summary>
        /// 64-bit word layout: product code in bits 0-4, quantity in bits 5-16, expiration days in
        /// bits 17-32, and user id in bits 33-58.
        /// </summary>
        const int ProductCodeShift = 0;
        const int QuantityShift = 5;
        const int ProductCodeBits = 5;
        const int QuantityBits = 12;
        const int ExpirationShift = 17;
        const int ExpirationBits = 16;
        const int UserIdShift = 33;
        const int UserIdBits = 26;
        /// <summary>
        /// 16-bit word layout: format version in bits 0-2, flags in bits 3-8, and license type in
        /// bits 9-11.
        /// </summary>
        const int FormatVersionShift = 0;
        const int FlagsShift = 3;
        const int FormatVersionBits = 3;
        const int FlagsBits = 6;
        const int LicenseTypeShift = 9;
        const int LicenseTypeBits = 3;
        public const int MaxProductCode = 31;
        public const int MaxQuantity = 0xFFF;
        /// <summary>
        /// Sixteen bits of days since BaseDate, so the largest expiration that can be stored is
        /// 65535 days after it.
        /// </summary>
        const int ExpirationMask = 0xFFFF;
        const int UserIdMask = 0x3FFFFFF;
        const int FlagsMask = 0x3F;
        const int FormatVersionMask = 0x7;
        const int LicenseTypeMask = 0x7;
        #endregion

        #region Constructors

        /// <summary>
        /// Partial days round up: an expiration 10.25 days after BaseDate is stored as 11, and
        /// BaseDate itself as 0.
        /// </summary>
        public RegistrationCode(string email, BV flags, PV licenseType, int productCode, int userId, int quantity, DateTime expirationDate)
        {
            this.productCode = productCode;
            this.registrationEmail = email;
            this.flags = flags;
            this.licenseType = licenseType;
            this.quantity = quantity;
            this.userId = userId;
            this.expirationDays = (int)Math.Ceiling((expirationDate - BaseDate).TotalDays);
        }

        static public readonly DateTime BaseDate = new DateTime(2000, 1, 1);

        /// <summary>
        /// Decodes a record made by GetRawData. It throws for null, for any length other than 10,
        /// or for a format version other than 1. A null e-mail becomes "".
        /// </summary>
        public RegistrationCode(string email, byte[] rawData)
        {
            if (rawData == null)
                throw new ArgumentNullException("rawData");

            if (rawData.Length != 10)
                throw new ArgumentException("Invalid data", "rawData");

            // Bytes are little-endian, so rawData[0] is the lowest byte of the word.
            ulong packed = (ulong)rawData[0] + ((ulong)rawData[1] << 8) + ((ulong)rawData[2] << 16) + ((ulong)rawData[3] << 24) +
                ((ulong)rawData[4] << 32) + ((ulong)rawData[5] << 40) + ((ulong)rawData[6] << 48) + ((ulong)rawData[7] << 56);
            uint flagsAndType = (uint)rawData[8] + ((uint)rawData[9] << 8);

            if ((flagsAndType & FormatVersionMask) != FormatVersion)
                throw new ArgumentException("Invalid data", "rawData");
            this.flags = (BV)((flagsAndType >> FlagsShift) & FlagsMask);
            this.licenseType = (PV)((flagsAndType >> LicenseTypeShift) & LicenseTypeMask);
            this.registrationEmail = (email ?? "").Trim();
            // Each field is shifted down and masked to its width. With a low byte of 67, product
            // code = 67 & 31 = 3 and quantity = (67 >> 5) & 0xFFF = 2.
            this.productCode = (int)(packed & MaxProductCode);
            this.quantity = ((int)(packed >> QuantityShift) & MaxQuantity);
            this.userId = ((int)(packed >> UserIdShift) & UserIdMask);
            this.expirationDays = (int)(packed >> ExpirationShift) & ExpirationMask;
        }

        #endregion

        #region Properties

        public byte[] GetSignatureData()
        {
            byte[] baseData = this.GetRawData();
            if (!string.IsNullOrEmpty(this.registrationEmail))
            {
                string email = this.registrationEmail.Trim().ToLowerInvariant();
                var utf8Encoder = new UTF8Encoding();
                byte[] emailBytes = utf8Encoder.GetBytes(email);

                byte[] allBytes = new byte[baseData.Length + emailBytes.Length];
                baseData.CopyTo(allBytes, 0);
                emailBytes.CopyTo(allBytes, baseData.Length);
                return allBytes;
            }

            return baseData;
        }

        /// <summary>
        /// Fields are OR-ed in without masking, so each must already fit its bit width (for
        /// example, quantity at most MaxQuantity); a wider value would overlap the next field.
        /// Example: version 1, flags 2 and license type 1 give 1 | 16 | 512 = 529, stored as bytes
        /// 0x11 and 0x02.
        /// </summary>
        public byte[] GetRawData()
        {
            ulong packed = 0;
            packed = packed | (ulong)this.productCode;
            packed = packed | ((ulong)this.expirationDays) << ExpirationShift;
            packed = packed | ((ulong)this.quantity) << QuantityShift;
            packed = packed | ((ulong)this.userId) << UserIdShift;

            ushort flagsAndType = 0;
            flagsAndType = (ushort)(flagsAndType | FormatVersion);
            flagsAndType = (ushort)(flagsAndType | ((byte)this.flags << FlagsShift));
            // The enum is converted through short to ushort before shifting into bits 9-11.
            flagsAndType = (ushort)(flagsAndType | ((ushort)(short)this.licenseType << LicenseTypeShift));
            return new byte[] { 
                    (byte)packed, 
                    (byte)(packed >> 8), 
                    (byte)(packed >> 16), 
                    (byte)(packed >> 24),
                    (byte)(packed >> 32), 
                    (byte)(packed >> 40), 
                    (byte)(packed >> 48), 
                    (byte)(packed >> 56), 
                    (byte)(flagsAndType), 
                    (byte)(flagsAndType >> 8), 
                };
        }

        public string Email
        {
            get
            {
                return this.registrationEmail;
            }
        }

        public int ProductCode
        {
            get
            {
                return this.productCode;
            }
        }

        public BV Flags
        {
            get
            {
                return this.flags;
            }
        }

        public int UserId
        {
            get
            {
                return this.userId;
            }
        }

        public int Quantity
        {
            get
            {
                return this.quantity;
            }
        }

        public int ExpirationDays
        {
            get
            {
                return this.expirationDays;
            }
        }


        public PV LicenseType
        {
            get
            {
                return this.licenseType;
            }
        }

        #endregion

        private string registrationEmail;
        private int productCode;
        private BV flags;
        private PV licenseType;
        private int userId;
        private int quantity;
        private int expirationDays;
    }

}
