/*
 * Writes strings as null-terminated UTF-16 little-endian bytes.
 */
using System;
using System.Text;
using System.IO;

namespace A
{
    static class BinaryWriterExtensions
    {
        public static void WriteNullTerminatedUnicode(this BinaryWriter writer, string text)
        {
            if (writer == null) throw new ArgumentNullException("this");
            // A null text concatenates as empty, so only the two-byte terminator is written.
            writer.Write(Encoding.Unicode.GetBytes(text + "\0"));
        }
    }
}
