/* Stand-in for the dial-up (RAS) API of coredll.dll, the Windows CE system library: the phone-book
 * entries, the device list (the modem on COM1), dialling, connection status and hang-up per
 * connection handle, and the PPP server parameters of RasIOControl. It keeps each entry and each
 * connection as the OS would; the line is this machine's loopback network, so a dialled
 * connection is up at once. Structures are the byte images 015's classes lay out. */
#include <stdint.h>
#include <string.h>

typedef uint16_t WCHAR;

typedef struct {
    uint32_t dwSize, dwfOptions, dwCountryID, dwCountryCode;
    WCHAR szAreaCode[11], szLocalPhoneNumber[129];
    uint32_t dwAlternateOffset, dwFrameSize, dwfNetProtocols, dwFramingProtocol;
    WCHAR szScript[260], szAutodialDll[260], szAutodialFunc[260], szDeviceType[17], szDeviceName[129];
    WCHAR szX25PadType[33], szX25Address[201], szX25Facilities[201], szX25UserData[201];
    uint32_t dwChannels, dwReserved1, dwReserved2, dwCustomAuthKey;
    uint32_t ipaddr, ipaddrDns, ipaddrDnsAlt, ipaddrWins, ipaddrWinsAlt;
} RASENTRY;

typedef struct {
    uint32_t dwSize;
    WCHAR szEntryName[21], szPhoneNumber[129], szCallbackNumber[49], szUserName[257], szPassword[257], szDomain[16];
    uint8_t dummy[2];
} RASDIALPARAMS;

typedef struct { uint32_t dwSize, rasconnstate, dwError; WCHAR szDeviceType[17], szDeviceName[129]; } RASCONNSTATUS;
typedef struct { uint32_t dwSize; WCHAR szDeviceType[17], szDeviceName[129]; } RASDEVINFO;
typedef struct { int32_t bEnable; uint32_t bmFlags; int32_t bUseDhcpAddresses; uint32_t dwStaticIpAddrStart,
                 dwStaticIpAddrCount, bmAuthenticationMethods, dwNumLines; } RASCNTL_SERVERSTATUS;

enum { ERROR_INVALID_HANDLE = 6, ERROR_NOT_ENOUGH_MEMORY = 8, ERROR_INVALID_PARAMETER = 87, ERROR_INVALID_NAME = 123,
       ERROR_ALREADY_EXISTS = 183, ERROR_BUFFER_TOO_SMALL = 603, ERROR_DEVICE_DOES_NOT_EXIST = 608,
       ERROR_CANNOT_FIND_PHONEBOOK_ENTRY = 623, ERROR_INVALID_SIZE = 632, RASCS_Connected = 0x2000 };
enum { SERVER_GET_STATUS = 8, SERVER_ENABLE, SERVER_DISABLE, SERVER_GET_PARAMETERS, SERVER_SET_PARAMETERS };

#define SLOTS 8
static struct { int used; char name[21]; RASENTRY entry; } entries[SLOTS];
static struct { int used; RASCONNSTATUS status; } connections[SLOTS];
static RASCNTL_SERVERSTATUS server;

static void put(WCHAR *to, const char *from, int n) { int i; for (i = 0; i < n - 1 && from[i]; i++) to[i] = (uint8_t)from[i]; to[i] = 0; }
static void get(char *to, const WCHAR *from, int n) { int i; for (i = 0; i < n - 1 && from[i]; i++) to[i] = from[i] < 128 ? from[i] : '?'; to[i] = 0; }

static int find_entry(const char *name)
{
    for (int i = 0; i < SLOTS; i++)
        if (entries[i].used && strcmp(entries[i].name, name) == 0)
            return i;
    return -1;
}

uint32_t RasValidateEntryName(const char *phonebook, const char *name)
{
    if (name == NULL || name[0] == 0 || strlen(name) > 20)
        return ERROR_INVALID_NAME;
    return find_entry(name) < 0 ? 0 : ERROR_ALREADY_EXISTS;
}

uint32_t RasEnumDevices(RASDEVINFO *devices, int32_t *size, int32_t *count)
{
    *count = 1;
    if (devices == NULL || *size < (int32_t)sizeof(RASDEVINFO)) {
        *size = sizeof(RASDEVINFO);
        return ERROR_BUFFER_TOO_SMALL;
    }
    *size = sizeof(RASDEVINFO);
    devices->dwSize = sizeof(RASDEVINFO);
    put(devices->szDeviceType, "modem", 17);
    put(devices->szDeviceName, "Hayes Compatible on COM1:", 129);
    return 0;
}

