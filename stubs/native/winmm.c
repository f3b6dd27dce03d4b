/* Stand-in for the winmm.dll wave-out calls that NAudio 1.10's WaveOutEvent makes (Mono has no winmm).
   There is no sound device: what is played is written to the WAV file named by the environment
   variable JALNOVAN_WAVE_OUT (nothing is written when it is unset), one file per waveOutOpen, its
   header completed at waveOutClose. A written buffer is done at once (WHDR_DONE set, WHDR_INQUEUE
   cleared); WaveOutEvent's playback loop finds it so when its event wait times out, which paces the
   playing at about the buffers' own length. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define NOERROR 0
#define INVALHANDLE 5
#define INVALPARAM 11
#define WAVERR_STILLPLAYING 33
#define WAVERR_UNPREPARED 34
#define WAVE_FORMAT_QUERY 1
#define WHDR_DONE 1
#define WHDR_PREPARED 2
#define WHDR_INQUEUE 16

typedef struct __attribute__((packed))
{
    uint16_t tag, channels;
    uint32_t rate, bytesPerSecond;
    uint16_t blockAlign, bits, extra;
} WaveFormat;

typedef struct
{
    char *data;
    uint32_t length, recorded;
    intptr_t user;
    uint32_t flags, loops;
    void *next;
    intptr_t reserved;
} WaveHeader;

typedef struct
{
    FILE *file;
    uint32_t bytes;
} Device;

static void put32(FILE *f, uint32_t v) { fwrite(&v, 4, 1, f); }
static void put16(FILE *f, uint16_t v) { fwrite(&v, 2, 1, f); }

int waveOutOpen(intptr_t *handle, intptr_t device, const WaveFormat *format, intptr_t callback, intptr_t instance, uint32_t flags)
{
    if (!format)
        return INVALPARAM;
    if (flags & WAVE_FORMAT_QUERY)
        return NOERROR;
    Device *d = calloc(1, sizeof(Device));
    const char *path = getenv("JALNOVAN_WAVE_OUT");
    if (path && *path && (d->file = fopen(path, "wb")))
    {
        fwrite("RIFF", 1, 4, d->file);
        put32(d->file, 36);
        fwrite("WAVEfmt ", 1, 8, d->file);
        put32(d->file, 16);
        put16(d->file, format->tag);
        put16(d->file, format->channels);
        put32(d->file, format->rate);
        put32(d->file, format->bytesPerSecond);
        put16(d->file, format->blockAlign);
        put16(d->file, format->bits);
        fwrite("data", 1, 4, d->file);
        put32(d->file, 0);
    }
    *handle = (intptr_t)d;
    return NOERROR;
}

int waveOutClose(intptr_t handle)
{
    Device *d = (Device *)handle;
    if (!d)
        return INVALHANDLE;
    if (d->file)
    {
        fseek(d->file, 4, SEEK_SET);
        put32(d->file, 36 + d->bytes);
        fseek(d->file, 40, SEEK_SET);
        put32(d->file, d->bytes);
        fclose(d->file);
    }
    free(d);
    return NOERROR;
}

int waveOutPrepareHeader(intptr_t handle, WaveHeader *header, int size)
{
    if (!handle)
        return INVALHANDLE;
    header->flags = (header->flags | WHDR_PREPARED) & ~(WHDR_DONE | WHDR_INQUEUE);
    return NOERROR;
}

int waveOutUnprepareHeader(intptr_t handle, WaveHeader *header, int size)
{
    if (!handle)
        return INVALHANDLE;
    if (header->flags & WHDR_INQUEUE)
        return WAVERR_STILLPLAYING;
    header->flags &= ~WHDR_PREPARED;
    return NOERROR;
}

int waveOutWrite(intptr_t handle, WaveHeader *header, int size)
{
    Device *d = (Device *)handle;
    if (!d)
        return INVALHANDLE;
    if (!(header->flags & WHDR_PREPARED))
        return WAVERR_UNPREPARED;
    if (d->file)
        fwrite(header->data, 1, header->length, d->file);
    d->bytes += header->length;
    header->flags = (header->flags | WHDR_DONE) & ~WHDR_INQUEUE;
    return NOERROR;
}

/* Buffers never wait in a queue here, so there is nothing to return. */
int waveOutReset(intptr_t handle) { return handle ? NOERROR : INVALHANDLE; }
