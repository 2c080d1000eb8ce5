/* Stand-in for inpout32.dll, the parallel-port driver of the PC through which 011's LedPC drives
 * the LEDs (data port 0x378, control port 0x37A). It keeps the last byte written to each port
 * address, as the port latches would; Inp32 reads it back. */
#include <stdint.h>

static uint8_t ports[0x10000];

void Out32(int address, int value)
{
    ports[address & 0xFFFF] = (uint8_t)value;
}

int Inp32(int address)
{
    return ports[address & 0xFFFF];
}
