/*
 * Stand-in for the native AVD SDK and its server: room handles, joining and leaving,
 * and the table of module handles bound to a room handle.
 */
#include <stdio.h>
#include <stdlib.h>
#include "avd_stub.h"

static room_t *g_rooms[MAX_ROOMS];
static module_t g_modules[MAX_MODULES];
static uint32_t g_joinSeq;

room_t *room_at(int i) { return g_rooms[i]; }

room_t *room_get(int handle)
{
    for (int i = 0; handle && i < MAX_ROOMS; i++)
        if (g_rooms[i] && g_rooms[i]->handle == handle)
            return g_rooms[i];
    return NULL;
}

int room_same(room_t *a, room_t *b)
{
    return a && b && a->joined && b->joined && strcmp(a->roomId, b->roomId) == 0;
}

room_t *room_find_user(const char *roomId, const char *userId)
{
    for (int i = 0; userId && i < MAX_ROOMS; i++)
    {
        room_t *r = g_rooms[i];
        if (r && r->joined && strcmp(r->roomId, roomId) == 0 && strcmp(r->user.userId, userId) == 0)
            return r;
    }
    return NULL;
}

module_t *module_at(int i) { return g_modules[i].handle ? &g_modules[i] : NULL; }

/* a new module handle of that kind on the room handle, its callbacks copied */
int module_init(int kind, int room, const void *cb, size_t cbsize, int *handle)
{
    avd_lock();
    for (int i = 0; room_get(room) && i < MAX_MODULES; i++)
        if (!g_modules[i].handle)
        {
            module_t *m = &g_modules[i];
            memset(m, 0, sizeof *m);
            m->handle = *handle = new_handle();
            m->kind = kind;
            m->room = room;
            if (cb)
                memcpy(&m->cb, cb, cbsize);
            RET(0);
        }
    RET(Err_Invalid_Arg);
}

module_t *module_get(int handle, int kind)
{
    for (int i = 0; handle && i < MAX_MODULES; i++)
        if (g_modules[i].handle == handle && g_modules[i].kind == kind)
            return &g_modules[i];
    return NULL;
}

room_t *room_of(int handle)
{
    room_t *r = room_get(handle);
    for (int i = 0; !r && handle && i < MAX_MODULES; i++)
        if (g_modules[i].handle == handle)
            r = room_get(g_modules[i].room);
    return r;
}

int module_free(int handle, int kind)
{
    avd_lock();
    module_t *m = module_get(handle, kind);
    if (!m)
        RET(Err_Not_Found);
    m->handle = 0;
    RET(0);
}

void modules_free_room(int room)
{
    for (int i = 0; i < MAX_MODULES; i++)
        if (g_modules[i].handle && g_modules[i].room == room)
            g_modules[i].handle = 0;
}

module_t *module_of(room_t *r, int kind)
{
    for (int i = 0; r && i < MAX_MODULES; i++)
        if (g_modules[i].handle && g_modules[i].kind == kind && g_modules[i].room == r->handle)
            return &g_modules[i];
    return NULL;
}

int sub_find(module_t *m, const char *id)
{
    for (int i = 0; id && i < m->nsubs; i++)
        if (strcmp(m->subs[i], id) == 0)
            return i;
    return -1;
}

int sub_add(module_t *m, const char *id)
{
    if (sub_find(m, id) >= 0)
        return 0;
    if (m->nsubs == MAX_SUBS)
        return Err_Failure;
    cpy(m->subs[m->nsubs++], id, sizeof m->subs[0]);
    return 0;
}

int sub_remove(module_t *m, const char *id)
{
    int i = sub_find(m, id);
    if (i < 0)
        return Err_Not_Found;
    memmove(m->subs[i], m->subs[i + 1], (size_t)(--m->nsubs - i) * sizeof m->subs[0]);
    return 0;
}

/* every module of that kind in r's room stops subscribing to id */
void subs_drop(room_t *r, int kind, const char *id)
{
    for (int i = 0; i < MAX_MODULES; i++)
        if (g_modules[i].handle && g_modules[i].kind == kind && room_same(room_get(g_modules[i].room), r))
            sub_remove(&g_modules[i], id);
}

stream_t *stream_find(room_t *r, const char *deviceId)
{
    srvroom_t *s = r && r->joined ? srvroom_find(r->roomId) : NULL;
    for (int i = 0; s && deviceId && i < MAX_STREAMS; i++)
        if (s->streams[i].used && strcmp(s->streams[i].deviceId, deviceId) == 0)
            return &s->streams[i];
    return NULL;
}

