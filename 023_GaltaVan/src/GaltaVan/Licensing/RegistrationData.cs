/*
 * Packs license fields into a 10-byte key block and unpacks them again. Bytes 0-7 form a
 * little-endian 64-bit word holding edition, quantity, expiry days and license pack; bytes 8-9
 * form a 16-bit word holding version, flags and license type. GetSignatureData appends the
 * normalised registration name, so a signature covers both fields and name.
 */
using System;
using System.Text;
using GaltaVan.Util;

namespace GaltaVan.Licensing {
	internal sealed class RegistrationData {

		// Data layout in data block. Within each byte, bits are numbered from LSB (0) to MSB (7).

		// Key version is specified is three first data bits of the key.
		private const Byte CurrVersion = 1;

		public const Int32 SignatureDataLength = 40;
		public const Int32 KeyDataLength = 10;

		// Data layout of registration data, bytes numbered from 0
		// Bytes 0-7: ProductEdition, Quantity, ExpiryDays and LicensePackId
		// Bytes 8-9: Version, Flags and LicenseType

		private const Int32 ProductEditionShift = 0;
		/// <summary>
		/// Bit ranges in the 64-bit word: edition 0-4, quantity 5-16, expiry days 17-32, license
		/// pack 33-58; bits 59-63 stay zero.
		/// </summary>
		private const Int32 ProductEditionBits = 5;
		private const Int32 QuantityShift = 5;
		private const Int32 QuantityBits = 12;
		private const Int32 ExpiryDaysShift = 17;
		private const Int32 ExpiryDaysBits = 16;
		private const Int32 LicensePackShift = 33;
		private const Int32 LicensePackBits = 26;
		/// <summary>
		/// Bit ranges in the 16-bit word: version 0-2, flags 3-8, license type 9-11.
		/// </summary>
		private const Int32 VersionShift = 0;
		private const Int32 VersionBits = 3;
		private const Int32 FlagsShift = 3;
		private const Int32 FlagsBits = 6;
		private const Int32 LicenseTypeShift = 9;
		private const Int32 LicenseTypeBits = 3;

		/// <summary>
		/// Each Max value is the largest number its field width holds, e.g. 2^12 - 1 = 4095 for the
		/// 12-bit quantity.
		/// </summary>
		public const Int32 MaxProductEdition = 31;
		public const Int32 MaxQuantity = 4095;

		private const Int32 MaxExpiryDays = 65535;
		private const Int32 MaxLicensePackId = 67108863;
		private const Int32 MaxFlagsValue = 63;
		private const Int32 MaxLicenseTypeValue = 7;
		private const Int32 MaxVersionValue = 7;

		public static readonly DateTime BaseTime = new DateTime(2000, 1, 1);

		private String m_registrationName;
		private Int32 m_productEdition;
		private RegistrationFlags m_flags;
		private LicenseType m_licenseType;
		private Int32 m_licensePackId;
		private Int32 m_quantity;
		private Int32 m_expiryDays;

		public RegistrationData(String registrationName, RegistrationFlags flags, LicenseType licenseType,
			Int32 productEdition, Int32 licensePackId, Int32 quantity, DateTime expirationDate) {

			m_productEdition = productEdition;
			m_registrationName = registrationName;
			m_flags = flags;
			m_licenseType = licenseType;
			m_quantity = quantity;
			m_licensePackId = licensePackId;

			// Days are rounded up, so an expiry 1.5 days after BaseTime is stored as 2; the result
			// must lie within 0 to MaxExpiryDays to fit 16 bits.
			m_expiryDays = (Int32) Math.Ceiling((expirationDate - RegistrationData.BaseTime).TotalDays);

		}

