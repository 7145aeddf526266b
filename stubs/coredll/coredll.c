/*
 * Stand-in for the Pocket PC's coredll.dll, which this machine lacks: the calls the Commander
 * makes, as a small native library (libcoredll.so) that Mono finds beside the exe.
 *   KernelIoControl  IOCTL_HAL_GET_DEVICEID: a DEVICE_ID made from /etc/machine-id
 *   waveOut*         one output whose volume is kept for the process; a PCM format is checked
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

/* WAVEFORMATEX */
typedef struct {
    unsigned short format_tag, channels;
    unsigned int samples_per_sec, avg_bytes_per_sec;
    unsigned short block_align, bits_per_sample, size;
} WAVEFORMATEX;

/* A PCM format must have BlockAlign = Channels * BitsPerSample / 8 and
   AvgBytesPerSec = SamplesPerSec * BlockAlign, else WAVERR_BADFORMAT (32) and no handle. */
int waveOutOpen(void **handle, int id, WAVEFORMATEX *format, void *callback, int instance, int flags)
{
    *handle = NULL;
    if (format->format_tag == 1
        && (format->block_align != format->channels * format->bits_per_sample / 8
            || format->avg_bytes_per_sec != format->samples_per_sec * format->block_align))
        return 32;
    *handle = (void *)&volume;
    return 0;
}

/* A handle that waveOutOpen did not give: MMSYSERR_INVALHANDLE (5). */
int waveOutGetVolume(void *handle, int *value)
{
    if (handle != &volume)
        return 5;
    *value = volume;
    return 0;
}

int waveOutSetVolume(void *handle, int value)
{
    if (handle != &volume)
        return 5;
    volume = value;
    return 0;
}

int waveOutClose(void *handle)
{
    return handle == &volume ? 0 : 5;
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
