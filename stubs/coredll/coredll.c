/*
 * Stand-in for the Pocket PC's coredll.dll, which this machine lacks: the calls the Commander
 * makes, as a small native library (libcoredll.so) that Mono finds beside the exe.
 *   KernelIoControl  IOCTL_HAL_GET_DEVICEID: a DEVICE_ID made from /etc/machine-id
 *   waveOut*         one output whose volume is kept for the process
 *   GetAsyncKeyState no key is down
 *   window and shell calls answer without reading their arguments
 */
#include <stdio.h>
#include <string.h>

typedef int BOOL;

BOOL KernelIoControl(int code, void *in, int in_size, unsigned char *out, int out_size, int *returned)
{
    /* DEVICE_ID: dwSize, preset ID offset and size, platform ID offset and size, then the IDs. */
    unsigned char id[16] = {0};
    char hex[33] = {0};
    FILE *f = fopen("/etc/machine-id", "r");
    int i;
    unsigned int header[5] = {36, 20, 10, 30, 6};
    if (f == NULL)
        return 0;
    if (fread(hex, 1, 32, f) != 32) {
        fclose(f);
        return 0;
    }
    fclose(f);
    for (i = 0; i < 16; i++)
        sscanf(hex + 2 * i, "%2hhx", &id[i]);
    if (out_size < 36)
        return 0;
    memcpy(out, header, sizeof header);
    memcpy(out + 20, id, 16);
    *returned = 36;
    return 1;
}

static int volume = 0x8000;

int waveOutOpen(void **handle, int id, void *format, void *callback, int instance, int flags)
{
    *handle = (void *)&volume;
    return 0;
}

int waveOutGetVolume(void *handle, int *value)
{
    *value = volume;
    return 0;
}

int waveOutSetVolume(void *handle, int value)
{
    volume = value;
    return 0;
}

int waveOutClose(void *handle)
{
    return 0;
}

short GetAsyncKeyState(int key)
{
    return 0;
}

int FindWindow(void *class_name, void *window_name)
{
    return 1;
}

BOOL ShowWindow(int window, int show)
{
    return 1;
}

BOOL SetForegroundWindow(int window)
{
    return 1;
}

BOOL ShellExecuteEx(void *info)
{
    return 1;
}
