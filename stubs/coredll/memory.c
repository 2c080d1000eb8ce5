/* Stand-in for coredll.dll's GlobalMemoryStatus: the memory figures of this machine (sysinfo),
 * in the 32-bit fields of the device's MEMORYSTATUS; sizes past 4 GiB are cut to 4 GiB - 1. */
#include <stddef.h>
#include <stdint.h>
#include <sys/sysinfo.h>

typedef struct { uint32_t dwLength, dwMemoryLoad, dwTotalPhys, dwAvailPhys,
                 dwTotalPageFile, dwAvailPageFile, dwTotalVirtual, dwAvailVirtual; } MEMORYSTATUS;

static uint32_t cut(uint64_t b) { return b > UINT32_MAX ? UINT32_MAX : (uint32_t)b; }

void GlobalMemoryStatus(MEMORYSTATUS *s)
{
    struct sysinfo i;
    if (s == NULL || sysinfo(&i) != 0)
        return;
    uint64_t total = (uint64_t)i.totalram * i.mem_unit, avail = (uint64_t)(i.freeram + i.bufferram) * i.mem_unit;
    s->dwLength = sizeof(MEMORYSTATUS);
    s->dwMemoryLoad = total ? (uint32_t)(100 * (total - avail) / total) : 0;
    s->dwTotalPhys = cut(total);
    s->dwAvailPhys = cut(avail);
    s->dwTotalPageFile = cut((uint64_t)i.totalswap * i.mem_unit);
    s->dwAvailPageFile = cut((uint64_t)i.freeswap * i.mem_unit);
    s->dwTotalVirtual = cut(total);
    s->dwAvailVirtual = cut(avail);
}
