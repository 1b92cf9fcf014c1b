/*
 * Stand-in for the native AVD SDK and its server: camera video and the machine's
 * cameras. Cameras capture nothing; a fake capturer's frames stand for theirs.
 */
#include <stdio.h>
#include "avd_stub.h"

static struct { const char *id; int type; CameraCapability cap; } g_cameras[] = {
    {"camera0", 1, {640, 480, 30}},
    {"camera1", 2, {640, 480, 30}},
};
static const CameraCapability g_capabilities[] = {{640, 480, 30}, {1280, 720, 30}};
static int g_default;

#define CAMERAS (int)(sizeof g_cameras / sizeof g_cameras[0])
#define CAPABILITIES (uint32_t)(sizeof g_capabilities / sizeof g_capabilities[0])

static int camera_index(const char *id)
{
    for (int i = 0; id && i < CAMERAS; i++)
        if (strcmp(g_cameras[i].id, id) == 0)
            return i;
    return -1;
}

static room_t *video_room(int handle)
{
    module_t *m = module_get(handle, K_VIDEO);
    return m ? room_get(m->room) : NULL;
}

static void to_camera(const stream_t *d, CCamera *c)
{
    memset(c, 0, sizeof *c);
    cpy(c->videodevice.device.id, d->deviceId, sizeof c->videodevice.device.id);
    cpy(c->videodevice.device.realid, d->localId, sizeof c->videodevice.device.realid);
    cpy(c->videodevice.device.name, d->name, sizeof c->videodevice.device.name);
    c->videodevice.device.status = ds_published;
    c->videodevice.level = d->level;
    cpy(c->videodevice.description, d->description, sizeof c->videodevice.description);
    c->type = d->type;
}

static void local_camera(int i, CCamera *c)
{
    memset(c, 0, sizeof *c);
    cpy(c->videodevice.device.id, g_cameras[i].id, sizeof c->videodevice.device.id);
    cpy(c->videodevice.device.realid, g_cameras[i].id, sizeof c->videodevice.device.realid);
    cpy(c->videodevice.device.name, g_cameras[i].id, sizeof c->videodevice.device.name);
    c->videodevice.device.status = ds_ready;
    c->type = g_cameras[i].type;
}

/* the camera r publishes under its local or published id */
static stream_t *own_camera(room_t *r, const char *id)
{
    char full[256];
    snprintf(full, sizeof full, "%s_%s", r->user.userId, id ? id : "");
    stream_t *d = stream_find(r, id);
    if (!d || d->kind != S_CAMERA || strcmp(d->ownerId, r->user.userId) != 0)
        d = stream_find(r, full);
    return d && d->kind == S_CAMERA ? d : NULL;
}

static stream_t *camera_at(room_t *r, const char *owner, uint32_t n)
{
    return stream_at(r, S_CAMERA, owner, (int)n);
}

static uint32_t camera_count(room_t *r, const char *owner)
{
    uint32_t n = 0;
    while (camera_at(r, owner, n))
        n++;
    return n;
}

static void camera_flag(room_t *r)
{
    uint32_t on = camera_count(r, r->user.userId) ? ST_CAMERA_ON : 0;
    user_status(r, (r->user.status & ~ST_CAMERA_ON) | on);
}

/* publishes r's camera localId (type, fake or fixed) and tells r and the others */
static int publish(room_t *r, const char *localId, int type)
{
    module_t *self = module_of(r, K_VIDEO);
    char full[256];
    snprintf(full, sizeof full, "%s_%s", r->user.userId, localId);
    stream_t *d = NULL;
    int result = !r->joined ? Err_Wrong_Status : own_camera(r, localId) ? Err_Duplicate_Publish : 0;
    if (!result && !(d = stream_add(r, S_CAMERA, localId)))
        result = Err_Failure;
    if (d)
        d->type = type;
    if (self && self->cb.video.onPublishLocalResult)
        self->cb.video.onPublishLocalResult(self->handle, result, d ? d->deviceId : full);
    if (result)
        return result;
    CCamera c;
    to_camera(d, &c);
    module_t *m;
    FOR_OTHERS(m, K_VIDEO, r)
    {
        if (m->cb.video.onPublishCameraNotify)
            m->cb.video.onPublishCameraNotify(m->handle, &c);
        if (m->cb.video.onCameraStatusNotify)
            m->cb.video.onCameraStatusNotify(m->handle, ds_published, d->deviceId);
    }
    camera_flag(r);
    return 0;
}

