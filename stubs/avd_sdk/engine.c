/*
 * Stand-in for the native AVD SDK and its server: the engine and the server's rooms.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include "avd_stub.h"

static pthread_mutex_t g_mutex = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static int g_working;
static int g_nextHandle;
static char g_url[256];
static AVDEngine_Callback g_cb;
static srvroom_t g_srvrooms[MAX_SRVROOMS];
static unsigned g_roomSeq;

#define MAX_OPTIONS 64
static option_t g_options[MAX_OPTIONS];

#define FUNCTIONS (0x1 | 0x2 | 0x4 | 0x8 | 0x10 | 0x40 | 0x80 | 0x10000 | 0x20000 | 0x01000000)

void avd_lock(void) { pthread_mutex_lock(&g_mutex); }
void avd_unlock(void) { pthread_mutex_unlock(&g_mutex); }

void cpy(char *dst, const char *src, size_t size)
{
    if (!dst || size == 0)
        return;
    snprintf(dst, size, "%s", src ? src : "");
}

int new_handle(void) { return ++g_nextHandle; }
const char *engine_url(void) { return g_url; }
int engine_working(void) { return g_working; }

srvroom_t *srvroom_find(const char *roomId)
{
    for (int i = 0; roomId && *roomId && i < MAX_SRVROOMS; i++)
        if (g_srvrooms[i].used && strcmp(g_srvrooms[i].info.roomId, roomId) == 0)
            return &g_srvrooms[i];
    return NULL;
}

static srvroom_t *srvroom_find_app(const char *appRoomId)
{
    for (int i = 0; appRoomId && *appRoomId && i < MAX_SRVROOMS; i++)
        if (g_srvrooms[i].used && strcmp(g_srvrooms[i].info.appRoomId, appRoomId) == 0)
            return &g_srvrooms[i];
    return NULL;
}

API int avd_engine_init(AVDEngine_Callback *cb, const char *url, const char *key, const char *secret)
{
    avd_lock();
    if (g_working)
        RET(Err_Already_Initialized);
    if (!cb || !url || !*url || !key || !*key || !secret || !*secret)
        RET(Err_Invalid_Arg);
    g_cb = *cb;
    cpy(g_url, url, sizeof g_url);
    g_working = 1;
    if (g_cb.onInitResult)
        g_cb.onInitResult(0);
    RET(0);
}

API int avd_engine_uninit(void)
{
    avd_lock();
    if (!g_working)
        RET(Err_Not_Initialized);
    rooms_destroy_all();
    g_working = 0;
    if (g_cb.onUninitResult)
        g_cb.onUninitResult(0);
    RET(0);
}

API int avd_engine_isWorking(void)
{
    avd_lock();
    RET(g_working);
}

API int avd_engine_setLogParams(const char *params, const char *filename)
{
    (void)params;
    (void)filename;
    return 0;
}

API int avd_engine_getVersion(char *buf, int len)
{
    cpy(buf, "3.0.0-stand-in", (size_t)len);
    return 0;
}

API int avd_engine_getErrorMessage(int code, char *buf, uint32_t *size)
{
    static const struct { int code; const char *msg; } msgs[] = {
        {0, "ok"}, {Err_Failure, "failure"}, {Err_Not_Initialized, "not initialized"},
        {Err_Already_Initialized, "already initialized"}, {Err_Invalid_Arg, "invalid argument"},
        {Err_Not_Available, "not available"}, {Err_Not_Found, "not found"},
        {Err_Wrong_Status, "wrong status"}, {Err_Video_NotSupportResolution, "resolution not supported"},
        {Err_Room_Close, "room closed"}, {Err_Room_None, "room does not exist"},
        {Err_Room_InUsed, "room id in use"}, {Err_Room_OutofUser, "room is full"},
        {Err_Auth_Failed, "authentication failed"}, {Err_Duplicate_Publish, "already published"},
        {Err_User_DuplicateJoin, "user already joined"},
    };
    const char *msg = "unknown error";
    for (size_t i = 0; i < sizeof msgs / sizeof msgs[0]; i++)
        if (msgs[i].code == code)
            msg = msgs[i].msg;
    if (!buf || !size)
        return Err_Invalid_Arg;
    cpy(buf, msg, *size);
    *size = (uint32_t)strlen(buf);
    return 0;
}

API int avd_engine_setProxy(int type, const char *ip, int port, const char *user, const char *password)
{
    (void)type, (void)ip, (void)port, (void)user, (void)password;
    return 0;
}

API int avd_engine_getFunctions(void) { return FUNCTIONS; }

API int avd_engine_hasFunction(int ft) { return ft != 0 && (FUNCTIONS & ft) == ft; }

int option_set(option_t *table, int n, int type, const char *value)
{
    int slot = -1;
    for (int i = 0; i < n && slot < 0; i++)
        if (table[i].used && table[i].type == type)
            slot = i;
    for (int i = 0; i < n && slot < 0; i++)
        if (!table[i].used)
            slot = i;
    if (slot < 0)
        return Err_Failure;
    table[slot].used = 1;
    table[slot].type = type;
    cpy(table[slot].value, value, sizeof table[slot].value);
    return 0;
}

int option_get(const option_t *table, int n, int type, char *buf, uint32_t *len)
{
    for (int i = 0; i < n; i++)
        if (table[i].used && table[i].type == type)
        {
            cpy(buf, table[i].value, *len);
            *len = (uint32_t)strlen(buf);
            return 0;
        }
    return Err_Not_Found;
}

API int avd_engine_setOption2(int type, const char *value)
{
    avd_lock();
    RET(option_set(g_options, MAX_OPTIONS, type, value));
}

API int avd_engine_getOption2(int type, char *buf, uint32_t *size)
{
    avd_lock();
    RET(option_get(g_options, MAX_OPTIONS, type, buf, size));
}

API int avd_engine_scheduleRoom(uint32_t *callId, RoomInfo *info)
{
    avd_lock();
    if (!g_working)
        RET(Err_Not_Initialized);
    int result = 0;
    srvroom_t *slot = NULL;
    if (*info->roomId && srvroom_find(info->roomId))
        result = Err_Room_InUsed;
    for (int i = 0; !result && !slot && i < MAX_SRVROOMS; i++)
        if (!g_srvrooms[i].used)
            slot = &g_srvrooms[i];
    if (!result && !slot)
        result = Err_Failure;
    if (!result)
    {
        memset(slot, 0, sizeof *slot);
        slot->used = 1;
        slot->info = *info;
        if (!*info->roomId)
            snprintf(slot->info.roomId, sizeof slot->info.roomId, "room%u", ++g_roomSeq);
        slot->info.status = rs_scheduled;
    }
    if (g_cb.onScheduleRoomResult)
        g_cb.onScheduleRoomResult(*callId, result, result ? info->roomId : slot->info.roomId);
    RET(result);
}

static int get_room_result(uint32_t callId, srvroom_t *r)
{
    RoomInfo none;
    memset(&none, 0, sizeof none);
    int result = r ? 0 : Err_Room_None;
    if (g_cb.onGetRoomResult)
        g_cb.onGetRoomResult(callId, result, r ? &r->info : &none);
    return result;
}

API int avd_engine_getRoomByRoomId(uint32_t *callId, const char *roomId)
{
    avd_lock();
    if (!g_working)
        RET(Err_Not_Initialized);
    RET(get_room_result(*callId, srvroom_find(roomId)));
}

API int avd_engine_getRoomByAppRoomId(uint32_t *callId, const char *appRoomId)
{
    avd_lock();
    if (!g_working)
        RET(Err_Not_Initialized);
    RET(get_room_result(*callId, srvroom_find_app(appRoomId)));
}

API int avd_engine_cancelRoom(uint32_t *callId, const char *roomId)
{
    avd_lock();
    if (!g_working)
        RET(Err_Not_Initialized);
    srvroom_t *r = srvroom_find(roomId);
    if (r)
    {
        free(r->history);
        r->history = NULL;
        r->used = 0;
    }
    int result = r ? 0 : Err_Room_None;
    if (g_cb.onCancelRoomResult)
        g_cb.onCancelRoomResult(*callId, result, roomId);
    RET(result);
}

API int avd_engine_getUsersCount(uint32_t *callId, const char *roomId)
{
    avd_lock();
    if (!g_working)
        RET(Err_Not_Initialized);
    srvroom_t *s = srvroom_find(roomId);
    uint32_t n = 0;
    for (int i = 0; s && i < MAX_ROOMS; i++)
    {
        room_t *r = room_at(i);
        if (r && r->joined && strcmp(r->roomId, roomId) == 0)
            n++;
    }
    int result = s ? 0 : Err_Room_None;
    if (g_cb.onGetUsersCountResult)
        g_cb.onGetUsersCountResult(*callId, result, n, roomId);
    RET(result);
}