/* the n-th device of that kind published in r's room, by owner or by anyone (owner NULL) */
stream_t *stream_at(room_t *r, int kind, const char *owner, int n)
{
    srvroom_t *s = r && r->joined ? srvroom_find(r->roomId) : NULL;
    for (int i = 0; s && i < MAX_STREAMS; i++)
    {
        stream_t *d = &s->streams[i];
        if (d->used && d->kind == kind && (!owner || strcmp(d->ownerId, owner) == 0) && n-- == 0)
            return d;
    }
    return NULL;
}

/* publishes r's local device localId as <userId>_<localId> */
stream_t *stream_add(room_t *r, int kind, const char *localId)
{
    srvroom_t *s = r && r->joined ? srvroom_find(r->roomId) : NULL;
    for (int i = 0; s && i < MAX_STREAMS; i++)
        if (!s->streams[i].used)
        {
            stream_t *d = &s->streams[i];
            memset(d, 0, sizeof *d);
            d->used = 1;
            d->kind = kind;
            cpy(d->localId, localId, sizeof d->localId);
            cpy(d->name, localId, sizeof d->name);
            snprintf(d->deviceId, sizeof d->deviceId, "%s_%s", r->user.userId, localId);
            cpy(d->ownerId, r->user.userId, sizeof d->ownerId);
            return d;
        }
    return NULL;
}

void stream_remove(room_t *r, const char *deviceId)
{
    stream_t *d = stream_find(r, deviceId);
    if (d)
        d->used = 0;
}

static void room_leave(room_t *r, int reason)
{
    if (!r->joined)
        return;
    audio_left(r);
    video_left(r);
    screen_left(r);
    user_left(r, reason);
    r->joined = 0;
}

static void room_free(room_t *r)
{
    room_leave(r, 0);
    modules_free_room(r->handle);
    renders_clear(r->handle, NULL);
    fake_unbind_room(r->handle);
    for (int i = 0; i < MAX_ROOMS; i++)
        if (g_rooms[i] == r)
            g_rooms[i] = NULL;
    free(r);
}

void rooms_destroy_all(void)
{
    for (int i = 0; i < MAX_ROOMS; i++)
        if (g_rooms[i])
            room_free(g_rooms[i]);
}

API int avd_room_init(const char *roomId, AVDRoom_Callback *cb, int *handle)
{
    avd_lock();
    *handle = 0;
    if (!engine_working())
        RET(Err_Not_Initialized);
    if (!roomId || !*roomId || !cb)
        RET(Err_Invalid_Arg);
    for (int i = 0; i < MAX_ROOMS; i++)
        if (!g_rooms[i])
        {
            room_t *r = calloc(1, sizeof *r);
            r->handle = new_handle();
            cpy(r->roomId, roomId, sizeof r->roomId);
            r->cb = *cb;
            g_rooms[i] = r;
            *handle = r->handle;
            RET(0);
        }
    RET(Err_Failure);
}

API int avd_room_uninit(int handle)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r)
        RET(Err_Not_Found);
    room_free(r);
    RET(0);
}

static int join_check(room_t *r, int rejoin)
{
    srvroom_t *s = srvroom_find(r->roomId);
    if (!s)
        return Err_Room_None;
    if (s->info.status == rs_closed)
        return Err_Room_Close;
    const char *conf = s->info.confPassword, *host = s->info.hostPassword;
    if (*conf && strcmp(r->password, conf) != 0 && !(*host && strcmp(r->password, host) == 0))
        return Err_Auth_Failed;
    if (rejoin)
        return 0;
    if (room_find_user(r->roomId, r->user.userId))
        return Err_User_DuplicateJoin;
    uint32_t n = 0;
    for (int i = 0; i < MAX_ROOMS; i++)
        if (g_rooms[i] && g_rooms[i]->joined && strcmp(g_rooms[i]->roomId, r->roomId) == 0)
            n++;
    if (s->info.maxAttendee && n >= s->info.maxAttendee)
        return Err_Room_OutofUser;
    return 0;
}

static int room_connect(room_t *r, int rejoin)
{
    if (r->cb.onConnectionStatus)
        r->cb.onConnectionStatus(r->handle, cs_connecting);
    int result = join_check(r, rejoin);
    if (r->cb.onConnectionStatus)
        r->cb.onConnectionStatus(r->handle, result ? cs_connectFailed : cs_connected);
    if (!result && !r->joined)
    {
        r->joined = r->wasJoined = 1;
        r->seq = ++g_joinSeq;
        user_joined(r);
    }
    if (r->cb.onJoinResult)
        r->cb.onJoinResult(r->handle, result);
    return result;
}