/* An empty name asks for the default properties of a new entry. */
uint32_t RasGetEntryProperties(const char *phonebook, const char *name, RASENTRY *entry, uint32_t *entrySize,
                               void *devInfo, uint32_t *devInfoSize)
{
    int i = (name == NULL || name[0] == 0) ? -1 : find_entry(name);
    if (i < 0 && name != NULL && name[0] != 0)
        return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
    if (entry == NULL || *entrySize < sizeof(RASENTRY)) {
        *entrySize = sizeof(RASENTRY);
        return ERROR_BUFFER_TOO_SMALL;
    }
    if (i < 0) {
        memset(entry, 0, sizeof(RASENTRY));
        entry->dwSize = sizeof(RASENTRY);
    }
    else
        *entry = entries[i].entry;
    *entrySize = sizeof(RASENTRY);
    *devInfoSize = 0;
    return 0;
}

uint32_t RasSetEntryProperties(const char *phonebook, const char *name, const RASENTRY *entry, uint32_t entrySize,
                               const void *devInfo, uint32_t *devInfoSize)
{
    if (RasValidateEntryName(phonebook, name) == ERROR_INVALID_NAME)
        return ERROR_INVALID_NAME;
    if (entry == NULL || entrySize < sizeof(RASENTRY) || entry->dwSize != sizeof(RASENTRY))
        return ERROR_INVALID_SIZE;
    int i = find_entry(name);
    for (int j = 0; i < 0 && j < SLOTS; j++)
        if (!entries[j].used)
            i = j;
    if (i < 0)
        return ERROR_NOT_ENOUGH_MEMORY;
    entries[i].used = 1;
    strcpy(entries[i].name, name);
    entries[i].entry = *entry;
    *devInfoSize = 0;
    return 0;
}

uint32_t RasDeleteEntry(const char *phonebook, const char *name)
{
    int i = name == NULL ? -1 : find_entry(name);
    if (i < 0)
        return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
    entries[i].used = 0;
    return 0;
}

uint32_t RasGetEntryDialParams(const char *phonebook, RASDIALPARAMS *params, uint32_t *hasPassword)
{
    char name[21];
    if (params == NULL || params->dwSize != sizeof(RASDIALPARAMS))
        return ERROR_INVALID_SIZE;
    get(name, params->szEntryName, 21);
    if (find_entry(name) < 0)
        return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
    *hasPassword = 0;
    return 0;
}

/* Synchronous dial (no notifier): returns when the connection is up, with its handle. */
uint32_t RasDial(void *extensions, const char *phonebook, const RASDIALPARAMS *params, uint32_t notifierType,
                 void *notifier, int32_t *connection)
{
    char name[21];
    if (params == NULL || params->dwSize != sizeof(RASDIALPARAMS))
        return ERROR_INVALID_SIZE;
    get(name, params->szEntryName, 21);
    int i = find_entry(name);
    if (i < 0)
        return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
    if (entries[i].entry.szDeviceName[0] == 0)
        return ERROR_DEVICE_DOES_NOT_EXIST;
    for (int c = 0; c < SLOTS; c++) {
        if (!connections[c].used) {
            connections[c].used = 1;
            connections[c].status.dwSize = sizeof(RASCONNSTATUS);
            connections[c].status.rasconnstate = RASCS_Connected;
            connections[c].status.dwError = 0;
            memcpy(connections[c].status.szDeviceType, entries[i].entry.szDeviceType, sizeof(connections[c].status.szDeviceType));
            memcpy(connections[c].status.szDeviceName, entries[i].entry.szDeviceName, sizeof(connections[c].status.szDeviceName));
            *connection = c + 1;
            return 0;
        }
    }
    return ERROR_NOT_ENOUGH_MEMORY;
}

uint32_t RasGetConnectStatus(int32_t connection, RASCONNSTATUS *status)
{
    if (connection < 1 || connection > SLOTS || !connections[connection - 1].used)
        return ERROR_INVALID_HANDLE;
    if (status == NULL || status->dwSize != sizeof(RASCONNSTATUS))
        return ERROR_INVALID_SIZE;
    *status = connections[connection - 1].status;
    return 0;
}

uint32_t RasHangUp(int32_t connection)
{
    if (connection < 1 || connection > SLOTS || !connections[connection - 1].used)
        return ERROR_INVALID_HANDLE;
    connections[connection - 1].used = 0;
    return 0;
}

/* The PPP server (dial-in) controls: status, parameters, enable and disable. */
uint32_t RasIOControl(int32_t connection, int32_t code, RASCNTL_SERVERSTATUS *in, int32_t inSize,
                      RASCNTL_SERVERSTATUS *out, int32_t outSize, int32_t *outActual)
{
    switch (code) {
    case SERVER_GET_STATUS:
    case SERVER_GET_PARAMETERS:
        if (out == NULL || outSize < (int32_t)sizeof(server))
            return ERROR_BUFFER_TOO_SMALL;
        *out = server;
        *outActual = sizeof(server);
        return 0;
    case SERVER_SET_PARAMETERS:
        if (in == NULL || inSize < (int32_t)sizeof(server))
            return ERROR_INVALID_PARAMETER;
        server = *in;
        return 0;
    case SERVER_ENABLE:
    case SERVER_DISABLE:
        server.bEnable = code == SERVER_ENABLE;
        return 0;
    }
    return ERROR_INVALID_PARAMETER;
}