static int publish_local(room_t *r, const char *localId)
{
    int i = camera_index(localId);
    return i < 0 ? Err_Not_Found : publish(r, localId, g_cameras[i].type);
}

/* ends the camera d: subscriptions and renders of it end; others told when notify */
static void unpublish_stream(room_t *r, stream_t *d, int notify)
{
    CCamera c;
    to_camera(d, &c);
    c.videodevice.device.status = ds_none;
    subs_drop(r, K_VIDEO, d->deviceId);
    renders_clear(0, d->deviceId);
    d->used = 0;
    module_t *m;
    FOR_OTHERS(m, K_VIDEO, r)
    {
        if (notify && m->cb.video.onUnpublishCameraNotify)
            m->cb.video.onUnpublishCameraNotify(m->handle, &c);
        if (notify && m->cb.video.onCameraStatusNotify)
            m->cb.video.onCameraStatusNotify(m->handle, ds_none, c.videodevice.device.id);
    }
}

static int unpublish(room_t *r, const char *id)
{
    module_t *self = module_of(r, K_VIDEO);
    stream_t *d = r->joined ? own_camera(r, id) : NULL;
    char deviceId[256];
    cpy(deviceId, d ? d->deviceId : id, sizeof deviceId);
    if (d)
        unpublish_stream(r, d, 1);
    int result = d ? 0 : Err_Not_Found;
    if (self && self->cb.video.onUnpublishLocalResult)
        self->cb.video.onUnpublishLocalResult(self->handle, result, deviceId);
    if (!result)
        camera_flag(r);
    return result;
}

void video_left(room_t *r)
{
    stream_t *d;
    while ((d = camera_at(r, r->user.userId, 0)))
        unpublish_stream(r, d, 0);
    r->user.status &= ~ST_CAMERA_ON;
    module_t *self = module_of(r, K_VIDEO);
    if (self)
        self->nsubs = 0;
}

API int avd_video_init(int room, AVDVideo_Callback *cb, int *handle)
{
    return module_init(K_VIDEO, room, cb, sizeof *cb, handle);
}

API int avd_video_uninit(int handle)
{
    return module_free(handle, K_VIDEO);
}

static int preview(int handle, const char *localId, int render)
{
    avd_lock();
    room_t *r = video_room(handle);
    if (!r)
        RET(Err_Wrong_Status);
    if (camera_index(localId) < 0)
        RET(Err_Not_Found);
    if (!render_exists(render))
        RET(Err_Invalid_Arg);
    render_show(render, r->handle, localId);
    RET(0);
}

API int avd_video_previewLocalCamera(int handle, int render)
{
    return preview(handle, g_cameras[g_default].id, render);
}

API int avd_video_previewLocalCameraWithDeviceId(int handle, const char *deviceId, int render)
{
    return preview(handle, deviceId, render);
}

API int avd_video_unpreviewLocalCameraWithDeviceId(int handle, const char *deviceId)
{
    avd_lock();
    room_t *r = video_room(handle);
    if (!r)
        RET(Err_Wrong_Status);
    renders_clear(r->handle, deviceId);
    RET(0);
}

API int avd_video_unpreviewLocalCamera(int handle)
{
    return avd_video_unpreviewLocalCameraWithDeviceId(handle, g_cameras[g_default].id);
}

API int avd_video_publishLocalCamera(int handle)
{
    avd_lock();
    room_t *r = video_room(handle);
    RET(r ? publish_local(r, g_cameras[g_default].id) : Err_Wrong_Status);
}

API int avd_video_publishLocalCameraWithDevice(int handle, const CCamera *camera)
{
    avd_lock();
    room_t *r = video_room(handle);
    RET(r ? publish_local(r, camera->videodevice.device.id) : Err_Wrong_Status);
}

API int avd_video_unpublishLocalCameraWithDeviceId(int handle, const char *deviceId)
{
    avd_lock();
    room_t *r = video_room(handle);
    RET(r ? unpublish(r, deviceId) : Err_Wrong_Status);
}