API int avd_room_join(int handle, const User *user, const char *password, void (*joinResult)(int))
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r || !user || !*user->userId)
        RET(Err_Invalid_Arg);
    if (r->joined)
        RET(Err_Wrong_Status);
    memset(&r->user, 0, sizeof r->user);
    cpy(r->user.userId, user->userId, sizeof r->user.userId);
    memcpy(r->user.userName, user->userName, sizeof r->user.userName);
    r->user.userName[sizeof r->user.userName - 1] = 0;
    cpy(r->password, password, sizeof r->password);
    int result = room_connect(r, 0);
    if (joinResult)
        joinResult(result);
    RET(result);
}

API int avd_room_reJoin(int handle)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r)
        RET(Err_Invalid_Arg);
    if (!r->wasJoined)
        RET(Err_Wrong_Status);
    RET(room_connect(r, r->joined));
}

API int avd_room_leave(int handle, int reason)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r)
        RET(Err_Invalid_Arg);
    if (!r->joined)
        RET(Err_Wrong_Status);
    room_leave(r, reason);
    RET(0);
}

API int avd_room_close(int handle)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r || !r->joined)
        RET(Err_Wrong_Status);
    srvroom_t *s = srvroom_find(r->roomId);
    if (s)
        s->info.status = rs_closed;
    room_t *in[MAX_ROOMS];
    int n = 0;
    for (int i = 0; i < MAX_ROOMS; i++)
        if (room_same(g_rooms[i], r))
            in[n++] = g_rooms[i];
    for (int i = 0; i < n; i++)
        audio_left(in[i]), video_left(in[i]), screen_left(in[i]);
    for (int i = 0; i < n; i++)
        in[i]->joined = 0;
    for (int i = 0; i < n; i++)
    {
        if (in[i]->cb.onRoomStatusNotify)
            in[i]->cb.onRoomStatusNotify(in[i]->handle, rs_closed);
        if (in[i] != r && in[i]->cb.onLeaveIndication)
            in[i]->cb.onLeaveIndication(in[i]->handle, Err_Room_Close, r->user.userId);
    }
    RET(0);
}

API int avd_room_kickoutUser(int handle, int reason, const char *userId)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r || !r->joined)
        RET(Err_Wrong_Status);
    room_t *k = room_find_user(r->roomId, userId);
    if (!k)
        RET(Err_Not_Found);
    room_leave(k, reason);
    if (k->cb.onLeaveIndication)
        k->cb.onLeaveIndication(k->handle, reason, r->user.userId);
    RET(0);
}

static int room_string(int handle, char *buf, uint32_t *len, size_t field)
{
    avd_lock();
    room_t *r = room_get(handle);
    srvroom_t *s = r ? srvroom_find(r->roomId) : NULL;
    if (!r || !buf || !len)
        RET(Err_Invalid_Arg);
    cpy(buf, field == 0 ? r->roomId : s ? (const char *)&s->info + field : "", *len);
    *len = (uint32_t)strlen(buf);
    RET(s || field == 0 ? 0 : Err_Room_None);
}

API int avd_room_getRoomId(int handle, char *buf, uint32_t *len)
{
    return room_string(handle, buf, len, 0);
}

API int avd_room_getRoomName(int handle, char *buf, uint32_t *len)
{
    return room_string(handle, buf, len, offsetof(RoomInfo, roomName));
}

API int avd_room_getAppRoomId(int handle, char *buf, uint32_t *len)
{
    return room_string(handle, buf, len, offsetof(RoomInfo, appRoomId));
}

API int avd_room_getRoomTopic(int handle, char *buf, uint32_t *len)
{
    return room_string(handle, buf, len, offsetof(RoomInfo, roomTopic));
}

API int avd_room_getRoomInfo(int handle, RoomInfo *info)
{
    avd_lock();
    room_t *r = room_get(handle);
    srvroom_t *s = r ? srvroom_find(r->roomId) : NULL;
    if (!s)
        RET(Err_Room_None);
    *info = s->info;
    RET(0);
}

/* room state */

static void notify_room(room_t *r, int status, const char *key, const char *value)
{
    for (int i = 0; i < MAX_ROOMS; i++)
    {
        room_t *o = g_rooms[i];
        if (!o || !(o == r || room_same(o, r)))
            continue;
        if (key && o->cb.onAppDataNotify)
            o->cb.onAppDataNotify(o->handle, key, value);
        if (!key && o->cb.onRoomStatusNotify)
            o->cb.onRoomStatusNotify(o->handle, status);
    }
}

