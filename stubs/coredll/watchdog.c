/* Stand-in for the watchdog driver WDD1: of the device, reached through coredll.dll's
 * CreateFile, DeviceIoControl and CloseHandle. It keeps the state of each task handle
 * (timeout, running, last trigger) as the driver would; nothing resets this machine. */
#include <stdint.h>
#include <string.h>
#include <stdlib.h>
#include <time.h>

typedef struct { int timeout; int running; time_t triggered; } watchdog_task;

enum { WD_START = 0, WD_STOP = 1, WD_TRIGGER = 2, WD_DELETE = 3 };

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                 uint32_t creation, uint32_t flags, void *template_file)
{
    if (name == NULL || strcmp(name, "WDD1:") != 0)
        return (void *)(intptr_t)-1;
    return calloc(1, sizeof(watchdog_task));
}

int CloseHandle(void *handle)
{
    free(handle);
    return 1;
}

int DeviceIoControl(void *handle, uint32_t code, void *in, uint32_t in_size, void *out,
                    uint32_t out_size, uint32_t *returned, void *overlapped)
{
    watchdog_task *task = handle;
    if (task == NULL || task == (void *)(intptr_t)-1)
        return 0;
    switch (code) {
    case WD_START:
        if (in == NULL || in_size < 4)
            return 0;
        memcpy(&task->timeout, in, 4);
        task->running = 1;
        task->triggered = time(NULL);
        return 1;
    case WD_STOP:
    case WD_DELETE:
        task->running = 0;
        return 1;
    case WD_TRIGGER:
        task->triggered = time(NULL);
        return 1;
    }
    return 0;
}
