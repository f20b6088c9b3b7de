/*
 * Three consecutive agent message codes, 1950 to 1952, for connect, disconnect and data.
 */
namespace A
{
    internal enum AgentNativeMessage
    {
        Connect = 1950,
        Disconnect = 1951,
        Data = 1952
    }
}