API int avd_video_unpublishLocalCamera(int handle)
{
    return avd_video_unpublishLocalCameraWithDeviceId(handle, g_cameras[g_default].id);
}

API int avd_video_subscribe(int handle, const char *deviceId)
{
    avd_lock();
    module_t *m = module_get(handle, K_VIDEO);
    room_t *r = video_room(handle);
    stream_t *d = stream_find(r, deviceId);
    int result = !r || !r->joined ? Err_Wrong_Status : !d || d->kind != S_CAMERA ? Err_Not_Found : sub_add(m, deviceId);
    if (m && m->cb.video.onSubscribeResult)
        m->cb.video.onSubscribeResult(handle, result, deviceId);
    RET(result);
}

API int avd_video_unsubscribe(int handle, const char *deviceId)
{
    avd_lock();
    module_t *m = module_get(handle, K_VIDEO);
    int result = m ? sub_remove(m, deviceId) : Err_Wrong_Status;
    if (m && m->cb.video.onUnsubscribeResult)
        m->cb.video.onUnsubscribeResult(handle, result, deviceId);
    RET(result);
}

API int avd_video_setVideoBitrate(int handle, const char *deviceId, int minBitrate, int maxBitrate)
{
    (void)deviceId;
    avd_lock();
    if (!video_room(handle))
        RET(Err_Wrong_Status);
    RET(minBitrate < 0 || minBitrate > maxBitrate ? Err_Invalid_Arg : 0);
}

API int avd_video_changeSubscribedVideoQuality(int handle, const char *deviceId, int quality)
{
    avd_lock();
    module_t *m = module_get(handle, K_VIDEO);
    if (!m)
        RET(Err_Wrong_Status);
    if (sub_find(m, deviceId) < 0)
        RET(Err_Not_Found);
    RET(quality == 1 || quality == 2 || quality == 4 ? 0 : Err_Invalid_Arg);
}

API uint32_t avd_video_getPublishedCameraCount(int handle)
{
    avd_lock();
    RET(camera_count(video_room(handle), NULL));
}

API int avd_video_getPublishedCamera(int handle, uint32_t index, CCamera *camera)
{
    avd_lock();
    stream_t *d = camera_at(video_room(handle), NULL, index);
    if (!d)
        RET(Err_Invalid_Arg);
    to_camera(d, camera);
    RET(0);
}

API uint32_t avd_video_getSubscribedCameraCount(int handle)
{
    avd_lock();
    module_t *m = module_get(handle, K_VIDEO);
    RET((uint32_t)(m ? m->nsubs : 0));
}

API int avd_video_getSubscribedCamera(int handle, uint32_t index, CCamera *camera)
{
    avd_lock();
    module_t *m = module_get(handle, K_VIDEO);
    stream_t *d = m && index < (uint32_t)m->nsubs ? stream_find(room_get(m->room), m->subs[index]) : NULL;
    if (!d)
        RET(Err_Invalid_Arg);
    to_camera(d, camera);
    RET(0);
}

API int avd_video_switchLocalCamera(int handle, const char *fromId, const char *toId)
{
    avd_lock();
    room_t *r = video_room(handle);
    if (!r)
        RET(Err_Wrong_Status);
    if (camera_index(fromId) < 0 || camera_index(toId) < 0)
        RET(Err_Not_Found);
    renders_clear(r->handle, fromId);
    if (r->joined && own_camera(r, fromId))
    {
        unpublish(r, fromId);
        RET(publish_local(r, toId));
    }
    RET(0);
}

/* the joined user of r's room that deviceId (<userId>_<local id>) names, and its local id */
static room_t *device_user(room_t *r, const char *deviceId, const char **localId)
{
    for (int i = 0; r && r->joined && deviceId && i < MAX_ROOMS; i++)
    {
        room_t *u = room_at(i);
        size_t n = u ? strlen(u->user.userId) : 0;
        if (room_same(u, r) && strncmp(deviceId, u->user.userId, n) == 0 && deviceId[n] == '_')
        {
            *localId = deviceId + n + 1;
            return u;
        }
    }
    return NULL;
}