API int avd_room_updateRoomStatus(int handle, int status)
{
    avd_lock();
    room_t *r = room_get(handle);
    srvroom_t *s = r && r->joined ? srvroom_find(r->roomId) : NULL;
    if (!s)
        RET(Err_Wrong_Status);
    if (status < rs_scheduled || status > rs_closed)
        RET(Err_Invalid_Arg);
    s->info.status = status;
    notify_room(r, status, NULL, NULL);
    RET(0);
}

API int avd_room_getRoomStatus(int handle)
{
    avd_lock();
    room_t *r = room_get(handle);
    srvroom_t *s = r ? srvroom_find(r->roomId) : NULL;
    RET(s ? s->info.status : rs_closed);
}

API int avd_room_updateAppData(int handle, const char *key, const char *value)
{
    avd_lock();
    room_t *r = room_get(handle);
    srvroom_t *s = r && r->joined ? srvroom_find(r->roomId) : NULL;
    if (!s)
        RET(Err_Wrong_Status);
    if (!key || !*key)
        RET(Err_Invalid_Arg);
    int slot = -1;
    for (int i = 0; i < MAX_APPDATA && slot < 0; i++)
        if (strcmp(s->appdata[i].key, key) == 0)
            slot = i;
    for (int i = 0; i < MAX_APPDATA && slot < 0; i++)
        if (!*s->appdata[i].key)
            slot = i;
    if (slot < 0)
        RET(Err_Failure);
    cpy(s->appdata[slot].key, key, sizeof s->appdata[slot].key);
    cpy(s->appdata[slot].value, value, sizeof s->appdata[slot].value);
    notify_room(r, 0, s->appdata[slot].key, s->appdata[slot].value);
    RET(0);
}

API int avd_room_getAppData(int handle, const char *key, char *buf, uint32_t *size)
{
    avd_lock();
    room_t *r = room_get(handle);
    srvroom_t *s = r ? srvroom_find(r->roomId) : NULL;
    for (int i = 0; s && key && *key && i < MAX_APPDATA; i++)
        if (strcmp(s->appdata[i].key, key) == 0)
        {
            cpy(buf, s->appdata[i].value, *size);
            *size = (uint32_t)strlen(buf);
            RET(0);
        }
    RET(Err_Not_Found);
}

API int avd_room_setOption2(int handle, int type, const char *value)
{
    avd_lock();
    room_t *r = room_get(handle);
    RET(r ? option_set(r->options, MAX_ROOM_OPTIONS, type, value) : Err_Invalid_Arg);
}

API int avd_room_getOption2(int handle, int type, char *buf, uint32_t *len)
{
    avd_lock();
    room_t *r = room_get(handle);
    RET(r ? option_get(r->options, MAX_ROOM_OPTIONS, type, buf, len) : Err_Not_Found);
}

void count_sent(room_t *r, uint32_t len)
{
    if (r->statsOn)
        r->stats.bytes_sent += len, r->stats.packets_sent++;
}

void count_received(room_t *r, uint32_t len)
{
    if (r->statsOn)
        r->stats.bytes_received += len, r->stats.packets_received++;
}

API int avd_room_enableStats(int handle, int enable)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r)
        RET(Err_Invalid_Arg);
    r->statsOn = enable != 0;
    RET(0);
}

API int avd_room_getRoomStats(int handle, RoomStats *stats)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r)
        RET(Err_Invalid_Arg);
    memset(stats, 0, sizeof *stats);
    stats->netstats = r->stats;
    cpy(stats->local_address, "127.0.0.1", sizeof stats->local_address);
    cpy(stats->remote_address, engine_url(), sizeof stats->remote_address);
    cpy(stats->transport_type, "tcp", sizeof stats->transport_type);
    RET(0);
}

/* data channel */

API int avd_room_sendPublicData(int handle, const void *data, uint32_t len)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r || !r->joined)
        RET(Err_Wrong_Status);
    count_sent(r, len);
    for (int i = 0; i < MAX_ROOMS; i++)
    {
        room_t *o = g_rooms[i];
        if (o == r || !room_same(o, r))
            continue;
        count_received(o, len);
        if (o->cb.onPublicData)
            o->cb.onPublicData(o->handle, data, len, r->user.userId);
    }
    RET(0);
}

API int avd_room_sendPrivateData(int handle, const void *data, uint32_t len, const char *toId)
{
    avd_lock();
    room_t *r = room_get(handle);
    if (!r || !r->joined)
        RET(Err_Wrong_Status);
    room_t *o = room_find_user(r->roomId, toId);
    if (!o)
        RET(Err_Not_Found);
    count_sent(r, len);
    count_received(o, len);
    if (o->cb.onPrivateData)
        o->cb.onPrivateData(o->handle, data, len, r->user.userId);
    RET(0);
}
