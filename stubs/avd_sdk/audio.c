/*
 * Stand-in for the native AVD SDK and its server: microphone, speaker and audio
 * subscriptions, the machine's audio devices and audio export.
 * No sound is captured or played: levels are 0 and exported frames are silence.
 */
#include <stdlib.h>
#include <time.h>
#include <unistd.h>
#include "avd_stub.h"

static const char *g_mics[] = {"mic0", "mic1", "fake_audio_device"};
static const char *g_speakers[] = {"speaker0", "speaker1"};
static int g_mic, g_speaker, g_recordPlay;
static uint32_t g_recordingVolume = 128, g_playoutVolume = 128;

static room_t *audio_room(int handle)
{
    module_t *m = module_get(handle, K_AUDIO);
    room_t *r = m ? room_get(m->room) : NULL;
    return r && r->joined ? r : NULL;
}

/* the users of r's room whose microphone is open */
static int publishers(room_t *r, room_t **out)
{
    int n = 0;
    for (int i = 0; i < MAX_ROOMS; i++)
        if (room_same(room_at(i), r) && room_at(i)->mic != ds_none)
            out[n++] = room_at(i);
    return n;
}

static void level_notify(module_t *m)
{
    room_t *r = room_get(m->room), *pub[MAX_ROOMS];
    CAudioInfo info;
    memset(&info, 0, sizeof info);
    int n = publishers(r, pub);
    for (int i = 0; i < n && info.count < 16; i++)
        memcpy(info.userids + 40 * info.count++, pub[i]->user.userId, 40);
    if (m->cb.audio.onAudioLevelMonitorNotify)
        m->cb.audio.onAudioLevelMonitorNotify(m->handle, &info);
}

/* the set of users publishing audio in r's room changed */
static void publishers_changed(room_t *r)
{
    module_t *m;
    FOR_ALL(m, K_AUDIO, r)
        if (m->flag)
            level_notify(m);
}

static void mic_status(room_t *r, int status)
{
    module_t *m;
    FOR_OTHERS(m, K_AUDIO, r)
        if (m->cb.audio.onMicrophoneStatusNotify)
            m->cb.audio.onMicrophoneStatusNotify(m->handle, status, r->micId);
}

static void mic_drop(room_t *r)
{
    stream_remove(r, r->micId);
    subs_drop(r, K_AUDIO, r->user.userId);
    r->mic = ds_none;
}

void audio_left(room_t *r)
{
    module_t *self = module_of(r, K_AUDIO);
    if (self)
        self->nsubs = 0;
    if (r->mic == ds_none)
        return;
    mic_drop(r);
    r->user.status &= ~ST_MICROPHONE_ON;
    publishers_changed(r);
}

static int mic_open(room_t *r)
{
    module_t *self = module_of(r, K_AUDIO);
    stream_t *d = r->mic == ds_none ? stream_add(r, S_AUDIO, g_mics[g_mic]) : NULL;
    int result = r->mic != ds_none ? Err_Duplicate_Publish : d ? 0 : Err_Failure;
    if (!result)
    {
        r->mic = ds_published;
        cpy(r->micId, d->deviceId, sizeof r->micId);
    }
    if (self && self->cb.audio.onOpenMicrophoneResult)
        self->cb.audio.onOpenMicrophoneResult(self->handle, result);
    if (result)
        return result;
    mic_status(r, ds_published);
    user_status(r, r->user.status | ST_MICROPHONE_ON);
    publishers_changed(r);
    return 0;
}

static int mic_close(room_t *r)
{
    module_t *self = module_of(r, K_AUDIO);
    int result = r->mic == ds_none ? Err_Wrong_Status : 0;
    if (!result)
        mic_drop(r);
    if (self && self->cb.audio.onCloseMicrophoneResult)
        self->cb.audio.onCloseMicrophoneResult(self->handle, result);
    if (result)
        return result;
    mic_status(r, ds_none);
    user_status(r, r->user.status & ~ST_MICROPHONE_ON);
    publishers_changed(r);
    return 0;
}