API int avd_video_remotecmdPublishCamera(int handle, const CCamera *camera)
{
    avd_lock();
    const char *localId = NULL;
    room_t *u = device_user(video_room(handle), camera->videodevice.device.id, &localId);
    RET(u ? publish_local(u, localId) : Err_Not_Found);
}

API int avd_video_remotecmdUnpublishCamera(int handle, const char *deviceId)
{
    avd_lock();
    stream_t *d = stream_find(video_room(handle), deviceId);
    room_t *u = d ? room_find_user(video_room(handle)->roomId, d->ownerId) : NULL;
    RET(u ? unpublish(u, deviceId) : Err_Not_Found);
}

API int avd_video_setMirror(int handle, const char *deviceId, int mirror)
{
    (void)mirror;
    avd_lock();
    room_t *r = video_room(handle);
    if (!r)
        RET(Err_Wrong_Status);
    RET(camera_index(deviceId) >= 0 || own_camera(r, deviceId) ? 0 : Err_Not_Found);
}

API int avd_video_attachRender(int handle, const char *deviceId, int render)
{
    avd_lock();
    stream_t *d = stream_find(video_room(handle), deviceId);
    if (!d || d->kind != S_CAMERA)
        RET(Err_Not_Found);
    if (!render_exists(render))
        RET(Err_Invalid_Arg);
    render_show(render, 0, deviceId);
    RET(0);
}

API int avd_video_detachRender(int handle, int render)
{
    avd_lock();
    if (!video_room(handle))
        RET(Err_Wrong_Status);
    if (!render_exists(render))
        RET(Err_Invalid_Arg);
    render_show(render, 0, "");
    RET(0);
}

API int avd_video_detachRenderWithDeviceId(int handle, const char *deviceId)
{
    avd_lock();
    if (!video_room(handle))
        RET(Err_Wrong_Status);
    renders_clear(0, deviceId);
    RET(0);
}

API int avd_video_isCameraPublished(int handle, const char *deviceId)
{
    avd_lock();
    stream_t *d = stream_find(video_room(handle), deviceId);
    RET(d && d->kind == S_CAMERA);
}

API int avd_video_updateCameraData(int handle, const char *deviceId, int level, const char *description)
{
    avd_lock();
    room_t *r = video_room(handle);
    stream_t *d = r && r->joined ? own_camera(r, deviceId) : NULL;
    if (!d)
        RET(Err_Not_Found);
    d->level = (uint32_t)level;
    cpy(d->description, description, sizeof d->description);
    module_t *m;
    FOR_OTHERS(m, K_VIDEO, r)
        if (m->cb.video.onCameraDataNotify)
            m->cb.video.onCameraDataNotify(m->handle, level, d->description, d->deviceId);
    RET(0);
}

API int avd_video_previewLocalCameraWithFakeCapturer(int handle, const CCamera *fake, int capturer, int render)
{
    avd_lock();
    room_t *r = video_room(handle);
    const char *localId = fake->videodevice.device.id;
    if (!r)
        RET(Err_Wrong_Status);
    if (render && !render_exists(render))
        RET(Err_Invalid_Arg);
    int result = fake_bind(capturer, r->handle, localId);
    if (!result && render)
        render_show(render, r->handle, localId);
    RET(result);
}

API int avd_video_publishLocalCameraWithFakeCapturer(int handle, const CCamera *fake, int capturer)
{
    avd_lock();
    room_t *r = video_room(handle);
    const char *localId = fake->videodevice.device.id;
    if (!r || !r->joined)
        RET(Err_Wrong_Status);
    if (!*localId)
        RET(Err_Invalid_Arg);
    int result = fake_bind(capturer, r->handle, localId);
    RET(result ? result : publish(r, localId, fake->type));
}

/* the machine's cameras */

API int avd_videodevice_init(int videoHandle, AVDVideoDevice_Callback *cb, int *handle)
{
    avd_lock();
    module_t *v = module_get(videoHandle, K_VIDEO);
    RET(module_init(K_VIDEODEVICE, v ? v->room : 0, cb, sizeof *cb, handle));
}

API int avd_videodevice_uninit(int handle)
{
    return module_free(handle, K_VIDEODEVICE);
}

API uint32_t avd_videodevice_getLocalCameraCount(int handle)
{
    (void)handle;
    return CAMERAS;
}

