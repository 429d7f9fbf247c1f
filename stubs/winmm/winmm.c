/* Stand-in for the Windows sound output (winmm.dll, waveOut*) that NAudio's WaveOutEvent plays
 * through. A device is not rebuilt: waveOutOpen opens a pretend device that takes each buffer
 * written to it, discards the sound, and hands the buffer back done (WHDR_DONE) once the time it
 * would take to play has passed, one buffer after another as a sound card would, so NAudio's own
 * playback thread keeps pulling from its source. Mono's wait handles cannot be signalled from
 * native code, so NAudio's thread finds the done buffers when its wait for the event times out
 * (after DesiredLatency). Only the calls WaveOutEvent makes are here. Built by the DXGraphics
 * project as libwinmm.so, which Mono loads for NAudio's "winmm.dll" imports. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MMSYSERR_INVALPARAM 11
#define WAVERR_BADFORMAT 32
#define WAVERR_STILLPLAYING 33
#define WAVERR_UNPREPARED 34
#define WAVE_FORMAT_QUERY 1

#define WHDR_DONE 0x01
#define WHDR_PREPARED 0x02
#define WHDR_INQUEUE 0x10

typedef struct
{
    uint16_t formatTag, channels;
    uint32_t samplesPerSec, avgBytesPerSec;
    uint16_t blockAlign, bitsPerSample, extraSize;
} WaveFormat;

typedef struct WaveHeader
{
    char *data;
    uint32_t bufferLength, bytesRecorded;
    uintptr_t user;
    uint32_t flags, loops;
    struct WaveHeader *next;
    uintptr_t reserved;
} WaveHeader;

typedef struct
{
    pthread_mutex_t lock;
    pthread_cond_t wake;
    pthread_t thread;
    WaveHeader *first, *last;
    uint32_t avgBytesPerSec;
    int closing;
} Device;

static void setFlags(WaveHeader *header, uint32_t flags)
{
    __atomic_store_n(&header->flags, flags, __ATOMIC_SEQ_CST);
}

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* Plays the queue: each buffer ends its own duration after the previous one ended, or after it
 * arrived if the device had run dry. */
static void *play(void *arg)
{
    Device *device = arg;
    double playedUntil = 0;
    pthread_mutex_lock(&device->lock);
    while (!device->closing)
    {
        WaveHeader *header = device->first;
        if (header == NULL)
        {
            pthread_cond_wait(&device->wake, &device->lock);
            continue;
        }
        double start = now();
        if (playedUntil > start) start = playedUntil;
        double end = start + (double)header->bufferLength / device->avgBytesPerSec;
        struct timespec until = { (time_t)end, (long)((end - (time_t)end) * 1e9) };
        while (!device->closing && device->first == header && now() < end)
            pthread_cond_timedwait(&device->wake, &device->lock, &until);
        if (device->first == header)
        {
            playedUntil = end;
            device->first = header->next;
            if (device->first == NULL) device->last = NULL;
            setFlags(header, (header->flags & ~WHDR_INQUEUE) | WHDR_DONE);
        }
    }
    pthread_mutex_unlock(&device->lock);
    return NULL;
}

uint32_t waveOutOpen(Device **handle, uintptr_t deviceId, const WaveFormat *format,
                     uintptr_t callback, uintptr_t instance, uint32_t flags)
{
    if (format == NULL) return MMSYSERR_INVALPARAM;
    if (format->avgBytesPerSec == 0 || format->blockAlign == 0) return WAVERR_BADFORMAT;
    if (flags & WAVE_FORMAT_QUERY) return MMSYSERR_NOERROR;
    if (handle == NULL) return MMSYSERR_INVALPARAM;
    Device *device = calloc(1, sizeof(Device));
    if (device == NULL) return MMSYSERR_NOMEM;
    device->avgBytesPerSec = format->avgBytesPerSec;
    pthread_mutex_init(&device->lock, NULL);
    pthread_cond_init(&device->wake, NULL);
    if (pthread_create(&device->thread, NULL, play, device) != 0)
    {
        free(device);
        return MMSYSERR_NOMEM;
    }
    *handle = device;
    return MMSYSERR_NOERROR;
}

uint32_t waveOutPrepareHeader(Device *device, WaveHeader *header, uint32_t size)
{
    if (device == NULL) return MMSYSERR_INVALHANDLE;
    if (header == NULL || size < sizeof(WaveHeader)) return MMSYSERR_INVALPARAM;
    setFlags(header, header->flags | WHDR_PREPARED);
    return MMSYSERR_NOERROR;
}

/* A buffer still queued is taken out of the queue first: its caller is about to free it, as NAudio
 * does when its playback thread ended without a reset (at the end of an app domain or the process),
 * so the play thread must not touch it again. */
uint32_t waveOutUnprepareHeader(Device *device, WaveHeader *header, uint32_t size)
{
    if (header == NULL || size < sizeof(WaveHeader)) return MMSYSERR_INVALPARAM;
    if (header->flags & WHDR_INQUEUE)
    {
        pthread_mutex_lock(&device->lock);
        WaveHeader **link = &device->first, *previous = NULL;
        while (*link != NULL && *link != header) previous = *link, link = &previous->next;
        if (*link == header)
        {
            *link = header->next;
            if (device->last == header) device->last = previous;
        }
        pthread_cond_signal(&device->wake);
        pthread_mutex_unlock(&device->lock);
    }
    setFlags(header, header->flags & ~(WHDR_PREPARED | WHDR_INQUEUE));
    return MMSYSERR_NOERROR;
}

uint32_t waveOutWrite(Device *device, WaveHeader *header, uint32_t size)
{
    if (device == NULL) return MMSYSERR_INVALHANDLE;
    if (header == NULL || size < sizeof(WaveHeader)) return MMSYSERR_INVALPARAM;
    if (!(header->flags & WHDR_PREPARED)) return WAVERR_UNPREPARED;
    pthread_mutex_lock(&device->lock);
    header->next = NULL;
    setFlags(header, (header->flags & ~WHDR_DONE) | WHDR_INQUEUE);
    if (device->last != NULL) device->last->next = header;
    else device->first = header;
    device->last = header;
    pthread_cond_signal(&device->wake);
    pthread_mutex_unlock(&device->lock);
    return MMSYSERR_NOERROR;
}

/* Stops playing and hands every queued buffer back done. */
uint32_t waveOutReset(Device *device)
{
    if (device == NULL) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&device->lock);
    for (WaveHeader *header = device->first; header != NULL; header = header->next)
        setFlags(header, (header->flags & ~WHDR_INQUEUE) | WHDR_DONE);
    device->first = device->last = NULL;
    pthread_cond_signal(&device->wake);
    pthread_mutex_unlock(&device->lock);
    return MMSYSERR_NOERROR;
}

uint32_t waveOutClose(Device *device)
{
    if (device == NULL) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&device->lock);
    if (device->first != NULL)
    {
        pthread_mutex_unlock(&device->lock);
        return WAVERR_STILLPLAYING;
    }
    device->closing = 1;
    pthread_cond_signal(&device->wake);
    pthread_mutex_unlock(&device->lock);
    pthread_join(device->thread, NULL);
    pthread_cond_destroy(&device->wake);
    pthread_mutex_destroy(&device->lock);
    free(device);
    return MMSYSERR_NOERROR;
}
