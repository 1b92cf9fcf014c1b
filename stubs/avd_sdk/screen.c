/*
 * Stand-in for the native AVD SDK and its server: screen sharing and the screen
 * recorder. The screens are two fixed windows; nothing is captured.
 */
#include <stdio.h>
#include "avd_stub.h"

static const struct { const char *id; int type; } g_windows[] = {{"screen0", 1}, {"window1", 2}};
#define WINDOWS (int)(sizeof g_windows / sizeof g_windows[0])

static int window_index(const char *id)
{
    for (int i = 0; id && i < WINDOWS; i++)
        if (strcmp(g_windows[i].id, id) == 0)
            return i;
    return -1;
}

static void local_window(int i, CScreenWindow *w)
{
    memset(w, 0, sizeof *w);
    cpy(w->videodevice.device.id, g_windows[i].id, sizeof w->videodevice.device.id);
    cpy(w->videodevice.device.realid, g_windows[i].id, sizeof w->videodevice.device.realid);
    cpy(w->videodevice.device.name, g_windows[i].id, sizeof w->videodevice.device.name);
    w->videodevice.device.status = ds_ready;
    w->type = g_windows[i].type;
}

static void to_window(const stream_t *d, CScreenWindow *w)
{
    memset(w, 0, sizeof *w);
    cpy(w->videodevice.device.id, d->deviceId, sizeof w->videodevice.device.id);
    cpy(w->videodevice.device.realid, d->localId, sizeof w->videodevice.device.realid);
    cpy(w->videodevice.device.name, d->name, sizeof w->videodevice.device.name);
    w->videodevice.device.status = ds_published;
    w->videodevice.level = d->level;
    w->type = d->type;
}

static room_t *screen_room(int handle)
{
    module_t *m = module_get(handle, K_SCREEN);
    room_t *r = m ? room_get(m->room) : NULL;
    return r && r->joined ? r : NULL;
}

static void screen_end(room_t *r, stream_t *d, int notify)
{
    CScreenWindow w;
    to_window(d, &w);
    w.videodevice.device.status = ds_none;
    subs_drop(r, K_SCREEN, d->deviceId);
    renders_clear(0, d->deviceId);
    d->used = 0;
    module_t *m;
    FOR_OTHERS(m, K_SCREEN, r)
    {
        if (notify && m->cb.screen.onUnpublishScreenNotify)
            m->cb.screen.onUnpublishScreenNotify(m->handle, &w);
        if (notify && m->cb.screen.onScreenStatusNotify)
            m->cb.screen.onScreenStatusNotify(m->handle, ds_none, w.videodevice.device.id);
    }
}

void screen_left(room_t *r)
{
    stream_t *d = stream_at(r, S_SCREEN, r->user.userId, 0);
    if (d)
        screen_end(r, d, 0);
    r->user.status &= ~ST_SCREEN_ON;
    module_t *self = module_of(r, K_SCREEN);
    if (self)
        self->nsubs = 0;
}

static int publish(module_t *self, room_t *r, const char *winId)
{
    int i = window_index(winId);
    stream_t *d = NULL;
    int result = i < 0 ? Err_Not_Found : stream_at(r, S_SCREEN, r->user.userId, 0) ? Err_Duplicate_Publish : 0;
    if (!result && !(d = stream_add(r, S_SCREEN, winId)))
        result = Err_Failure;
    if (d)
        d->type = g_windows[i].type;
    if (self->cb.screen.onPublishScreenResult)
        self->cb.screen.onPublishScreenResult(self->handle, result, d ? d->deviceId : winId);
    if (result)
        return result;
    CScreenWindow w;
    to_window(d, &w);
    module_t *m;
    FOR_OTHERS(m, K_SCREEN, r)
    {
        if (m->cb.screen.onPublishScreenNotify)
            m->cb.screen.onPublishScreenNotify(m->handle, &w);
        if (m->cb.screen.onScreenStatusNotify)
            m->cb.screen.onScreenStatusNotify(m->handle, ds_published, d->deviceId);
    }
    user_status(r, r->user.status | ST_SCREEN_ON);
    return 0;
}

static int unpublish(module_t *self, room_t *r)
{
    stream_t *d = stream_at(r, S_SCREEN, r->user.userId, 0);
    char deviceId[256] = "";
    if (d)
    {
        cpy(deviceId, d->deviceId, sizeof deviceId);
        screen_end(r, d, 1);
    }
    int result = d ? 0 : Err_Wrong_Status;
    if (self->cb.screen.onUnpublishScreenResult)
        self->cb.screen.onUnpublishScreenResult(self->handle, result, deviceId);
    if (!result)
        user_status(r, r->user.status & ~ST_SCREEN_ON);
    return result;
}

API int avd_screen_init(int room, AVDScreen_Callback *cb, int *handle)
{
    return module_init(K_SCREEN, room, cb, sizeof *cb, handle);
}

