/*
 * Byte codes for target reset, debug and run or halt states, numbered zero to six.
 */
namespace CubeProgrammer.BriviTo
{
    public enum TARGET_RESET_STATE : byte
    {
        RESET_HOLD = 0x00,
        RESET_PROGRAM = 0x01,
        RESET_RUN = 0x02,

        NO_DEBUG = 0x03,
        DEBUG = 0x04,

        HALT = 0x05,
        RUN = 0x06
    }
}
