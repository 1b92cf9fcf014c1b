/*
 * Stand-in for the native AVD SDK: local recording. A recorder writes what it
 * records, raw, to its file, or hands it to its stream-out callbacks: the frames of its
 * selected camera or screen, and one 10 ms frame of silence for selected audio.
 */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>
#include "avd_stub.h"

#define MAX_RECORDERS 16
#define RATE 48000
#define CHANNELS 2

typedef struct
{
    void (*videoOut)(const char *id, uint64_t ts, int w, int h, int isKeyFrame, const void *data, uint32_t len);
    void (*audioOut)(const char *id, uint64_t ts, int sampleRate, int channels, int isKeyFrame, const void *data, uint32_t len);
} AVDmlocalrecord_Callback;

typedef struct
{
    int module;
    char id[64];
    FILE *file;
    AVDmlocalrecord_Callback cb;
    char video[256];               /* the selected camera or screen */
} recorder_t;

static recorder_t g_recorders[MAX_RECORDERS];

static uint64_t now_ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000000000u + (uint64_t)ts.tv_nsec;
}

static recorder_t *recorder_find(int module, const char *id)
{
    for (int i = 0; id && i < MAX_RECORDERS; i++)
        if (g_recorders[i].module == module && strcmp(g_recorders[i].id, id) == 0)
            return &g_recorders[i];
    return NULL;
}

static void recorder_stop(recorder_t *rec)
{
    if (rec->file)
        fclose(rec->file);
    memset(rec, 0, sizeof *rec);
}

void record_frame(room_t *owner, const char *localId, const frame_t *frame)
{
    char deviceId[256];
    snprintf(deviceId, sizeof deviceId, "%s_%s", owner->user.userId, localId);
    for (int i = 0; i < MAX_RECORDERS; i++)
    {
        recorder_t *rec = &g_recorders[i];
        module_t *m = rec->module ? module_get(rec->module, K_LOCALRECORD) : NULL;
        if (!m || strcmp(rec->video, deviceId) != 0 || !room_same(room_get(m->room), owner))
            continue;
        if (rec->file)
            fwrite(frame->data, 1, frame->len, rec->file), fflush(rec->file);
        else if (rec->cb.videoOut)
            rec->cb.videoOut(rec->id, now_ns(), frame->width, frame->height, 1, frame->data, frame->len);
    }
}

static int create(int handle, const char *id, FILE *file, const AVDmlocalrecord_Callback *cb)
{
    module_t *m = module_get(handle, K_LOCALRECORD);
    recorder_t *rec = recorder_find(0, "");
    if (!m || !id || !*id || recorder_find(handle, id) || !rec || (!file && !cb))
    {
        if (file)
            fclose(file);
        return !m ? Err_Wrong_Status : !rec ? Err_Failure : Err_Invalid_Arg;
    }
    rec->module = handle;
    cpy(rec->id, id, sizeof rec->id);
    rec->file = file;
    if (cb)
        rec->cb = *cb;
    return 0;
}

API int avd_localrecord_init(int room, int *handle)
{
    return module_init(K_LOCALRECORD, room, NULL, 0, handle);
}

API int avd_localrecord_uninit(int handle)
{
    avd_lock();
    for (int i = 0; handle && i < MAX_RECORDERS; i++)
        if (g_recorders[i].module == handle)
            recorder_stop(&g_recorders[i]);
    RET(module_free(handle, K_LOCALRECORD));
}

API int avd_localrecord_createRecorder(int handle, const char *path, const char *id, int *len, int continueDecode, int isFile)
{
    (void)len, (void)continueDecode, (void)isFile;
    avd_lock();
    if (!module_get(handle, K_LOCALRECORD))
        RET(Err_Wrong_Status);
    if (!id || !*id || recorder_find(handle, id))
        RET(Err_Invalid_Arg);
    FILE *file = path ? fopen(path, "wb") : NULL;
    RET(file ? create(handle, id, file, NULL) : Err_Invalid_Arg);
}

API int avd_localrecord_createRecorderWithStreamOut(int handle, const AVDmlocalrecord_Callback *cb, const char *id, int *len, int continueDecode)
{
    (void)len, (void)continueDecode;
    avd_lock();
    RET(create(handle, id, NULL, cb));
}

API int avd_localrecord_selectVideo4Recorder(int handle, const char *id, const char *deviceId)
{
    avd_lock();
    module_t *m = module_get(handle, K_LOCALRECORD);
    recorder_t *rec = recorder_find(handle, id);
    stream_t *d = m ? stream_find(room_get(m->room), deviceId) : NULL;
    if (!rec || !d || d->kind == S_AUDIO)
        RET(Err_Not_Found);
    cpy(rec->video, deviceId, sizeof rec->video);
    RET(0);
}

/* selected audio records one 10 ms frame of silence */
static int audio_selected(int handle, const char *id, const char *userId)
{
    avd_lock();
    module_t *m = module_get(handle, K_LOCALRECORD);
    recorder_t *rec = recorder_find(handle, id);
    room_t *r = m ? room_get(m->room) : NULL;
    if (!rec || !r || !r->joined || (userId && !room_find_user(r->roomId, userId)))
        RET(Err_Not_Found);
    static const unsigned char silence[RATE / 100 * CHANNELS * 2];
    if (rec->file)
        fwrite(silence, 1, sizeof silence, rec->file), fflush(rec->file);
    else if (rec->cb.audioOut)
        rec->cb.audioOut(rec->id, now_ns(), RATE, CHANNELS, 1, silence, sizeof silence);
    RET(0);
}

API int avd_localrecord_selectAudio4Recorder(int handle, const char *id, const char *userId)
{
    return audio_selected(handle, id, userId ? userId : "");
}

API int avd_localrecord_selectAllAudio4Recorder(int handle, const char *id)
{
    return audio_selected(handle, id, NULL);
}

API int avd_localrecord_selectAllAudioWithoutMe4Recorder(int handle, const char *id)
{
    return audio_selected(handle, id, NULL);
}

API int avd_localrecord_stopRecorder(int handle, const char *id)
{
    avd_lock();
    recorder_t *rec = recorder_find(handle, id);
    if (!rec || !*id)
        RET(Err_Not_Found);
    recorder_stop(rec);
    RET(0);
}

API int avd_localrecord_stopRecorderAll(int handle)
{
    avd_lock();
    if (!module_get(handle, K_LOCALRECORD))
        RET(Err_Wrong_Status);
    for (int i = 0; i < MAX_RECORDERS; i++)
        if (g_recorders[i].module == handle)
            recorder_stop(&g_recorders[i]);
    RET(0);
}