API int avd_audio_init(int room, AVDAudio_Callback *cb, int *handle)
{
    return module_init(K_AUDIO, room, cb, sizeof *cb, handle);
}

API int avd_audio_uninit(int handle)
{
    return module_free(handle, K_AUDIO);
}

API int avd_audio_openMicrophone(int handle)
{
    avd_lock();
    room_t *r = audio_room(handle);
    RET(r ? mic_open(r) : Err_Wrong_Status);
}

API int avd_audio_closeMicrophone(int handle)
{
    avd_lock();
    room_t *r = audio_room(handle);
    RET(r ? mic_close(r) : Err_Wrong_Status);
}

API int avd_audio_getMicrophoneStatus(int handle)
{
    avd_lock();
    room_t *r = audio_room(handle);
    RET(r ? r->mic : ds_none);
}

static int mute(int handle, int status)
{
    avd_lock();
    room_t *r = audio_room(handle);
    if (!r || r->mic == ds_none)
        RET(Err_Wrong_Status);
    if (r->mic != status)
    {
        r->mic = status;
        mic_status(r, status);
    }
    RET(0);
}

API int avd_audio_muteMicrophone(int handle) { return mute(handle, ds_muted); }
API int avd_audio_unmuteMicrophone(int handle) { return mute(handle, ds_published); }

API int avd_audio_ismuteMicrophone(int handle)
{
    avd_lock();
    room_t *r = audio_room(handle);
    RET(r && r->mic == ds_muted);
}

static int speaker(int handle, int muted)
{
    avd_lock();
    room_t *r = audio_room(handle);
    if (!r)
        RET(Err_Wrong_Status);
    r->speakerMuted = muted;
    RET(0);
}

API int avd_audio_muteSpeaker(int handle) { return speaker(handle, 1); }
API int avd_audio_unmuteSpeaker(int handle) { return speaker(handle, 0); }

API int avd_audio_ismuteSpeaker(int handle)
{
    avd_lock();
    room_t *r = audio_room(handle);
    RET(r && r->speakerMuted);
}

API int avd_audio_getRemoteMicrophoneStatus(int handle, const char *userId)
{
    avd_lock();
    room_t *r = audio_room(handle);
    room_t *u = r ? room_find_user(r->roomId, userId) : NULL;
    RET(u ? u->mic : ds_none);
}

API int avd_audio_remotecmdOpenMicrophone(int handle, const char *userId)
{
    avd_lock();
    room_t *r = audio_room(handle);
    room_t *u = r ? room_find_user(r->roomId, userId) : NULL;
    RET(u ? mic_open(u) : Err_Not_Found);
}

API int avd_audio_remotecmdCloseMicrophone(int handle, const char *userId)
{
    avd_lock();
    room_t *r = audio_room(handle);
    room_t *u = r ? room_find_user(r->roomId, userId) : NULL;
    RET(u ? mic_close(u) : Err_Not_Found);
}

API int avd_audio_subscribe(int handle, const char *userId)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIO);
    room_t *r = audio_room(handle);
    room_t *u = r ? room_find_user(r->roomId, userId) : NULL;
    int result = !r ? Err_Wrong_Status : !u || u->mic == ds_none ? Err_Not_Found : sub_add(m, userId);
    if (m && m->cb.audio.onSubscribeResult)
        m->cb.audio.onSubscribeResult(handle, result, userId);
    RET(result);
}

API int avd_audio_unsubscribe(int handle, const char *userId)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIO);
    int result = m ? sub_remove(m, userId) : Err_Wrong_Status;
    if (m && m->cb.audio.onUnsubscribeResult)
        m->cb.audio.onUnsubscribeResult(handle, result, userId);
    RET(result);
}

API uint32_t avd_audio_getPubAudioUsersCount(int handle)
{
    avd_lock();
    room_t *r = audio_room(handle), *pub[MAX_ROOMS];
    RET((uint32_t)(r ? publishers(r, pub) : 0));
}

