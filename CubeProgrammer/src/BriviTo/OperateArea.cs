/*
 * Byte-sized codes selecting which memory area an operation acts on.
 */
namespace CubeProgrammer.BriviTo
{
    enum OperateArea : byte
    {
        EXT_FLASH_AREA = 0,
        EXT_MCU_AREA = 1,
        EXT_SD_AREA = 2,
        INT_MCU_AREA = 3,
    }
}
