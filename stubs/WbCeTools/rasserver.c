/* Stand-in for the dial-in (PPP) server calls of WbCeTools.dll, the device's helper library:
 * it keeps whether the server runs, on which device, and the users it accepts. */
#include <string.h>

#define USERS 16
static int running;
static char device[130];
static struct { char name[257], password[257]; } users[USERS];

void WBRasServerStart(const char *deviceName, const char *deviceType)
{
    strncpy(device, deviceName, sizeof(device) - 1);
    running = 1;
}

void WBRasServerStop(const char *deviceName, const char *deviceType)
{
    if (strcmp(device, deviceName) == 0)
        running = 0;
}

void WBRasAddUser(const char *user, const char *password)
{
    int i, free = -1;
    for (i = 0; i < USERS && strcmp(users[i].name, user) != 0; i++)
        if (free < 0 && users[i].name[0] == 0)
            free = i;
    if (i == USERS)
        i = free;
    if (i < 0 || user[0] == 0)
        return;
    strncpy(users[i].name, user, sizeof(users[i].name) - 1);
    strncpy(users[i].password, password, sizeof(users[i].password) - 1);
}
