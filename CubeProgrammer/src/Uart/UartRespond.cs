/*
 * Reply byte codes, acknowledge and negative acknowledge, that Respond reuses as its values.
 */
namespace CubeProgrammer.Uart
{
    internal enum UartRespond:byte
    {
        ACK = 0x79,       
        NACK= 0x1F
    }
}
