/*
 * Internal mirror of UartRespond, taking its ACK and NACK byte values from it.
 */
namespace CubeProgrammer.Uart
{
    internal enum Respond:byte
    {
        ACK =  UartRespond.ACK,
        NACK =   UartRespond.NACK,
    }
}