API int avd_audio_getPubAudioUserByIndex(int handle, uint32_t index, TUserId *userId)
{
    avd_lock();
    room_t *r = audio_room(handle), *pub[MAX_ROOMS];
    memset(userId, 0, sizeof *userId);
    if (!r || index >= (uint32_t)publishers(r, pub))
        RET(Err_Invalid_Arg);
    cpy(userId->userId, pub[index]->user.userId, sizeof userId->userId);
    RET(0);
}

API uint32_t avd_audio_getSubAudioUsersCount(int handle)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIO);
    RET((uint32_t)(m ? m->nsubs : 0));
}

API int avd_audio_getSubdAudioUserByIndex(int handle, uint32_t index, TUserId *userId)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIO);
    memset(userId, 0, sizeof *userId);
    if (!m || index >= (uint32_t)m->nsubs)
        RET(Err_Invalid_Arg);
    cpy(userId->userId, m->subs[index], sizeof userId->userId);
    RET(0);
}

API int avd_audio_isAudioPublished(int handle, const char *userId)
{
    avd_lock();
    room_t *r = audio_room(handle);
    room_t *u = r ? room_find_user(r->roomId, userId) : NULL;
    RET(u && u->mic != ds_none);
}

API int avd_audio_isAudioSubscribed(int handle, const char *userId)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIO);
    RET(m && sub_find(m, userId) >= 0);
}

API int avd_audio_monitorAudioLevel(int handle)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIO);
    if (!audio_room(handle))
        RET(Err_Wrong_Status);
    m->flag = 1;
    level_notify(m);
    RET(0);
}

API int avd_audio_unmonitorAudioLevel(int handle)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIO);
    if (!m)
        RET(Err_Wrong_Status);
    m->flag = 0;
    RET(0);
}

API int avd_audio_ismonitorAudioLevel(int handle)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIO);
    RET(m && m->flag);
}

/* audio devices */

API int avd_audiodevice_init(int audioHandle, AVDAudioDevice_Callback *cb, int *handle)
{
    avd_lock();
    module_t *a = module_get(audioHandle, K_AUDIO);
    RET(module_init(K_AUDIODEVICE, a ? a->room : 0, cb, sizeof *cb, handle));
}

API int avd_audiodevice_uninit(int handle)
{
    return module_free(handle, K_AUDIODEVICE);
}

static int device(const char *id, CDevice *out)
{
    memset(out, 0, sizeof *out);
    cpy(out->id, id, sizeof out->id);
    cpy(out->realid, id, sizeof out->realid);
    cpy(out->name, id, sizeof out->name);
    out->status = ds_ready;
    return 0;
}

#define COUNT(a) (sizeof(a) / sizeof(a)[0])

API uint32_t avd_audiodevice_getMicrophoneCount(int handle) { (void)handle; return COUNT(g_mics); }
API uint32_t avd_audiodevice_getSpeakerCount(int handle) { (void)handle; return COUNT(g_speakers); }

API int avd_audiodevice_getMicrophone(int handle, uint32_t index, CDevice *out)
{
    (void)handle;
    return index < COUNT(g_mics) ? device(g_mics[index], out) : (device("", out), Err_Invalid_Arg);
}

API int avd_audiodevice_getSpeaker(int handle, uint32_t index, CDevice *out)
{
    (void)handle;
    return index < COUNT(g_speakers) ? device(g_speakers[index], out) : (device("", out), Err_Invalid_Arg);
}

API int avd_audiodevice_getRecordingMicrophone(int handle, CDevice *out)
{
    (void)handle;
    avd_lock();
    RET(device(g_mics[g_mic], out));
}

API int avd_audiodevice_getPlayoutSpeaker(int handle, CDevice *out)
{
    (void)handle;
    avd_lock();
    RET(device(g_speakers[g_speaker], out));
}

static int select_device(const char **list, int n, const char *id, int *selected)
{
    for (int i = 0; id && i < n; i++)
        if (strcmp(list[i], id) == 0)
        {
            *selected = i;
            return 0;
        }
    return Err_Not_Found;
}

