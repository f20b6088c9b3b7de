/*
 * Delegate that takes no arguments and returns a Stream.
 */
using System.IO;

namespace A {
    internal delegate Stream StreamFactory();
}
