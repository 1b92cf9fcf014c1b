/*
 * Stand-in for the native AVD SDK: video renders and fake video capturers.
 * Nothing is drawn: a render keeps the last frame it was shown, raw, for captureImage.
 */
#include <stdio.h>
#include <stdlib.h>
#include "avd_stub.h"

#define MAX_RENDERS 64
#define MAX_CAPTURERS 32

typedef struct
{
    int handle;
    void *window;
    int scaling;
    int capture;
    int room;                      /* previewing room handle's local camera, or 0 for a published device */
    char deviceId[256];
    frame_t frame;
} render_t;

typedef struct
{
    int handle;
    uint32_t fourcc;
    int isScreen;
    AVDFakeVideo_Callback cb;
    int running;
    int room;                      /* the room handle whose camera localId it captures for */
    char localId[64];
    frame_t frame;
} capturer_t;

static render_t g_renders[MAX_RENDERS];
static capturer_t g_capturers[MAX_CAPTURERS];

static render_t *render_get(int handle)
{
    for (int i = 0; handle && i < MAX_RENDERS; i++)
        if (g_renders[i].handle == handle)
            return &g_renders[i];
    return NULL;
}

static capturer_t *capturer_get(int handle)
{
    for (int i = 0; handle && i < MAX_CAPTURERS; i++)
        if (g_capturers[i].handle == handle)
            return &g_capturers[i];
    return NULL;
}

static void frame_set(frame_t *f, uint32_t format, int w, int h, const void *data, uint32_t len)
{
    unsigned char *copy = malloc(len ? len : 1);
    memcpy(copy, data, len);
    free(f->data);
    f->data = copy;
    f->format = format;
    f->width = w;
    f->height = h;
    f->len = len;
}

int render_exists(int render) { return render_get(render) != NULL; }

void render_show(int render, int room, const char *deviceId)
{
    render_t *v = render_get(render);
    v->room = room;
    cpy(v->deviceId, deviceId, sizeof v->deviceId);
}

/* renders showing deviceId (every device when NULL) of room (0: published devices) stop */
void renders_clear(int room, const char *deviceId)
{
    for (int i = 0; i < MAX_RENDERS; i++)
        if (g_renders[i].handle && g_renders[i].room == room && (!deviceId || strcmp(g_renders[i].deviceId, deviceId) == 0))
            g_renders[i].deviceId[0] = 0;
}

const frame_t *frame_of(room_t *owner, const char *localId)
{
    for (int i = 0; owner && i < MAX_CAPTURERS; i++)
    {
        capturer_t *c = &g_capturers[i];
        if (c->handle && c->room == owner->handle && strcmp(c->localId, localId) == 0 && c->frame.len)
            return &c->frame;
    }
    return NULL;
}

int fake_bind(int capturer, int room, const char *localId)
{
    capturer_t *c = capturer_get(capturer);
    if (!c)
        return Err_Invalid_Arg;
    if (!c->running && !(c->cb.onStart && c->cb.onStart()))
        return Err_Failure;
    c->running = 1;
    c->room = room;
    cpy(c->localId, localId, sizeof c->localId);
    return 0;
}

void fake_unbind_room(int room)
{
    for (int i = 0; i < MAX_CAPTURERS; i++)
        if (g_capturers[i].handle && g_capturers[i].room == room)
            g_capturers[i].room = 0;
}

/* the capturer's frame reaches the renders that show its camera */
static void frame_out(capturer_t *c)
{
    room_t *owner = room_get(c->room);
    char published[256] = "";
    if (owner && owner->joined)
        snprintf(published, sizeof published, "%s_%s", owner->user.userId, c->localId);
    for (int i = 0; owner && i < MAX_RENDERS; i++)
    {
        render_t *v = &g_renders[i];
        if (v->handle && *v->deviceId && ((v->room == c->room && strcmp(v->deviceId, c->localId) == 0)
                                          || (v->room == 0 && strcmp(v->deviceId, published) == 0)))
            frame_set(&v->frame, c->frame.format, c->frame.width, c->frame.height, c->frame.data, c->frame.len);
    }
    if (*published)
        record_frame(owner, c->localId, &c->frame);
}

#define FOURCC(a, b, c, d) ((uint32_t)(a) | ((uint32_t)(b) << 8) | ((uint32_t)(c) << 16) | ((uint32_t)(d) << 24))

/* bytes of a w x h frame in that format, 0 for a compressed one, -1 for an unknown one */
static long frame_size(uint32_t f, long w, long h)
{
    if (f == FOURCC('I', '4', '2', '0') || f == FOURCC('Y', 'V', '1', '2') || f == FOURCC('N', 'V', '1', '2') || f == FOURCC('N', 'V', '2', '1'))
        return w * h + ((w + 1) / 2) * ((h + 1) / 2) * 2;
    if (f == FOURCC('Y', 'U', 'Y', '2') || f == FOURCC('U', 'Y', 'V', 'Y'))
        return ((w + 1) / 2) * 4 * h;
    if (f == FOURCC('A', 'R', 'G', 'B'))
        return w * h * 4;
    if (f == FOURCC('2', '4', 'B', 'G'))
        return w * h * 3;
    return f == FOURCC('M', 'J', 'P', 'G') ? 0 : -1;
}