API int avd_screen_uninit(int handle)
{
    return module_free(handle, K_SCREEN);
}

API int avd_screen_publishScreen(int handle, const CScreenWindow *win)
{
    avd_lock();
    room_t *r = screen_room(handle);
    RET(r ? publish(module_get(handle, K_SCREEN), r, win->videodevice.device.id) : Err_Wrong_Status);
}

API int avd_screen_unpublishScreen(int handle)
{
    avd_lock();
    room_t *r = screen_room(handle);
    RET(r ? unpublish(module_get(handle, K_SCREEN), r) : Err_Wrong_Status);
}

API int avd_screen_swithToScreen(int handle, const char *winId)
{
    avd_lock();
    room_t *r = screen_room(handle);
    module_t *m = module_get(handle, K_SCREEN);
    if (!r || !stream_at(r, S_SCREEN, r->user.userId, 0))
        RET(Err_Wrong_Status);
    if (window_index(winId) < 0)
        RET(Err_Not_Found);
    unpublish(m, r);
    RET(publish(m, r, winId));
}

API int avd_screen_subscribe(int handle, const char *deviceId)
{
    avd_lock();
    module_t *m = module_get(handle, K_SCREEN);
    room_t *r = screen_room(handle);
    stream_t *d = stream_find(r, deviceId);
    int result = !r ? Err_Wrong_Status : !d || d->kind != S_SCREEN ? Err_Not_Found : sub_add(m, deviceId);
    if (m && m->cb.screen.onSubscribeResult)
        m->cb.screen.onSubscribeResult(handle, result, deviceId);
    RET(result);
}

API int avd_screen_unsubscribe(int handle, const char *deviceId)
{
    avd_lock();
    module_t *m = module_get(handle, K_SCREEN);
    int result = m ? sub_remove(m, deviceId) : Err_Wrong_Status;
    if (m && m->cb.screen.onUnsubscribeResult)
        m->cb.screen.onUnsubscribeResult(handle, result, deviceId);
    RET(result);
}

API int avd_screen_getPublishedScreenCount(int handle)
{
    avd_lock();
    room_t *r = screen_room(handle);
    int n = 0;
    while (stream_at(r, S_SCREEN, NULL, n))
        n++;
    RET(n);
}

API int avd_screen_getPublishedScreen(int handle, uint32_t index, CScreenWindow *win)
{
    avd_lock();
    stream_t *d = stream_at(screen_room(handle), S_SCREEN, NULL, (int)index);
    if (!d)
        RET(Err_Invalid_Arg);
    to_window(d, win);
    RET(0);
}

API int avd_screen_getSubscribedScreenCount(int handle)
{
    avd_lock();
    module_t *m = module_get(handle, K_SCREEN);
    RET(m ? m->nsubs : 0);
}

API int avd_screen_getSubscribedScreen(int handle, uint32_t index, CScreenWindow *win)
{
    avd_lock();
    module_t *m = module_get(handle, K_SCREEN);
    stream_t *d = m && index < (uint32_t)m->nsubs ? stream_find(screen_room(handle), m->subs[index]) : NULL;
    if (!d)
        RET(Err_Invalid_Arg);
    to_window(d, win);
    RET(0);
}

API int avd_screen_attachRender(int handle, const char *deviceId, int render)
{
    avd_lock();
    stream_t *d = stream_find(screen_room(handle), deviceId);
    if (!d || d->kind != S_SCREEN)
        RET(Err_Not_Found);
    if (!render_exists(render))
        RET(Err_Invalid_Arg);
    render_show(render, 0, deviceId);
    RET(0);
}

API int avd_screen_detachRender(int handle, int render)
{
    avd_lock();
    if (!module_get(handle, K_SCREEN))
        RET(Err_Wrong_Status);
    if (!render_exists(render))
        RET(Err_Invalid_Arg);
    render_show(render, 0, "");
    RET(0);
}

API int avd_screen_detachRenderWithDeviceId(int handle, const char *deviceId)
{
    avd_lock();
    if (!module_get(handle, K_SCREEN))
        RET(Err_Wrong_Status);
    renders_clear(0, deviceId);
    RET(0);
}

API uint32_t avd_screen_getScreenWindowCount(int handle)
{
    (void)handle;
    return WINDOWS;
}

API int avd_screen_getScreenWindow(int handle, uint32_t index, CScreenWindow *win)
{
    (void)handle;
    if (index >= (uint32_t)WINDOWS)
        return Err_Invalid_Arg;
    local_window((int)index, win);
    return 0;
}

API int avd_getScreenWindows(int *size, CScreenWindow **pt)
{
    for (int i = 0; i < WINDOWS; i++)
        local_window(i, &(*pt)[i]);
    *size = WINDOWS;
    return 0;
}

