/* Stand-in for the file device library: a device is a file opened by its path; what is written is
 * appended to the file. */
#include <stdio.h>
#include <stdlib.h>
#include "common.h"

int QEFDInitialize(const char *logPath) { (void)logPath; return 1; }
void QEFDUninitialize(void) {}

void *QEFDOpenDevice(const char *devicePath, const void *callbacks, void *context)
{
    (void)callbacks; (void)context;
    return devicePath ? fopen(devicePath, "ab") : NULL;
}

int QEFDWrite(void *hDevice, uint32_t dataLength, const void *data)
{
    if (!hDevice || (dataLength && !data)) return 0;
    int ok = fwrite(data, 1, dataLength, hDevice) == dataLength;
    fflush(hDevice);
    return ok;
}

int QEFDReleaseReadData(void *hDevice, void *data) { (void)hDevice; free(data); return 1; }
int QEFDCloseDevice(void *hDevice) { return hDevice && fclose(hDevice) == 0; }
