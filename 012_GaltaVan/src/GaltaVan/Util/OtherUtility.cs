/*
 * Helpers for a Windows Forms program: they validate text box input into numbers, convert numbers
 * to and from strings with a fixed culture's signs and decimal separator, read and write
 * length-prefixed strings in binary streams, save and load objects as XML files, and build a
 * shared application data folder path. The text box helpers report bad input in a message box,
 * select the offending text and then throw ConversionException, so callers need to catch only that
 * one type and stop. The string conversion helpers instead swallow errors and return NaN, 0 or an
 * empty string.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace GaltaVan.Util
{
	/// <summary>
	/// Holds only static helpers; the public constructor sets no state.
	/// </summary>
	public class Tools
	{
		public Tools()
		{
		}


		/// <summary>
		/// Parses with the current culture and accepts the value only from Low to High inclusive. A
		/// parse failure and an out-of-range value both land in the same catch, so the user sees
		/// one range message either way: for Low 1, High 10 and the text "12", the message says the
		/// name must be a number between 1 and 10.
		/// </summary>
		public static double TextBoxToDouble(TextBox Text, double Low, double High, String Name)
		{
			double result = 0;

			try
			{
				result = Convert.ToDouble(Text.Text);
				if(result < Low || result > High)
					throw new System.ApplicationException();
			}

			catch
			{
				// Equal bounds mean only one value is allowed, so the message names that value
				// instead of a range.
				if (Low == High)
					MessageBox.Show(Name + " must be " + (Low).ToString() + ".", "");
				else
					MessageBox.Show(Name + " must be a number between " + (Low).ToString() + " and " + (High).ToString() + ".", "");

				// Selecting all text only when focus was actually taken lets the user type over
				// the bad entry at once.
				if (Text.Focus())
					Text.Select(0, Text.Text.Length);

				// A new ConversionException replaces whatever was caught, so callers never see the
				// format or overflow details.
				throw new ConversionException();
			}

			return result;
		}

		/// <summary>
		/// Rejects zero and negatives as well as unparsable text: 0.5 passes, 0 does not. The
		/// ConversionException thrown inside the try is caught by the same catch, which shows the
		/// message and throws a fresh one.
		/// </summary>
		public static double TextBoxToPositiveDouble(TextBox Text, string Name)
		{
			double result = 0;
			try
			{
				// verify that such a float can be constructed. 
				string txt=Text.Text.Trim();
				// A blank box or a lone dot is rejected before parsing; this check uses the
				// trimmed text, while the parse uses the text as typed.
				if(txt==@"."||txt=="") throw new ConversionException();
				result = Convert.ToDouble(Text.Text);
				if(result <= 0)
					throw new ConversionException();
			}
			catch
			{
				MessageBox.Show(Name + " must be a positive number.", "");
				if (Text.Focus())
					Text.Select(0, Text.Text.Length);
				throw new ConversionException();
			}
			return result;
		}


		/// <summary>
		/// Same flow as TextBoxToDouble but parses an Int32, so text with a fraction such as "2.5"
		/// fails in Convert and gets the integer range message.
		/// </summary>
		public static int TextBoxToInt(TextBox Text, int Low, int High, String Name)
		{
			int result = 0;

			try
			{
				result = Convert.ToInt32(Text.Text);
				if(result < Low || result > High)
					throw new System.ApplicationException();
			}

			catch
			{
				if (Low == High)
					MessageBox.Show(Name + " must be " + (Low).ToString() + ".", "");
				else
					MessageBox.Show(Name + " must be an integer between " + (Low).ToString() + " and " + (High).ToString() + ".", "");

				if (Text.Focus())
					Text.Select(0, Text.Text.Length);

				throw new ConversionException();
			}

			return result;
		}

		/// <summary>
		/// Int32 counterpart of TextBoxToPositiveDouble: "0" and "-3" are rejected, "7" returns 7.
		/// </summary>
		public static int TextBoxToPositiveInt(TextBox Text, string Name)
		{
			int result = 0;
			try
			{
				// verify that such a float can be constructed. 
				string txt=Text.Text.Trim();
				if(txt==@"."||txt=="") throw new ConversionException();
				result = Convert.ToInt32(Text.Text);
				if(result <= 0)
					throw new ConversionException();
			}
			catch
			{
				MessageBox.Show(Name + " must be a positive integer.", "");
				if (Text.Focus())
					Text.Select(0, Text.Text.Length);
				throw new ConversionException();
			}
			return result;
		}

		/// <summary>
		/// Accepts zero as well; only values below 0, blank text, a lone dot and unparsable text
		/// are rejected.
		/// </summary>
		public static int TextBoxToPosOrZeroInt(TextBox Text, string Name)
		{
			int result = 0;
			try
			{
				// verify that such a float can be constructed. 
				string txt=Text.Text.Trim();
				if(txt==@"."||txt=="") throw new ConversionException();
				result = Convert.ToInt32(Text.Text);
				if(result < 0)
					throw new ConversionException();
			}
			catch
			{
				MessageBox.Show(Name + " must be an integer greater than or equal to 0.", "");
				if (Text.Focus())
					Text.Select(0, Text.Text.Length);
				throw new ConversionException();
			}
			return result;
		}

		/// <summary>
		/// Parses into Int16, so text outside -32768 to 32767 fails with an overflow in
		/// Convert.ToInt16 and gets the same range message as a value outside Low and High.
		/// </summary>
		public static short TextBoxToShort(TextBox Text, short Low, short High, String Name)
		{
			//Throws an AppException if conversion fails.
			
			short result = 0;
			
			try
			{
				result = Convert.ToInt16(Text.Text);
				if(result < Low || result > High)
					throw new System.ApplicationException();
			}

			catch
			{
				if (Low == High)
					MessageBox.Show(Name + " must be " + (Low).ToString() + ".", "");
				else
					MessageBox.Show(Name + " must be an integer between " + (Low).ToString() + " and " + (High).ToString() + ".", "");

				if (Text.Focus())
					Text.Select(0, Text.Text.Length);

				throw new ConversionException();
			}

			return result;
		}


        /// <summary>
        /// The new NumberFormatInfo starts with invariant values and takes only the negative sign,
        /// positive sign and decimal separator from culture 1033, so text is read with these
        /// whatever the machine's culture is. Any failure returns NaN, which callers must test with
        /// double.IsNaN because NaN never equals itself.
        /// </summary>
        public static Double ConvertEnUSStrToDouble(String str)
        {
            //Converts a EnUS String representation of a double to a
            //double. In case of an error a NaN is returned

            //Sets up a formatter.
            System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.GetCultureInfo(1033);
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NegativeSign = cult.NumberFormat.NegativeSign;
            provider.PositiveSign = cult.NumberFormat.PositiveSign;
            provider.NumberDecimalSeparator = cult.NumberFormat.NumberDecimalSeparator;


            try
            {
                return Convert.ToDouble(str, provider);
            }
            catch
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// Only the sign symbols are copied, since an integer has no decimal separator. A return of
        /// 0 is ambiguous: it comes from the text "0" and equally from any text that fails to parse
        /// or overflows Int32.
        /// </summary>
        public static Int32 ConvertEnUSStrToInt32(String str)
        {
            //Converts a EnUS String representation of a Int32 to a
            //Int32. In case of an error a 0 is returned

            //Sets up a formatter.
            System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.GetCultureInfo(1033);
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NegativeSign = cult.NumberFormat.NegativeSign;
            provider.PositiveSign = cult.NumberFormat.PositiveSign;


            try
            {
                return Convert.ToInt32(str, provider);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Formats with the same partial fixed format, so the output uses its decimal separator
        /// whatever the current culture is; a failure yields an empty string.
        /// </summary>
        public static String ToEnUSString(Double value)
        {
            //Converts a Double number to a EnUS String representation of the number

            //Sets up a formatter.
            System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.GetCultureInfo(1033);
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NegativeSign = cult.NumberFormat.NegativeSign;
            provider.PositiveSign = cult.NumberFormat.PositiveSign;
            provider.NumberDecimalSeparator = cult.NumberFormat.NumberDecimalSeparator;


            try
            {
                return Convert.ToString(value, provider);
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Integer counterpart of the method above, copying only the sign symbols.
        /// </summary>
        public static String ToEnUSString(Int32 value)
        {
            //Converts a 32 bit integer number to a EnUS String representation of the number

            //Sets up a formatter.
            System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.GetCultureInfo(1033);
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NegativeSign = cult.NumberFormat.NegativeSign;
            provider.PositiveSign = cult.NumberFormat.PositiveSign;


            try
            {
                return Convert.ToString(value, provider);
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// Reads the text with the fixed format and writes it back with Convert.ToString, which
        /// uses the current culture: if the fixed separator is a dot and the current culture uses a
        /// comma, "1.5" becomes "1,5". Unparsable text gives an empty string.
        /// </summary>
        public static String ToCurrentCultureDoubleString(String str)
        {
            //Converts a EnUS String representation of a double to a
            //String representation for the current culture
            String retval;
            try
            {
                //Sets up a formatter.
                System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.GetCultureInfo(1033);
                System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                provider.NegativeSign = cult.NumberFormat.NegativeSign;
                provider.PositiveSign = cult.NumberFormat.PositiveSign;
                provider.NumberDecimalSeparator = cult.NumberFormat.NumberDecimalSeparator;
                double output = Convert.ToDouble(str, provider);
                retval = Convert.ToString(output);
            }
            catch
            {
                retval = "";
            }

            return retval;
        }
        /// <summary>
        /// Integer version: parses with the fixed sign symbols and formats with the current
        /// culture; the decimal separator set here plays no part in parsing an Int32.
        /// </summary>
        public static String ToCurrentCultureInt32String(String str)
        {
            //Converts a EnUS String representation of an Int32 to a
            //String representation for the current culture
            String retval;
            try
            {
                //Sets up a formatter.
                System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.GetCultureInfo(1033);
                System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                provider.NegativeSign = cult.NumberFormat.NegativeSign;
                provider.PositiveSign = cult.NumberFormat.PositiveSign;
                provider.NumberDecimalSeparator = cult.NumberFormat.NumberDecimalSeparator;
                int output = Convert.ToInt32(str, provider);
                retval = Convert.ToString(output);
            }
            catch
            {
                retval = "";
            }

            return retval;
        }
        /// <summary>
        /// The reverse direction: the string is parsed with the current culture and then formatted
        /// with the fixed format, so a value typed in local form can be stored in the fixed form.
        /// </summary>
        public static String ToEnUSDoubleString(String str)
        {
            //Converts a double to a EnUS String representation
            //String representation with EnUS culture
            String retval;
            try
            {
                //Sets up a formatter.
                double input = Convert.ToDouble(str);

                System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.GetCultureInfo(1033);
                System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                provider.NegativeSign = cult.NumberFormat.NegativeSign;
                provider.PositiveSign = cult.NumberFormat.PositiveSign;
                provider.NumberDecimalSeparator = cult.NumberFormat.NumberDecimalSeparator;

                retval = Convert.ToString(input, provider);
            }
            catch
            {
                retval = "";
            }

            return retval;
        }
        /// <summary>
        /// Integer reverse direction; as above, the decimal separator copied into the format has no
        /// effect on an Int32.
        /// </summary>
        public static String ToEnUSInt32String(String str)
        {
            //Converts an Int32 to a EnUS String representation
            //String representation with EnUS culture
            String retval;
            try
            {
                //Sets up a formatter.
                Int32 input = Convert.ToInt32(str);

                System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.GetCultureInfo(1033);
                System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                provider.NegativeSign = cult.NumberFormat.NegativeSign;
                provider.PositiveSign = cult.NumberFormat.PositiveSign;
                provider.NumberDecimalSeparator = cult.NumberFormat.NumberDecimalSeparator;

                retval = Convert.ToString(input, provider);
            }
            catch
            {
                retval = "";
            }

            return retval;
        }

        /// <summary>
        /// One length byte (255 itself as 0xFF and a UInt16, as ReadCString reads it) followed by
        /// each character through BinaryWriter.Write(char), so the bytes per character depend on
        /// the writer's encoding.
        /// </summary>
        public static bool WriteCString(BinaryWriter writer, String str)
        {
            try
            {
                // A null string makes str.Length throw, which the catch turns into a false return.
                int len = str.Length;
                //Character marker
                if (len > 255)
                    return false;

                // Lengths 0 to 254 fit in the single prefix byte; exactly 255 needs the 0xFF
                // escape so the reader does not take it for the one-byte form, and longer strings
                // were refused above. For example "abc" is written as the byte 3 followed by its
                // three characters.
                if (len < 255)
                    writer.Write((Byte)len);
                else
                {
                    writer.Write((Byte)255);
                    writer.Write((UInt16)len);
                }
                for (int i = 0; i < len; i++)
                    writer.Write(str[i]);
            }
            catch
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Reads a length with ReadCStringLength and then the characters. pos is 1 for one byte per
        /// character and 0 for two, so lenBytes = len + len * (1 - pos): a length of 3 needs 3
        /// bytes in the first mode and 6 in the second. Returns false if the stream ends early or a
        /// read throws, leaving str empty.
        /// </summary>
        public static bool ReadCString(BinaryReader reader, out String str)
        {
            str = "";
            try
            {
                int pos = 1;
                uint len = ReadCStringLength( reader );
                // The (uint)-1 marker, sent as 0xFF followed by the UInt16 0xFFFE, switches to two
                // bytes per character and the real length follows it; a second marker in a row
                // ends the read with true and an empty string.
                if( len == unchecked((uint)-1) )
                {
                    pos = 1 - pos;
                    len = ReadCStringLength( reader );
                    if( len == unchecked((uint)-1) )
                        return true;
                }
                uint lenBytes = len;
                lenBytes = (uint)(lenBytes + lenBytes * (1 - pos));

                if (len != 0U)
                {
                    Byte[] bytes = reader.ReadBytes((int)lenBytes);
                    if (bytes.Length != lenBytes)
                        return false;
                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                    // In the two-byte form the low byte comes first, so the bytes 0x41 and 0x00
                    // give the character with code 65.
                    if (pos != 0)
                        for (int i = 0; i < len; i++)
                            strBuilder.Append((Char)bytes[i]);
                    else
                        for (int i = 0; i < len; i++)
                            strBuilder.Append((Char)(bytes[i * 2] + bytes[i * 2 + 1] * 256));
                    str = strBuilder.ToString();
                }
            }
            catch
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Decodes the length prefix: a byte below 255 is the length itself; after a 0xFF byte a
        /// UInt16 follows, where 0xFFFE comes back as the (uint)-1 marker, 0xFFFF means a UInt32
        /// length follows, and any other value is the length. So 0xFF 0x0A 0x00 yields 10, since
        /// BinaryReader reads a UInt16 little-endian.
        /// </summary>
        private static uint ReadCStringLength(BinaryReader reader)
        {
            Byte lenByte = reader.ReadByte();
            if (lenByte < 255)
                return (uint)lenByte;
            UInt16 lenUInt16 = reader.ReadUInt16();
            if (lenUInt16 == 0xFFfe)
                return unchecked((uint)-1);
            if (lenUInt16 == 0xFFff)
            {
                return reader.ReadUInt32();
            }
            return lenUInt16;
        }

        /// <summary>
        /// Writes the object as XML, replacing any existing file. A null or empty RootName keeps
        /// the serializer's default root element; otherwise the root element takes that name, and
        /// DeserializeObject must be given the same name to read the file back. Errors are shown in
        /// a message box and reported as false instead of being thrown.
        /// </summary>
        public static bool SerializeObject(Object ObjectToSave, String FileName, String RootName, System.Type Type)
        {
            try
            {
                XmlSerializer xs;
                if (RootName == null || RootName == "")
                {
                    xs = new XmlSerializer(Type);
                }
                else
                {
                    XmlRootAttribute root = new XmlRootAttribute(RootName);
                    xs = new XmlSerializer(Type, root);
                }
                // false for the append argument truncates an existing file before writing.
                TextWriter writer = new StreamWriter(FileName, false);
                xs.Serialize(writer, ObjectToSave);
                writer.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("Unable to save file {0}.\nMessage: {1}", FileName, e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirror of SerializeObject: RootName must match the one used when saving. On any failure
        /// the user sees a message box and the method returns null, so callers must check for null
        /// before casting the result to Type.
        /// </summary>
        public static object DeserializeObject(String FileName, String RootName, System.Type Type)
        {
            object output;
            try
            {
                XmlSerializer xs;
                if (RootName == null || RootName == "")
                {
                    xs = new XmlSerializer(Type);
                }
                else
                {
                    XmlRootAttribute root = new XmlRootAttribute(RootName);
                    xs = new XmlSerializer(Type, root);
                }
                TextReader reader = new StreamReader(FileName);
                output = xs.Deserialize(reader);
                reader.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("Unable to open file {0}.\nMessage: {1}", FileName, e.Message));
                return null;
            }
            return output;
        }

        /// <summary>
        /// Returns the common application data folder with a fixed two-level subfolder appended;
        /// the result always ends in a backslash.
        /// </summary>
        public static String GetCommonFolder()
        {
            String slash = "";
            String CommonFolder;
            CommonFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            // A separator is added only when the base path is non-empty and has no trailing slash
            // or backslash, so no separator is doubled; an empty base gives just the relative
            // subfolder path.
            if (CommonFolder != "" && !CommonFolder.EndsWith(@"\") && !CommonFolder.EndsWith(@"/"))
                slash = "\\";
            CommonFolder = CommonFolder + slash + "Northwind Labs\\ITCRun\\";
            return CommonFolder;
        }
    }

    /// <summary>
    /// Thrown by the text box helpers after the user has already been shown a message, so code that
    /// catches it has nothing further to report.
    /// </summary>
    public class ConversionException : System.ApplicationException
    {
        public ConversionException()
        {
        }
    }
}
