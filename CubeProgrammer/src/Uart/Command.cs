/*
 * Public command set whose members take their byte values from the internal UartCommand enum, so
 * code outside the assembly can name these commands while each numeric code stays defined in one
 * place.
 */
namespace CubeProgrammer.Uart
{
    /// <summary>
    /// Casting a Command to UartCommand or byte yields the same code, for example Go gives 0x21.
    /// </summary>
    public enum Command:byte
    {
        Request      = UartCommand.Request,
        Get          = UartCommand.Get,

        GetVersionAndReadProtectionStatus= UartCommand.GetVersionAndReadProtectionStatus,
        GetID        = UartCommand.GetID,
        ReadMemory   = UartCommand.ReadMemory,
        Go           = UartCommand.Go,

        WriteMemory  = UartCommand.WriteMemory,
        ExtendedWriteMemory = UartCommand.ExtendedWriteMemory,
        Erase        = UartCommand.Erase,
        ExtendedErase= UartCommand.ExtendedErase,

        WriteProtect = UartCommand.WriteProtect,
        WriteUnprotect  =  UartCommand.WriteUnprotect,
        ReadoutProtect  =  UartCommand.ReadoutProtect,
        ReadoutUnprotect =     UartCommand.ReadoutUnprotect
    }
}
