/*
 * Stand-in for the device and its maker's native updater library "DeviceUpgrade". It is not the
 * maker's code: it exports the functions that src/Utility/DeviceInterface.cs imports, with the
 * same signatures (Cdecl), and simulates one device set by the environment:
 *   DEVICE_STUB_ID        "VVVV:PPPP", the hex USB IDs the device presents (unset: nothing is
 *                         plugged in)
 *   DEVICE_STUB_FWVER     the firmware version it reports
 *   DEVICE_STUB_NEWFWVER  the version it reports after a successful upgrade (unset: it keeps
 *                         its own)
 * Linux:   gcc -shared -fPIC -o libDeviceUpgrade.so DeviceUpgrade.c
 * Windows: cl /LD DeviceUpgrade.c /Fe:DeviceUpgrade.dll, put beside the exe.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALL __cdecl
#else
#define EXPORT
#define CALL
#endif

/* The values of Result in src/Utility/Enum.cs. */
#define RESULT_SUCCESS 2
#define RESULT_FAIL 3
#define RESULT_NOT_SUPPORT 4
#define RESULT_NO_DEVICE 5

/* The values of UpdateType in src/Utility/Enum.cs. */
#define UPDATE_TYPE_110E 0
#define UPDATE_TYPE_FLASH 1

typedef void (CALL *progress_callback)(int percent);

static progress_callback progress;
static char new_fw_ver[64];

/* Whether the device is plugged in with these IDs. */
static int is_device(unsigned int vid, unsigned int pid)
{
    unsigned int dev_vid, dev_pid;
    const char *id = getenv("DEVICE_STUB_ID");
    return id != NULL && sscanf(id, "%x:%x", &dev_vid, &dev_pid) == 2 && vid == dev_vid && pid == dev_pid;
}

static int hex_digit(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    return -1;
}

/* Whether the line, without its line end, is one Intel HEX record with a right checksum. */
static int is_hex_record(const char *line, size_t len)
{
    size_t i;
    unsigned int sum = 0;
    int count = -1;
    if (len < 11 || line[0] != ':' || (len - 1) % 2 != 0) return 0;
    for (i = 1; i < len; i += 2) {
        int hi = hex_digit(line[i]), lo = hex_digit(line[i + 1]);
        if (hi < 0 || lo < 0) return 0;
        if (count < 0) count = hi * 16 + lo;
        sum += (unsigned int)(hi * 16 + lo);
    }
    return len == 11 + 2 * (size_t)count && (sum & 0xFF) == 0 && hex_digit(line[7]) == 0 && hex_digit(line[8]) <= 5;
}

/* Reads the next line into buf without its line end; returns its length, or -1 at the end of the
   file or for a line too long to be a record. */
static long read_line(FILE *file, char *buf, size_t size)
{
    size_t len;
    if (fgets(buf, (int)size, file) == NULL) return -1;
    len = strlen(buf);
    if (len > 0 && buf[len - 1] != '\n' && !feof(file)) return -1;
    while (len > 0 && (buf[len - 1] == '\n' || buf[len - 1] == '\r')) buf[--len] = '\0';
    return (long)len;
}

EXPORT void CALL upgrade_progress_percent(progress_callback callback)
{
    progress = callback;
}

EXPORT int CALL upgrade_firmware_process(unsigned short vid, unsigned short pid, const char *hex_file, int mode, int update_type)
{
    char line[1024];
    long len;
    int records = 0, done = 0;
    FILE *file;
    const char *new_ver;
    (void)mode;

    if (!is_device(vid, pid)) return RESULT_NO_DEVICE;
    if (update_type != UPDATE_TYPE_110E && update_type != UPDATE_TYPE_FLASH) return RESULT_NOT_SUPPORT;
    if (hex_file == NULL || (file = fopen(hex_file, "r")) == NULL) return RESULT_FAIL;

    while (fgets(line, sizeof line, file) != NULL) {
        if (strchr(line, '\n') != NULL || feof(file)) records++;
    }
    rewind(file);
    while (done < records) {
        len = read_line(file, line, sizeof line);
        if (len < 0 || !is_hex_record(line, (size_t)len)) break;
        done++;
        if (progress != NULL) progress(done * 100 / records);
    }
    fclose(file);
    if (records == 0 || done < records) return RESULT_FAIL;

    new_ver = getenv("DEVICE_STUB_NEWFWVER");
    if (new_ver != NULL) {
        strncpy(new_fw_ver, new_ver, sizeof new_fw_ver - 1);
    }
    return RESULT_SUCCESS;
}

EXPORT int CALL dev_is_exist(unsigned int vid, unsigned int pid, const char *serial, int index)
{
    (void)serial;
    (void)index;
    return is_device(vid, pid);
}

EXPORT void *CALL dev_open(unsigned int vid, unsigned int pid, unsigned short dev_pid, float bl_ver, int arg1, int arg2, int arg3, int arg4)
{
    (void)dev_pid; (void)bl_ver; (void)arg1; (void)arg2; (void)arg3; (void)arg4;
    return is_device(vid, pid) ? malloc(1) : NULL;
}

EXPORT void CALL dev_abort_bl(void *dev)
{
    free(dev);
}

EXPORT int CALL dev_get_fw_ver(void *dev, int flag, int index, char *buffer, int size)
{
    const char *ver = new_fw_ver[0] != '\0' ? new_fw_ver : getenv("DEVICE_STUB_FWVER");
    (void)flag;
    (void)index;
    if (dev == NULL || ver == NULL || buffer == NULL || size <= (int)strlen(ver)) return 0;
    strcpy(buffer, ver);
    return 1;
}

EXPORT void CALL dev_close(void *dev)
{
    free(dev);
}
