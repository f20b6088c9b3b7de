/*
 * Wraps a float and converts between a float and its IEEE 754 bit pattern held in an int, whatever
 * byte order BitConverter uses. The first conversion calls checkEndian, which sets static flags
 * shared by both conversion methods. After that, results are byte-swapped when BitConverter reads
 * 1.0f as the reversed pattern.
 */
using System;

namespace GaltaVan.Util {
  public class CFloat {
    private const int INTBITS_1 = 1065353216; //0x3F800000;
    /// <summary>
    /// Set after the first detection, so checkEndian runs only once.
    /// </summary>
    private static bool knowEndian = false;
    private static bool isEndianFlipped = false;

    float val;

    public CFloat(float val) {
      this.val = val;
    }

    public float floatValue() {
      return val;
    }

    /// <summary>
    /// Swaps the four bytes, so 0x3F800000 becomes 0x0000803F; the masks clear the bits that an
    /// arithmetic right shift copies from the sign bit.
    /// </summary>
    private static int reverseBytes(int intBits) {
      return (((intBits >> 24) & 0x000000FF) |
        ((intBits >> 8) & 0x0000FF00) |
        ((intBits << 8) & 0x00FF0000) |
        ((intBits << 24)));
    }

    // Checks if this processor uses 'normal' or 'reverse' byte order.
    private static void checkEndian() {
      byte[] floatVal = BitConverter.GetBytes((float)1.0);
      int intBits = BitConverter.ToInt32(floatVal, 0);

      // Compares the bits BitConverter produces for 1.0f with the known pattern and with its
      // byte-swapped form.
      if (intBits == INTBITS_1) {
        isEndianFlipped = false;
      } else if (reverseBytes(INTBITS_1) == intBits) {
        isEndianFlipped = true;
      } else {
        // Check if the least significant byte equal to zero. If it
        // is, then it is probably little-endian
        isEndianFlipped = !((intBits & 0x000000FF) == 0);
        knowEndian = true;
        Console.WriteLine("The BitConverter is neither big, nor little, endian?");
      }
      knowEndian = true;
    }

    public static int floatToIntBits(float floatValue) {
      if (!knowEndian) {
        checkEndian();
      }

      byte[] floatVal = BitConverter.GetBytes(floatValue);
      int intBits = BitConverter.ToInt32(floatVal, 0);
      if (isEndianFlipped) {
        return reverseBytes(intBits);
      } else {

        return intBits;
      }
    }

    public static float intBitsToFloat(int intBits) {
      if (!knowEndian) {
        checkEndian();
      }

      if (isEndianFlipped) { // if big endian, reverse bytes
        intBits = reverseBytes(intBits);
      }

     byte[] floatVal = BitConverter.GetBytes(intBits);
     return BitConverter.ToSingle(floatVal, 0);
    }

    public override int GetHashCode() {
      return val.GetHashCode();
    }

    public override bool Equals(object obj) {
      if (!(obj is CFloat))
        return false;

      CFloat that = (CFloat)obj;
      return this.val == that.val;
    }

    public override String ToString() {
      return val.ToString();
    }

  }
}
