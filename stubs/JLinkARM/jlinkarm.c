/* Stand-in for the J-Link DLL (JLinkARM.dll): the probe and its library can't be had here. It
   exports the functions that JLinkProgrammer calls over an in-memory target: a flash of 128 KiB at
   0x08000000 and the 128-byte option-byte page at 0x1FFF0E80, both erased to 0xFF, and 32 KiB of
   RAM at 0x20000000. */
#include <stdint.h>
#include <string.h>

#define FLASH_BASE 0x08000000u
#define FLASH_SIZE 0x20000u
#define OB_BASE 0x1FFF0E80u
#define OB_SIZE 0x80u
#define RAM_BASE 0x20000000u
#define RAM_SIZE 0x8000u

static uint8_t flash[FLASH_SIZE], ob[OB_SIZE], ram[RAM_SIZE];
static int powered, opened, connected, go_count;
static uint32_t pc;

static uint8_t *locate(uint32_t addr, uint32_t size)
{
    if (addr >= FLASH_BASE && (uint64_t)addr + size <= (uint64_t)FLASH_BASE + FLASH_SIZE)
        return flash + (addr - FLASH_BASE);
    if (addr >= OB_BASE && (uint64_t)addr + size <= (uint64_t)OB_BASE + OB_SIZE)
        return ob + (addr - OB_BASE);
    if (addr >= RAM_BASE && (uint64_t)addr + size <= (uint64_t)RAM_BASE + RAM_SIZE)
        return ram + (addr - RAM_BASE);
    return 0;
}

uint32_t JLINKARM_GetDLLVersion(void) { return 10000; }

const char *JLINKARM_Open(void)
{
    if (!powered) {
        memset(flash, 0xFF, sizeof flash);
        memset(ob, 0xFF, sizeof ob);
        powered = 1;
    }
    opened = 1;
    return 0;
}

void JLINKARM_Close(void) { opened = connected = 0; }

int JLINKARM_ExecCommand(const char *command, char *error, int size)
{
    (void)command;
    if (error && size > 0)
        error[0] = 0;
    return 0;
}

int JLINKARM_TIF_Select(int interface) { return interface >= 0 && interface <= 4 ? 0 : 1; }

void JLINKARM_SetSpeed(uint32_t speed) { (void)speed; }

int JLINKARM_Connect(void)
{
    connected = opened;
    return connected ? 0 : -1;
}

char JLINKARM_IsConnected(void) { return (char)connected; }

int JLINKARM_ReadMem(uint32_t addr, uint32_t size, void *data)
{
    uint8_t *p = locate(addr, size);
    if (!connected || !p)
        return -1;
    memcpy(data, p, size);
    return 0;
}

int JLINKARM_WriteMem(uint32_t addr, uint32_t size, const void *data)
{
    uint8_t *p = locate(addr, size);
    if (!connected || !p)
        return -1;
    memcpy(p, data, size);
    return (int)size;
}

int JLINK_EraseChip(void)
{
    if (!connected)
        return -1;
    memset(flash, 0xFF, sizeof flash);
    return 0;
}

/* Register 15 is the program counter; the other registers are taken and kept nowhere. */
char JLINKARM_WriteReg(int index, uint32_t data)
{
    if (!connected)
        return 1;
    if (index == 15)
        pc = data;
    return 0;
}

void JLINKARM_Go(void)
{
    if (connected)
        go_count++;
}

/* Not a J-Link function: lets a test see how many times the target was started. */
int JLINKSTUB_GoCount(void) { return go_count; }

/* Not a J-Link function: lets a test see where the target resumes. */
uint32_t JLINKSTUB_PC(void) { return pc; }