/* annotation needs one's own published screen, or for another's a subscribed one */
static int annotation(int handle, const char *screenId, int own)
{
    avd_lock();
    room_t *r = screen_room(handle);
    stream_t *d = stream_find(r, screenId);
    if (!d || d->kind != S_SCREEN)
        RET(Err_Wrong_Status);
    int mine = strcmp(d->ownerId, r->user.userId) == 0;
    RET(own ? (mine ? 0 : Err_Wrong_Status) : sub_find(module_get(handle, K_SCREEN), screenId) >= 0 ? 0 : Err_Wrong_Status);
}

API int avd_screen_startAnnotation(int handle, const char *screenId) { return annotation(handle, screenId, 1); }
API int avd_screen_stopAnnotation(int handle, const char *screenId) { return annotation(handle, screenId, 1); }

API int avd_screen_startOtherAnnotation(int handle, const char *screenId, int render)
{
    avd_lock();
    RET(render_exists(render) ? annotation(handle, screenId, 0) : Err_Invalid_Arg);
}

API int avd_screen_setAnnotationBarPosition(int handle, int x, int y)
{
    (void)x, (void)y;
    avd_lock();
    RET(module_get(handle, K_SCREEN) ? 0 : Err_Wrong_Status);
}

/* the screen recorder: its file is created and stays empty, there is no screen to capture */

#define MAX_RECORDERS 8
static struct { int handle; char file[512]; int started, paused; } g_recorders[MAX_RECORDERS];

static int recorder_index(int handle)
{
    for (int i = 0; handle && i < MAX_RECORDERS; i++)
        if (g_recorders[i].handle == handle)
            return i;
    return -1;
}

API int avd_screenrecorder_create(int *handle)
{
    avd_lock();
    *handle = 0;
    int i = 0;
    while (i < MAX_RECORDERS && g_recorders[i].handle)
        i++;
    if (i == MAX_RECORDERS)
        RET(Err_Failure);
    memset(&g_recorders[i], 0, sizeof g_recorders[i]);
    g_recorders[i].handle = *handle = new_handle();
    RET(0);
}

API int avd_screenrecorder_destroy(int handle)
{
    avd_lock();
    int i = recorder_index(handle);
    if (i < 0)
        RET(Err_Not_Found);
    g_recorders[i].handle = 0;
    RET(0);
}

API int avd_screenrecorder_setRecorderFile(int handle, const char *file)
{
    avd_lock();
    int i = recorder_index(handle);
    if (i < 0)
        RET(Err_Not_Found);
    cpy(g_recorders[i].file, file, sizeof g_recorders[i].file);
    RET(0);
}

static int setting(int handle, int valid)
{
    avd_lock();
    RET(recorder_index(handle) < 0 ? Err_Not_Found : valid ? 0 : Err_Invalid_Arg);
}

API int avd_screenrecorder_setVideoFps(int handle, uint32_t fps) { return setting(handle, fps > 0); }
API int avd_screenrecorder_setVideoBitRate(int handle, uint32_t bitRate) { return setting(handle, bitRate > 0); }
API int avd_screenrecorder_setVideoResolution(int handle, uint32_t w, uint32_t h) { return setting(handle, w > 0 && h > 0); }
API int avd_screenrecorder_setRecordedAudio(int handle, int type) { return setting(handle, type >= 0 && type <= 3); }

API int avd_screenrecorder_setRecordedScreen(int handle, const CScreenWindow *win)
{
    avd_lock();
    if (recorder_index(handle) < 0)
        RET(Err_Not_Found);
    RET(window_index(win->videodevice.device.id) < 0 ? Err_Not_Found : 0);
}

API int avd_screenrecorder_startScreenRecord(int handle)
{
    avd_lock();
    int i = recorder_index(handle);
    if (i < 0)
        RET(Err_Not_Found);
    if (!*g_recorders[i].file)
        RET(Err_Invalid_Arg);
    if (g_recorders[i].started)
        RET(Err_Wrong_Status);
    FILE *f = fopen(g_recorders[i].file, "wb");
    if (!f)
        RET(Err_Invalid_Arg);
    fclose(f);
    g_recorders[i].started = 1;
    g_recorders[i].paused = 0;
    RET(0);
}

static int recorder_state(int handle, int paused, int stop)
{
    avd_lock();
    int i = recorder_index(handle);
    if (i < 0)
        RET(Err_Not_Found);
    if (!g_recorders[i].started)
        RET(Err_Wrong_Status);
    g_recorders[i].paused = paused;
    g_recorders[i].started = !stop;
    RET(0);
}

API int avd_screenrecorder_pauseScreenRecord(int handle) { return recorder_state(handle, 1, 0); }
API int avd_screenrecorder_restoreScreenRecord(int handle) { return recorder_state(handle, 0, 0); }
API int avd_screenrecorder_stopScreenRecord(int handle) { return recorder_state(handle, 0, 1); }

API int avd_screenrecorder_isStarted(int handle)
{
    avd_lock();
    int i = recorder_index(handle);
    RET(i >= 0 && g_recorders[i].started);
}
