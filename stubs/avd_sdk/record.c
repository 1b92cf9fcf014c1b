/*
 * Stand-in for the native AVD SDK's server: server recording. Records are kept by
 * the server with their status, times and url; no media is stored.
 */
#include <stdio.h>
#include <time.h>
#include "avd_stub.h"

enum { rs_created = 0, rs_recording, rs_availble, rs_removed };

typedef struct
{
    char id[256];
    char name[64];
    char description[128];
    char tags[128];
    char userId[40];
    int32_t fileType, audioType, videoType;
    char url[256];
    int64_t size;
    char createTime[64];
    int64_t duration;
    int32_t status;
    char roomId[64];
} RecordInfo;

typedef struct
{
    void (*onCreateRecord)(int callId, int result, RecordInfo *info);
    void (*onSelectMedia4Record)(uint32_t callId, int result, const char *recordId, const char *deviceId);
    void (*onCreateUserRecord)(uint32_t callId, int result, RecordInfo *info);
    void (*onStopRecord)(uint32_t callId, int result, const char *recordId);
    void (*onRecordInfo)(uint32_t callId, int result, RecordInfo *info);
    void (*onRecordInfos)(uint32_t callId, int result, uint32_t total, uint32_t begin, RecordInfo *items, uint32_t n);
    void (*onDeleteRecord)(uint32_t callId, int result, const char *recordId);
} AVDRecord_Callback;

#define MAX_RECORDS 64

static AVDRecord_Callback g_cb;
static struct { int used; time_t created; RecordInfo info; } g_records[MAX_RECORDS];
static unsigned g_recordSeq;

static int record_index(const char *id)
{
    for (int i = 0; id && *id && i < MAX_RECORDS; i++)
        if (g_records[i].used && strcmp(g_records[i].info.id, id) == 0)
            return i;
    return -1;
}

static RecordInfo *record_find(const char *id)
{
    int i = record_index(id);
    return i < 0 ? NULL : &g_records[i].info;
}

API int avd_record_init(AVDRecord_Callback *cb)
{
    avd_lock();
    g_cb = *cb;
    RET(0);
}

API int avd_record_uninit(void)
{
    avd_lock();
    memset(&g_cb, 0, sizeof g_cb);
    RET(0);
}

/* a new record of info's room (and user when user), recording */
static int create(RecordInfo *info, int user)
{
    srvroom_t *s = srvroom_find(info->roomId);
    if (!s)
        return Err_Room_None;
    int joined = 0;
    for (int i = 0; user && i < MAX_ROOMS; i++)
        joined |= room_at(i) && room_at(i)->joined && strcmp(room_at(i)->roomId, info->roomId) == 0
                  && strcmp(room_at(i)->user.userId, info->userId) == 0;
    if (user && !joined)
        return Err_Not_Found;
    for (int i = 0; i < MAX_RECORDS; i++)
        if (!g_records[i].used)
        {
            g_records[i].used = 1;
            g_records[i].created = time(NULL);
            snprintf(info->id, sizeof info->id, "rec%u", ++g_recordSeq);
            info->status = rs_recording;
            info->url[0] = 0;
            info->size = info->duration = 0;
            strftime(info->createTime, sizeof info->createTime, "%Y-%m-%d %H:%M:%S", localtime(&g_records[i].created));
            g_records[i].info = *info;
            return 0;
        }
    return Err_Failure;
}

API int avd_record_createRecord(uint32_t *callId, RecordInfo *info)
{
    avd_lock();
    if (!engine_working())
        RET(Err_Not_Initialized);
    int result = create(info, 0);
    if (g_cb.onCreateRecord)
        g_cb.onCreateRecord((int)*callId, result, info);
    RET(result);
}

API int avd_record_createUserRecord(uint32_t *callId, RecordInfo *info)
{
    avd_lock();
    if (!engine_working())
        RET(Err_Not_Initialized);
    int result = create(info, 1);
    if (g_cb.onCreateUserRecord)
        g_cb.onCreateUserRecord(*callId, result, info);
    RET(result);
}

API int avd_record_selectMedia4Record(uint32_t *callId, const char *recordId, const char *roomId, const char *deviceId)
{
    avd_lock();
    if (!engine_working())
        RET(Err_Not_Initialized);
    RecordInfo *r = record_find(recordId);
    srvroom_t *s = srvroom_find(roomId);
    int published = 0;
    for (int i = 0; s && deviceId && i < MAX_STREAMS; i++)
        published |= s->streams[i].used && strcmp(s->streams[i].deviceId, deviceId) == 0;
    int result = !r || !published ? Err_Not_Found : r->status != rs_recording ? Err_Wrong_Status : 0;
    if (g_cb.onSelectMedia4Record)
        g_cb.onSelectMedia4Record(*callId, result, recordId, deviceId);
    RET(result);
}

API int avd_record_stopRecord(uint32_t *callId, const char *recordId)
{
    avd_lock();
    if (!engine_working())
        RET(Err_Not_Initialized);
    int i = record_index(recordId);
    RecordInfo *r = i < 0 ? NULL : &g_records[i].info;
    int result = !r ? Err_Not_Found : r->status != rs_recording ? Err_Wrong_Status : 0;
    if (!result)
    {
        r->status = rs_availble;
        r->duration = (int64_t)(time(NULL) - g_records[i].created);
        char id[64];
        cpy(id, r->id, sizeof id);
        snprintf(r->url, sizeof r->url, "%.170s/records/%s.mp4", engine_url(), id);
    }
    if (g_cb.onStopRecord)
        g_cb.onStopRecord(*callId, result, recordId);
    RET(result);
}

API int avd_record_getRecordInfo(uint32_t *callId, const char *recordId)
{
    avd_lock();
    if (!engine_working())
        RET(Err_Not_Initialized);
    RecordInfo none, *r = record_find(recordId);
    memset(&none, 0, sizeof none);
    if (g_cb.onRecordInfo)
        g_cb.onRecordInfo(*callId, r ? 0 : Err_Not_Found, r ? r : &none);
    RET(r ? 0 : Err_Not_Found);
}

API int avd_record_findRecordInfos(uint32_t *callId, uint32_t begin, uint32_t count, const char *filter)
{
    avd_lock();
    if (!engine_working())
        RET(Err_Not_Initialized);
    static RecordInfo found[MAX_RECORDS];
    uint32_t total = 0, n = 0;
    for (int i = 0; i < MAX_RECORDS; i++)
    {
        RecordInfo *r = &g_records[i].info;
        if (!g_records[i].used || (filter && *filter && strcmp(r->roomId, filter) != 0 && strcmp(r->userId, filter) != 0))
            continue;
        if (total++ >= begin && n < count)
            found[n++] = *r;
    }
    if (g_cb.onRecordInfos)
        g_cb.onRecordInfos(*callId, 0, total, begin, found, n);
    RET(0);
}

API int avd_record_deleteRecord(uint32_t *callId, const char *recordId)
{
    avd_lock();
    if (!engine_working())
        RET(Err_Not_Initialized);
    int i = record_index(recordId);
    if (i >= 0)
        g_records[i].used = 0;
    if (g_cb.onDeleteRecord)
        g_cb.onDeleteRecord(*callId, i >= 0 ? 0 : Err_Not_Found, recordId);
    RET(i >= 0 ? 0 : Err_Not_Found);
}
