/*
 * Callback that writes its output through the BinaryWriter it is given.
 */
using System.IO;

namespace A {
    internal delegate void BinaryWriterCallback(BinaryWriter stream);
}