API int avd_videodevice_getLocalCamera(int handle, uint32_t index, CCamera *camera)
{
    (void)handle;
    if (index >= (uint32_t)CAMERAS)
        return Err_Invalid_Arg;
    local_camera((int)index, camera);
    return 0;
}

API uint32_t avd_videodevice_getCameraCapabilitiesCount(int handle, const char *deviceId)
{
    (void)handle;
    return camera_index(deviceId) < 0 ? 0 : CAPABILITIES;
}

API int avd_videodevice_getCameraCapabilities(int handle, const char *deviceId, uint32_t *count, CameraCapability **pt)
{
    (void)handle;
    uint32_t n = camera_index(deviceId) < 0 ? 0 : CAPABILITIES;
    if (n > *count)
        n = *count;
    for (uint32_t i = 0; i < n; i++)
        (*pt)[i] = g_capabilities[i];
    *count = n;
    return n ? 0 : Err_Not_Found;
}

API uint32_t avd_videodevice_getRemoteCameraCount(int handle, const char *userId)
{
    avd_lock();
    module_t *m = module_get(handle, K_VIDEODEVICE);
    RET(m && userId ? camera_count(room_get(m->room), userId) : 0);
}

API int avd_videodevice_getRemoteCameras(int handle, const char *userId, uint32_t *count, CCamera **pt)
{
    avd_lock();
    module_t *m = module_get(handle, K_VIDEODEVICE);
    room_t *r = m ? room_get(m->room) : NULL;
    uint32_t k = 0;
    for (stream_t *d; userId && k < *count && (d = camera_at(r, userId, k)); k++)
        to_camera(d, &(*pt)[k]);
    *count = k;
    RET(0);
}

API int avd_videodevice_setCaptureCapability(int handle, const char *deviceId, const CameraCapability *cap)
{
    avd_lock();
    module_t *m = module_get(handle, K_VIDEODEVICE);
    int i = camera_index(deviceId);
    if (i < 0)
        RET(Err_Not_Found);
    int listed = 0;
    for (uint32_t k = 0; k < CAPABILITIES; k++)
        listed |= g_capabilities[k].width == cap->width && g_capabilities[k].height == cap->height
                  && cap->maxFPS <= g_capabilities[k].maxFPS && cap->maxFPS > 0;
    if (!listed)
        RET(Err_Video_NotSupportResolution);
    g_cameras[i].cap = *cap;
    room_t *r = m ? room_get(m->room) : NULL;
    stream_t *d = r && r->joined ? own_camera(r, deviceId) : NULL;
    module_t *o;
    if (d)
        FOR_OTHERS(o, K_VIDEO, r)
            if (o->cb.video.onCameraCapabilityNotify)
                o->cb.video.onCameraCapabilityNotify(o->handle, d->deviceId, (int)cap->width, (int)cap->height, (int)cap->maxFPS);
    RET(0);
}

API int avd_videodevice_getDefaultCamera(int handle, CCamera *camera)
{
    (void)handle;
    avd_lock();
    local_camera(g_default, camera);
    RET(0);
}

API int avd_videodevice_setDefaultCamera(int handle, const char *deviceId)
{
    (void)handle;
    avd_lock();
    int i = camera_index(deviceId);
    if (i < 0)
        RET(Err_Not_Found);
    g_default = i;
    RET(0);
}

/* media statistics of a published device */

static void fourcc_name(uint32_t f, char *out)
{
    for (int i = 0; i < 4; i++)
        out[i] = (char)((f >> (8 * i)) & 0xff);
    out[4] = 0;
}

API int avd_room_getMediaStats(int handle, const char *deviceId, MediaStats *stats)
{
    avd_lock();
    room_t *r = room_get(handle);
    stream_t *d = stream_find(r, deviceId);
    memset(stats, 0, sizeof *stats);
    if (!d)
        RET(Err_Not_Found);
    cpy(stats->media_type, d->kind == S_AUDIO ? "audio" : "video", sizeof stats->media_type);
    const frame_t *f = d->kind == S_AUDIO ? NULL : frame_of(room_find_user(r->roomId, d->ownerId), d->localId);
    if (f)
    {
        fourcc_name(f->format, stats->codec_name);
        stats->frame_width = f->width;
        stats->frame_height = f->height;
    }
    RET(0);
}