API int avd_audiodevice_setRecordingMicrophone(int handle, const char *id)
{
    (void)handle;
    avd_lock();
    RET(select_device(g_mics, COUNT(g_mics), id, &g_mic));
}

API int avd_audiodevice_setPlayoutSpeaker(int handle, const char *id)
{
    (void)handle;
    avd_lock();
    RET(select_device(g_speakers, COUNT(g_speakers), id, &g_speaker));
}

API uint32_t avd_audiodevice_getRecordingVolume(int handle) { (void)handle; return g_recordingVolume; }
API uint32_t avd_audiodevice_getPlayoutVolume(int handle) { (void)handle; return g_playoutVolume; }

static int set_volume(uint32_t volume, uint32_t *kept, int speaker)
{
    avd_lock();
    if (volume > 255)
        RET(Err_Invalid_Arg);
    *kept = volume;
    for (int i = 0; i < MAX_MODULES; i++)
    {
        module_t *m = module_at(i);
        if (!m || m->kind != K_AUDIODEVICE)
            continue;
        if (!speaker && m->cb.audiodevice.onMicrophoneVolumeChanged)
            m->cb.audiodevice.onMicrophoneVolumeChanged(m->handle, volume);
        if (speaker && m->cb.audiodevice.onSpeakerVolumeChanged)
            m->cb.audiodevice.onSpeakerVolumeChanged(m->handle, volume);
    }
    RET(0);
}

API int avd_audiodevice_setRecordingVolume(int handle, uint32_t volume)
{
    (void)handle;
    return set_volume(volume, &g_recordingVolume, 0);
}

API int avd_audiodevice_setPlayoutVolume(int handle, uint32_t volume)
{
    (void)handle;
    return set_volume(volume, &g_playoutVolume, 1);
}

static int record_play(int on)
{
    avd_lock();
    if (g_recordPlay == on)
        RET(Err_Wrong_Status);
    g_recordPlay = on;
    RET(0);
}

API int avd_audiodevice_recordPlayStart(int handle) { (void)handle; return record_play(1); }
API int avd_audiodevice_recordPlayStop(int handle) { (void)handle; return record_play(0); }

API int avd_audiodevice_playVoice(int handle, const char *file, int loop)
{
    (void)handle, (void)loop;
    return file && access(file, R_OK) == 0 ? 0 : Err_Not_Found;
}

API int avd_audiodevice_stopVoice(int handle) { (void)handle; return 0; }

/* audio export */

API int avd_Audioexport_init(int room, Audioexport_Callback *cb, int *handle)
{
    return module_init(K_AUDIOEXPORT, room, cb, sizeof *cb, handle);
}

API int avd_Audioexport_uninit(int handle)
{
    return module_free(handle, K_AUDIOEXPORT);
}

API int avd_Audioexport_selectUser4Export(int handle, const char *userId, int freq, int channels)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIOEXPORT);
    room_t *r = m ? room_get(m->room) : NULL;
    room_t *u = r && r->joined ? room_find_user(r->roomId, userId) : NULL;
    if (!u || u->mic == ds_none)
        RET(Err_Not_Found);
    if (freq < 100 || channels < 1)
        RET(Err_Invalid_Arg);
    m->nsubs = 0;
    sub_add(m, userId);
    uint32_t len = (uint32_t)(freq / 100 * channels * 2);
    void *frame = calloc(1, len);
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    if (m->cb.audioexport.audioStreamOut)
        m->cb.audioexport.audioStreamOut(handle, userId, (uint64_t)ts.tv_sec * 1000000000u + (uint64_t)ts.tv_nsec, freq, channels, frame, len);
    free(frame);
    RET(0);
}

API int avd_Audioexport_stopExport(int handle)
{
    avd_lock();
    module_t *m = module_get(handle, K_AUDIOEXPORT);
    if (!m)
        RET(Err_Wrong_Status);
    m->nsubs = 0;
    RET(0);
}
