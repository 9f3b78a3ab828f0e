/*
 * Supply switch codes numbered implicitly from zero, so each ON code is even and its OFF code odd.
 */
namespace CubeProgrammer.BriviTo
{
    public enum VccType : byte
    {
        VCC_3V3_ON = 0x00,
        VCC_3V3_OFF,

        VCC_5V_ON,
        VCC_5V_OFF,

        TVCC_DISCHARGE_ON,
        TVCC_DISCHARGE_OFF
    }
}
