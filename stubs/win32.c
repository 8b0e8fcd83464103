/* Stand-in for the Windows calls that MainForm declares, built into stubs/bin/libUser32.DLL.so.
   Kernel32: CreateFileMapping and MapViewOfFile share memory for real, through a POSIX shared-memory
   object of the mapping's name. User32: the system cursor belongs to the device, so SetSystemCursor
   and SystemParametersInfo only say on stderr what they would have done. */
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

/* The handle is the descriptor plus one, so that descriptor 0 is not taken for NULL. */
void *CreateFileMapping(void *file, unsigned attributes, unsigned protect,
                        unsigned sizeHigh, unsigned sizeLow, const char *name)
{
    char path[256];
    snprintf(path, sizeof path, "/%s", name);
    int fd = shm_open(path, O_CREAT | O_RDWR, 0600);
    if (fd < 0 || ftruncate(fd, sizeLow) != 0)
        return NULL;
    return (void *)(intptr_t)(fd + 1);
}

void *MapViewOfFile(void *mapping, unsigned access, unsigned offsetHigh,
                    unsigned offsetLow, unsigned bytesToMap)
{
    int fd = (int)(intptr_t)mapping - 1;
    size_t size = bytesToMap;
    struct stat st;
    if (size == 0)
    {
        if (fstat(fd, &st) != 0)
            return NULL;
        size = st.st_size - offsetLow;
    }
    void *view = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_SHARED, fd, offsetLow);
    return view == MAP_FAILED ? NULL : view;
}

/* The handle of a cursor is a copy of its file's path. */
void *LoadCursorFromFile(const char *fileName)
{
    return access(fileName, R_OK) == 0 ? strdup(fileName) : NULL;
}

int SetSystemCursor(void *cursor, unsigned id)
{
    fprintf(stderr, "SetSystemCursor: cursor %u set from %s\n", id, cursor ? (char *)cursor : "(none)");
    return 1;
}

int SystemParametersInfo(unsigned action, unsigned param, void *pvParam, unsigned winIni)
{
    fprintf(stderr, "SystemParametersInfo: action 0x%x, system cursors reloaded\n", action);
    return 1;
}
