/* Stand-in for coredll.dll's SetFileAttributes: this machine's file systems keep no FAT attributes
 * (hidden, read-only, ...), so the call succeeds for a file that exists and fails like the device's
 * for one that does not. The device path's backslashes are taken as folder separators. */
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

int SetFileAttributes(const char *fileName, unsigned int attributes)
{
    struct stat st;
    char *path = strdup(fileName);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    int exists = stat(path, &st) == 0;
    free(path);
    (void)attributes;
    return exists;
}
