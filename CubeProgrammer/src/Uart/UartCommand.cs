/*
 * Single-byte command codes from which the public Command enum takes its values.
 */
namespace CubeProgrammer.Uart
{
    internal enum UartCommand:byte
    {
        /// <summary>
        /// Request is 0x7F while Get is zero, so a default UartCommand value equals Get.
        /// </summary>
        Request      = 0x7F,        
        Get          = 0x0,
        GetVersionAndReadProtectionStatus = 0x01,
        GetID        = 0x02,
        ReadMemory   = 0x11,
        Go           = 0x21,    
        WriteMemory  = 0x31,
        ExtendedWriteMemory = 0x32,
        Erase        = 0x43,
        ExtendedErase= 0x44,       
        WriteProtect = 0x63,
        WriteUnprotect =  0x73,
        ReadoutProtect =  0x82,
        ReadoutUnprotect =0x92
    }
}