API int avd_render_create(int *handle, void *window, int fullscreen, int gdi)
{
    (void)fullscreen, (void)gdi;
    avd_lock();
    *handle = 0;
    if (!window)
        RET(Err_Invalid_Arg);
    for (int i = 0; i < MAX_RENDERS; i++)
        if (!g_renders[i].handle)
        {
            memset(&g_renders[i], 0, sizeof g_renders[i]);
            g_renders[i].handle = *handle = new_handle();
            g_renders[i].window = window;
            g_renders[i].scaling = 1;
            RET(0);
        }
    RET(Err_Failure);
}

API int avd_render_destory(int handle)
{
    avd_lock();
    render_t *v = render_get(handle);
    if (!v)
        RET(Err_Not_Found);
    free(v->frame.data);
    memset(v, 0, sizeof *v);
    RET(0);
}

API int avd_render_updateSize(int handle)
{
    avd_lock();
    RET(render_get(handle) ? 0 : Err_Not_Found);
}

API int avd_render_setScalingType(int handle, int type)
{
    avd_lock();
    render_t *v = render_get(handle);
    if (!v)
        RET(Err_Not_Found);
    if (type < 1 || type > 3)
        RET(Err_Invalid_Arg);
    v->scaling = type;
    RET(0);
}

API int avd_render_enableCapture(int handle, int enable)
{
    avd_lock();
    render_t *v = render_get(handle);
    if (!v)
        RET(Err_Not_Found);
    v->capture = enable != 0;
    RET(0);
}

API int avd_render_captureImage(int handle, const char *file, int quality)
{
    (void)quality;
    avd_lock();
    render_t *v = render_get(handle);
    if (!v)
        RET(Err_Not_Found);
    if (!v->capture)
        RET(Err_Wrong_Status);
    if (!v->frame.len)
        RET(Err_Not_Available);
    FILE *f = file ? fopen(file, "wb") : NULL;
    if (!f)
        RET(Err_Invalid_Arg);
    size_t n = fwrite(v->frame.data, 1, v->frame.len, f);
    fclose(f);
    RET(n == v->frame.len ? 0 : Err_Failure);
}

API int avd_fakeVideoCapturer_create(int *handle, uint32_t fourcc, int isScreen, AVDFakeVideo_Callback *cb)
{
    avd_lock();
    for (int i = 0; cb && i < MAX_CAPTURERS; i++)
        if (!g_capturers[i].handle)
        {
            capturer_t *c = &g_capturers[i];
            memset(c, 0, sizeof *c);
            c->handle = *handle = new_handle();
            c->fourcc = fourcc;
            c->isScreen = isScreen;
            c->cb = *cb;
            RET(0);
        }
    RET(Err_Failure);
}

API int avd_fakeVideoCapturer_destory(int handle)
{
    avd_lock();
    capturer_t *c = capturer_get(handle);
    if (!c)
        RET(Err_Not_Found);
    if (c->running && c->cb.onStop)
        c->cb.onStop();
    free(c->frame.data);
    memset(c, 0, sizeof *c);
    RET(0);
}

API int avd_fakeVideoisRunning(int handle)
{
    avd_lock();
    capturer_t *c = capturer_get(handle);
    RET(c && c->running);
}

API int avd_fakeVideoCapturer_inputCapturedFrame(int handle, uint64_t ts, uint32_t format, int w, int h, const void *data, int len, int rotation, int mirror)
{
    (void)ts, (void)rotation, (void)mirror;
    avd_lock();
    capturer_t *c = capturer_get(handle);
    if (!c || !c->running)
        RET(Err_Wrong_Status);
    long size = frame_size(format, w, h);
    if (w <= 0 || h <= 0 || !data || len <= 0 || size < 0 || (size && size != len))
        RET(Err_Invalid_Arg);
    frame_set(&c->frame, format, w, h, data, (uint32_t)len);
    frame_out(c);
    RET(0);
}

API int avd_fakeVideoCapturer_inputEncodedFrame(int handle, uint64_t ts, int w, int h, const void *sample, int size)
{
    (void)ts;
    avd_lock();
    capturer_t *c = capturer_get(handle);
    if (!c || !c->running)
        RET(Err_Wrong_Status);
    if (w <= 0 || h <= 0 || !sample || size <= 0)
        RET(Err_Invalid_Arg);
    frame_set(&c->frame, c->fourcc, w, h, sample, (uint32_t)size);
    frame_out(c);
    RET(0);
}
