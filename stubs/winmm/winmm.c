/* Stand-in for Windows' winmm.dll, not a sound driver: just the wave-in calls that NAudio 1.10's
 * WaveIn and WaveInEvent make, so that they run under Mono on Linux (built as libwinmm.so beside the exe).
 * It offers one device. While recording, each queued buffer is filled in real time with the sample data
 * of the WAV file named by WINMM_STUB_WAV (silence after its end, or throughout when it is unset), marked
 * done, and NAudio's event is signalled through Mono's embedding API. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MONO(name) ((void *(*)())dlsym(RTLD_DEFAULT, name))

typedef struct { char *data; int32_t length, recorded; void *user; uint32_t flags; int32_t loops; void *next, *reserved; } WAVEHDR;
typedef struct { uint16_t tag, channels; uint32_t rate, bytes_per_sec; } WAVEFORMAT;
enum { DONE = 1, PREPARED = 2, INQUEUE = 0x10, MAXQ = 64, BADDEVICEID = 2, ALLOCATED = 4, INVALHANDLE = 5, BADFORMAT = 32 };

static struct {
    int open, recording, count;
    void *event, *set_event;
    uint32_t bytes_per_sec;
    WAVEHDR *queue[MAXQ];
    FILE *wav;
    pthread_t thread;
    pthread_mutex_t lock;
} dev = { .lock = PTHREAD_MUTEX_INITIALIZER };

static void *record(void *unused)
{
    MONO("mono_thread_attach")(MONO("mono_get_root_domain")());
    pthread_mutex_lock(&dev.lock);
    while (dev.open) {
        WAVEHDR *h = dev.recording && dev.count ? dev.queue[0] : NULL;
        pthread_mutex_unlock(&dev.lock);
        usleep(h ? h->length * 1000000LL / dev.bytes_per_sec : 10000);
        pthread_mutex_lock(&dev.lock);
        if (!h || !dev.recording || !dev.count || dev.queue[0] != h) continue;
        size_t n = dev.wav ? fread(h->data, 1, h->length, dev.wav) : 0;
        memset(h->data + n, 0, h->length - n);
        h->recorded = h->length;
        h->flags = (h->flags & ~INQUEUE) | DONE;
        memmove(dev.queue, dev.queue + 1, --dev.count * sizeof(WAVEHDR *));
        void *args[] = { &dev.event };
        MONO("mono_runtime_invoke")(dev.set_event, NULL, args, NULL);
    }
    pthread_mutex_unlock(&dev.lock);
    MONO("mono_thread_detach")(MONO("mono_thread_current")());
    return NULL;
}

int waveInGetNumDevs(void) { return 1; }

int waveInGetDevCaps(intptr_t id, char *caps, int size)
{
    if (id != 0) return BADDEVICEID;
    memset(caps, 0, size);
    strcpy(caps + 8, "Stand-in Microphone");
    return 0;
}

int waveInOpen(void **handle, intptr_t id, WAVEFORMAT *format, void *event, void *instance, uint32_t flags)
{
    if (id != 0 && id != -1) return BADDEVICEID;
    if (format->tag != 1) return BADFORMAT;
    if (dev.open) return ALLOCATED;
    void *events = MONO("mono_class_from_name")(MONO("mono_get_corlib")(), "System.Threading", "NativeEventCalls");
    dev.set_event = MONO("mono_class_get_method_from_name")(events, "SetEvent_internal", 1);
    dev.event = event;
    dev.bytes_per_sec = format->bytes_per_sec;
    dev.count = dev.recording = 0;
    const char *path = getenv("WINMM_STUB_WAV");
    dev.wav = path && *path ? fopen(path, "rb") : NULL;
    char chunk[8];
    if (dev.wav && fseek(dev.wav, 12, SEEK_SET) == 0)
        while (fread(chunk, 1, 8, dev.wav) == 8 && memcmp(chunk, "data", 4) != 0) {
            uint32_t length;
            memcpy(&length, chunk + 4, 4);
            fseek(dev.wav, length + (length & 1), SEEK_CUR);
        }
    dev.open = 1;
    pthread_create(&dev.thread, NULL, record, NULL);
    *handle = &dev;
    return 0;
}

int waveInPrepareHeader(void *handle, WAVEHDR *h, int size) { h->flags |= PREPARED; return 0; }

int waveInUnprepareHeader(void *handle, WAVEHDR *h, int size) { h->flags &= ~PREPARED; return 0; }

int waveInAddBuffer(void *handle, WAVEHDR *h, int size)
{
    pthread_mutex_lock(&dev.lock);
    h->recorded = 0;
    h->flags = (h->flags & ~DONE) | INQUEUE;
    if (dev.count < MAXQ) dev.queue[dev.count++] = h;
    pthread_mutex_unlock(&dev.lock);
    return 0;
}

static int set_recording(int on)
{
    pthread_mutex_lock(&dev.lock);
    dev.recording = on;
    pthread_mutex_unlock(&dev.lock);
    return 0;
}

int waveInStart(void *handle) { return set_recording(1); }

int waveInStop(void *handle) { return set_recording(0); }

int waveInReset(void *handle)
{
    pthread_mutex_lock(&dev.lock);
    dev.recording = 0;
    for (int i = 0; i < dev.count; i++)
        dev.queue[i]->flags = (dev.queue[i]->flags & ~INQUEUE) | DONE;
    dev.count = 0;
    pthread_mutex_unlock(&dev.lock);
    return 0;
}

int waveInClose(void *handle)
{
    /* NAudio also closes before each open, with a null handle: only the open device has a thread to join. */
    if (handle != &dev || !dev.open) return INVALHANDLE;
    pthread_mutex_lock(&dev.lock);
    dev.open = 0;
    pthread_mutex_unlock(&dev.lock);
    pthread_join(dev.thread, NULL);
    if (dev.wav) fclose(dev.wav);
    return 0;
}
