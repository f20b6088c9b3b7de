/*
 * Factory delegate turning a pipe argument and an int pid into a connection.
 */
using System.IO.Pipes;

namespace A {
    internal delegate YL ConnectionFactory(DP pipe, int pid);
}
