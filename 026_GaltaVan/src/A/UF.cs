/*
 * Builds a hash from a serial number, a name, a company and two integers, then passes that hash to
 * YF.V with caller data and a signature. SplitKey separately cuts a key into a data part and a
 * five-byte check part.
 */
using System;
using System.Globalization;
using System.Text;

namespace A
{
    public class UF
    {
        private const int KeyDataLength = 20;

        private const int CheckLength = 5;

        private byte[] hash;

        private int serialNumber;

        public UF(int serialNumber, string name, string company, int leadingValue, int trailingValue)
        {
            this.serialNumber = serialNumber;
            this.BuildHash(name, company, leadingValue, trailingValue);
        }

        /// <summary>
        /// The serial number comes from the first four bytes of serialBytes in the machine's byte
        /// order, so the array needs at least four bytes.
        /// </summary>
        public UF(string name, string company, int leadingValue, int trailingValue, byte[] serialBytes)
        {
            this.serialNumber = BitConverter.ToInt32(serialBytes, 0);
            this.BuildHash(name, company, leadingValue, trailingValue);
        }

        /// <summary>
        /// Joins the values with '|' using invariant formatting and trimmed, lower-cased text, so
        /// casing, spacing and locale leave the input unchanged: 3, 1234, " Foo ", "Bar", 9 gives
        /// "3|1234|foo|bar|9". It reads serialNumber, which is why both constructors set that field
        /// first.
        /// </summary>
        private void BuildHash(string name, string company, int leadingValue, int trailingValue)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(leadingValue.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append("|");
            stringBuilder.Append(this.serialNumber.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append("|");
            stringBuilder.Append(name.Trim().ToLowerInvariant());
            stringBuilder.Append("|");
            stringBuilder.Append(company.Trim().ToLowerInvariant());
            stringBuilder.Append("|");
            stringBuilder.Append(trailingValue.ToString(CultureInfo.InvariantCulture));
            this.hash = YF.R(stringBuilder.ToString());
        }

        /// <summary>
        /// The last five bytes become the check, each XORed with a data byte counted back from the
        /// end: a 25-byte key gives 20 data bytes, check[0] = key[20] XOR data[19] and check[4] =
        /// key[24] XOR data[15].
        /// </summary>
        internal static void SplitKey(byte[] key, out byte[] data, out byte[] check)
        {
            if (key == null || key.Length <= 5)
            {
                throw new ArgumentException("key");
            }

            data = new byte[key.Length - 5];
            Array.Copy(key, data, data.Length);
            check = new byte[5];
            Array.Copy(key, data.Length, check, 0, 5);
            for (int i = 0; i < 5; i++)
            {
                check[i] ^= data[data.Length - 1 - i];
            }
        }

        public int F
        {
            get { return serialNumber; }
        }

        public bool V(byte[] data, byte[] signature)
        {
            return YF.V(hash, data, signature);
        }
    }
}