		public RegistrationData(String registrationName, Byte[] rawData) {
			if (rawData == null) {
				throw new ArgumentNullException("rawData");
			}
			if (rawData.Length != KeyDataLength) {
				throw new ArgumentException("Invalid data", "rawData");
			}

			// Reassembles bytes 0-7 little-endian, so rawData[0] supplies the lowest eight bits.
			UInt64 dataLow = rawData[0] // Byte 0: bits 0-7
				+ unchecked((UInt64) rawData[1] << 8) // Byte 1: bits 8-15
				+ unchecked((UInt64) rawData[2] << 16) // Byte 2: bits 16-23
				+ unchecked((UInt64) rawData[3] << 24) // Byte 3: bits 24-31
				+ unchecked((UInt64) rawData[4] << 32) // Byte 4: bits 32-39
				+ unchecked((UInt64) rawData[5] << 40) // Byte 5: bits 40-47
				+ unchecked((UInt64) rawData[6] << 48) // Byte 6: bits 48-55
				+ unchecked((UInt64) rawData[7] << 56); // Byte 7: bits 56-63

			UInt32 dataHigh = rawData[8] // Byte 8: bits 0-7
				+ unchecked((UInt32) rawData[9] << 8); // Byte 9: bits 8-15

			// Get version field and check it is valid.

			Int32 version = (Int32) (dataHigh) & 0x7;

			// Only the low three bits of byte 8 carry the version, and GetRawData always writes 1
			// there.
			if (version != CurrVersion) {
				throw new ArgumentException("Invalid data", "rawData");
			}

			m_flags = (RegistrationFlags) (Byte) ((dataHigh >> FlagsShift) & MaxFlagsValue);
			m_licenseType = (LicenseType) (Int16) ((dataHigh >> LicenseTypeShift) & MaxLicenseTypeValue);

			// A null name becomes empty and surrounding spaces are dropped, unlike the field
			// constructor, which keeps the name as given.
			m_registrationName = (registrationName ?? "").Trim();

			// Each field is shifted down and masked to its width; for a low word of 0x143 the
			// edition is 0x143 & 31 = 3 and the quantity is (0x143 >> 5) & 4095 = 10.
			m_productEdition = (Int32) (dataLow >> ProductEditionShift) & ((1 << ProductEditionBits) - 1);
			m_quantity = (Int32) (dataLow >> QuantityShift) & ((1 << QuantityBits) - 1);
			m_licensePackId = (Int32) (dataLow >> LicensePackShift) & ((1 << LicensePackBits) - 1);
			m_expiryDays = (Int32) (dataLow >> ExpiryDaysShift) & ((1 << ExpiryDaysBits) - 1);
		}

		public Byte[] GetSignatureData() {
			Byte[] regData = GetRawData();

			// Signing the trimmed lower-case UTF-8 form makes the name case- and
			// space-insensitive; a name of only spaces passes this test but adds no bytes.
			if (!String.IsNullOrEmpty(m_registrationName)) {
				String trimmedRegistrationName = m_registrationName.Trim().ToLowerInvariant();
				Byte[] regNameBytes = new UTF8Encoding().GetBytes(trimmedRegistrationName);

				Byte[] signatureData = new Byte[regData.Length + regNameBytes.Length];
				regData.CopyTo(signatureData, 0);
				regNameBytes.CopyTo(signatureData, regData.Length);

				return signatureData;
			}
			return regData;
		}

		/// <summary>
		/// Values are ORed in without masking, so each must already lie within its Max constant or
		/// it spills into the next field; edition 3 and quantity 10 give 3 | 10 &lt;&lt; 5 = 0x143.
		/// </summary>
		public Byte[] GetRawData() {
			UInt64 data = 0;

			data |= (UInt64) m_productEdition;

			data |= (UInt64) m_expiryDays << ExpiryDaysShift;
			data |= (UInt64) m_quantity << QuantityShift;
			data |= (UInt64) m_licensePackId << LicensePackShift;


			UInt16 dataHigh = 0;

			dataHigh |= CurrVersion;

			dataHigh |= (UInt16) ((Byte) m_flags << FlagsShift);
			dataHigh |= (UInt16) ((UInt16) m_licenseType << LicenseTypeShift);

			// Both words are emitted least significant byte first, matching the decoding
			// constructor.
			return new Byte[] {
				(Byte) data, (Byte) (data >> 8), (Byte) (data >> 16), (Byte) (data >> 24),
				(Byte) (data >> 32), (Byte) (data >> 40), (Byte) (data >> 48), (Byte) (data >> 56),
				(Byte) dataHigh, (Byte) (dataHigh >> 8)
			};
		}

		public String RegistrationName {
			get {
				return m_registrationName;
			}
		}

		public Int32 ProductEdition {
			get {
				return m_productEdition;
			}
		}

		public RegistrationFlags Flags {
			get {
				return m_flags;
			}
		}

		public Int32 LicensePackId {
			get {
				return m_licensePackId;
			}
		}

		public Int32 Quantity {
			get {
				return m_quantity;
			}
		}

		public Int32 ExpiryDays {
			get {
				return m_expiryDays;
			}
		}

		public LicenseType LicenseType {
			get {
				return m_licenseType;
			}
		}
	}

}
