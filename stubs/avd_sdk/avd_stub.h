/*
 * Stand-in for the native AVD SDK and its server (libavd_sdk), not the real SDK.
 * The server's state (rooms, users, messages, streams, boards, records) is kept in
 * memory in fixed-size tables; devices, screens and renders are plain stand-ins.
 * Every callback is called synchronously, in the caller's thread, under one
 * recursive mutex. Structs mirror the C# layouts of dorritix.avd.
 */
#ifndef AVD_STUB_H
#define AVD_STUB_H

#include <stdint.h>
#include <stddef.h>
#include <string.h>

#define API __attribute__((visibility("default")))

/* ErrorCode (AVDUtils.cs) */
enum
{
    Err_Failure = 1001, Err_Not_Initialized = 1002, Err_Already_Initialized = 1003,
    Err_Invalid_Arg = 1008, Err_Not_Available = 1009, Err_Not_Found = 1011,
    Err_Wrong_Status = 1015, Err_Video_NotSupportResolution = 1028, Err_Room_Close = 1029,
    Err_Room_None = 404, Err_Room_InUsed = 413, Err_Room_OutofUser = 507,
    Err_Auth_Failed = 602, Err_Duplicate_Publish = 802, Err_User_DuplicateJoin = 804
};

enum { rs_scheduled = 0, rs_opening, rs_locked, rs_closed };
enum { cs_ready = 0, cs_connecting, cs_connected, cs_connectFailed };

#pragma pack(push, 1)
typedef struct
{
    char roomId[64];
    char roomName[256];
    char appRoomId[64];
    char roomTopic[256];
    char ownerId[40];
    char hostId[40];
    char hostPassword[16];
    char confPassword[16];
    uint32_t startTime, duration, bandwidth, maxAttendee, maxAudio, maxVideo, roomMode;
    int32_t status;
} RoomInfo;

typedef struct
{
    char userId[40];
    char userName[32];
    char userData[128];
    uint32_t status;
} User;

typedef struct
{
    uint32_t timestamp;
    char fromId[40];
    char fromName[32];
    char message[1024];
} Message;

typedef struct
{
    char id[256];
    char realid[256];
    char name[64];
    int32_t status;
} CDevice;

typedef struct
{
    char userId[40];
} TUserId;

typedef struct
{
    CDevice device;
    uint32_t level;
    char description[128];
    uint32_t deviceQualities, publishedQualities;
} CVideoDevice;

typedef struct
{
    uint32_t width, height, maxFPS;
} CameraCapability;

typedef struct
{
    CVideoDevice videodevice;
    int32_t type;
} CScreenWindow;

typedef struct
{
    int32_t input_level, output_level, count;
    char userids[16 * 40];
    int32_t levels[16];
} CAudioInfo;

typedef struct
{
    int32_t bps_received, bps_sent, lostpercent, lostpercent_received, lostpercent_sent;
    int64_t bytes_received, bytes_sent, packets_lost, packets_lost_received, packets_lost_sent;
    int64_t packets_received, packets_sent;
} NetworkStats;

typedef struct
{
    NetworkStats netstats;
    int32_t available_receive_bandwidth, available_send_bandwidth;
    char local_address[64];
    char remote_address[64];
    char transport_type[32];
} RoomStats;

typedef struct
{
    NetworkStats netstats;
    char media_type[32];
    char codec_name[32];
    int32_t audio_input_level, audio_output_level, frame_width, frame_height, frame_rate;
} MediaStats;
#pragma pack(pop)

typedef struct
{
    CVideoDevice videodevice;
    int32_t type;
} CCamera;

typedef struct
{
    uint8_t r, g, b, a;
} TColor;

typedef struct
{
    TColor clr;
    char boardId[128];
    char ownId[40];
    char title[128];
    char description[128];
    char filenamebkg[128];
    uint32_t width, height, displayheight, displaywidth, wndid, parentid;
    uint8_t toolbar, usetoolbarimg;
} TWhiteboard;

/* callback structs (AVDTypes.cs, namespace imp) */
typedef struct
{
    void (*onInitResult)(int result);
    void (*onUninitResult)(int result);
    void (*onGetRoomResult)(uint32_t callId, int result, RoomInfo *room);
    void (*onFindRoomsResult)(uint32_t callId, int result, void *rooms, uint32_t n);
    void (*onScheduleRoomResult)(uint32_t callId, int result, const char *roomId);
    void (*onCancelRoomResult)(uint32_t callId, int result, const char *roomId);
    void (*onGetUsersCountResult)(uint32_t callId, int result, uint32_t count, const char *roomId);
} AVDEngine_Callback;

typedef struct
{
    void (*onJoinResult)(int h, int result);
    void (*onLeaveIndication)(int h, int reason, const char *fromId);
    void (*onPublicData)(int h, const void *data, uint32_t len, const char *fromId);
    void (*onPrivateData)(int h, const void *data, uint32_t len, const char *fromId);
    void (*onAppDataNotify)(int h, const char *key, const char *value);
    void (*onRoomStatusNotify)(int h, int status);
    void (*onConnectionStatus)(int h, int status);
    void *onOutgoingInviteStatusNotify;
    void *onStreamKeepAliveTimeoutNotify;
} AVDRoom_Callback;

typedef struct
{
    void (*onUserJoinNotify)(int h, User *user);
    void (*onUserLeaveNotify)(int h, User *user);
    void (*onUserLeaveNotifyReson)(int h, int reason, User *user);
    void (*onUserUpdateNotify)(int h, User *user);
    void (*onUserStatusNotify)(int h, uint32_t status, const char *fromId);
    void (*onUserDataNotify)(int h, const void *data, uint32_t size, const char *fromId);
} AVDUserManager_Callback;

typedef struct
{
    void (*onPublicMessage)(int h, Message *message);
    void (*onPrivateMessage)(int h, Message *message);
} AVDChat_Callback;

typedef struct
{
    void (*onMicrophoneStatusNotify)(int h, int status, const char *deviceId);
    void (*onAudioLevelMonitorNotify)(int h, CAudioInfo *info);
    void (*onOpenMicrophoneResult)(int h, int result);
    void (*onCloseMicrophoneResult)(int h, int result);
    void (*onSubscribeResult)(int h, int result, const char *userId);
    void (*onUnsubscribeResult)(int h, int result, const char *userId);
} AVDAudio_Callback;

typedef struct
{
    void *onMicrophonePlugin, *onMicrophonePlugout, *onSpeakerPlugin, *onSpeakerPlugout;
    void (*onMicrophoneVolumeChanged)(int h, uint32_t volume);
    void (*onSpeakerVolumeChanged)(int h, uint32_t volume);
} AVDAudioDevice_Callback;

typedef struct
{
    void (*audioStreamOut)(int h, const char *userId, uint64_t timestamp_ns, int sampleRate, int channels, const void *data, uint32_t len);
} Audioexport_Callback;

typedef struct
{
    void (*onCameraStatusNotify)(int h, int status, const char *fromId);
    void (*onCameraDataNotify)(int h, int level, const char *description, const char *fromId);
    void (*onPublishCameraNotify)(int h, CCamera *camera);
    void (*onUnpublishCameraNotify)(int h, CCamera *camera);
    void (*onSubscribeResult)(int h, int result, const char *deviceId);
    void (*onUnsubscribeResult)(int h, int result, const char *deviceId);
    void (*onPublishLocalResult)(int h, int result, const char *deviceId);
    void (*onUnpublishLocalResult)(int h, int result, const char *deviceId);
    void (*onCameraCapabilityNotify)(int h, const char *fromId, int width, int height, int fps);
} AVDVideo_Callback;

typedef struct
{
    void *onCameraPlugin, *onCameraPlugout;
} AVDVideoDevice_Callback;

typedef struct
{
    void (*onScreenStatusNotify)(int h, int status, const char *fromId);
    void (*onScreenDataNotify)(int h, int level, const char *description, const char *fromId);
    void (*onPublishScreenNotify)(int h, CScreenWindow *win);
    void (*onUnpublishScreenNotify)(int h, CScreenWindow *win);
    void (*onSubscribeResult)(int h, int result, const char *deviceId);
    void (*onUnsubscribeResult)(int h, int result, const char *deviceId);
    void (*onPublishScreenResult)(int h, int result, const char *deviceId);
    void (*onUnpublishScreenResult)(int h, int result, const char *deviceId);
} AVDScreen_Callback;

typedef struct
{
    void (*onCreateBoardNotify)(int h, TWhiteboard board);
    void (*onRemoveBoardNotify)(int h, const char *bid);
    void (*onUpdateBoardNotify)(int h, TWhiteboard board);
    void (*onShareBoardNotify)(int h, TWhiteboard board);
    void (*onCloseBoardNotify)(int h, const char *bid);
    void *onSaveBmpNotify;
    void (*onSetBackgroundResult)(int h, const char *bid, int ret, const char *msg, const char *filename);
} MWhiteBoard_Callback;

typedef struct
{
    int (*onStart)(void);
    void (*onStop)(void);
} AVDFakeVideo_Callback;

enum { ds_none = 0, ds_ready, ds_published, ds_muted };

/* Status flags of a user (enum Status) */
#define ST_MICROPHONE_ON 0x40000000u
#define ST_CAMERA_ON 0x10000000u
#define ST_SCREEN_ON 0x02000000u

/* a kept option (EngineOption or RoomOption) */
typedef struct
{
    int used;
    int type;
    char value[256];
} option_t;

int option_set(option_t *table, int n, int type, const char *value);
int option_get(const option_t *table, int n, int type, char *buf, uint32_t *len);

#define MAX_ROOM_OPTIONS 16

/* a room handle: one client of a room */
typedef struct
{
    int handle;
    char roomId[64];
    AVDRoom_Callback cb;
    int joined;
    int wasJoined;
    User user;
    char password[16];
    uint32_t seq;
    int mic;                       /* ds_none, ds_published or ds_muted */
    char micId[256];               /* the published microphone's device id */
    int speakerMuted;
    int statsOn;
    NetworkStats stats;
    option_t options[MAX_ROOM_OPTIONS];
} room_t;

#define MAX_APPDATA 32
#define MAX_HISTORY 1000
#define MAX_STREAMS 32

/* a message kept by the room: public when toId is empty */
typedef struct
{
    Message m;
    char toId[40];
} histmsg_t;

enum { S_AUDIO = 1, S_CAMERA, S_SCREEN };

/* a device published in a room: its id is <userId>_<local device id> */
typedef struct
{
    int used;
    int kind;
    char deviceId[256];
    char ownerId[40];
    char localId[64];
    char name[64];
    int type;                      /* CameraType or ScreenType */
    uint32_t level;
    char description[128];
} stream_t;

#define MAX_BOARDS 16

typedef struct
{
    int used;
    int shared;
    TWhiteboard board;
} board_t;

/* a room scheduled on the server */
typedef struct
{
    int used;
    RoomInfo info;
    struct { char key[64]; char value[256]; } appdata[MAX_APPDATA];
    histmsg_t *history;            /* ring of MAX_HISTORY, allocated with the first message */
    int historyCount, historyNext;
    stream_t streams[MAX_STREAMS];
    board_t boards[MAX_BOARDS];
    unsigned boardSeq;
} srvroom_t;

/* a module handle bound to a room handle (usermanager, chat, audio, ...) */
enum { K_USER = 1, K_CHAT, K_AUDIO, K_AUDIODEVICE, K_AUDIOEXPORT, K_VIDEO, K_VIDEODEVICE, K_SCREEN, K_BOARD, K_LOCALRECORD };

#define MAX_SUBS 16

typedef struct
{
    int handle;
    int kind;
    int room;
    int flag;                      /* audio: monitoring the level */
    int nsubs;                     /* what this module subscribes to: user or device ids */
    char subs[MAX_SUBS][256];
    union
    {
        AVDUserManager_Callback user;
        AVDChat_Callback chat;
        AVDAudio_Callback audio;
        AVDAudioDevice_Callback audiodevice;
        Audioexport_Callback audioexport;
        AVDVideo_Callback video;
        AVDScreen_Callback screen;
        MWhiteBoard_Callback board;
    } cb;
} module_t;

#define MAX_SRVROOMS 256
#define MAX_ROOMS 64
#define MAX_MODULES 512

void avd_lock(void);
void avd_unlock(void);
#define RET(x) do { __typeof__(x) r_ = (x); avd_unlock(); return r_; } while (0)

void cpy(char *dst, const char *src, size_t size);
int new_handle(void);
const char *engine_url(void);
int engine_working(void);

srvroom_t *srvroom_find(const char *roomId);
room_t *room_get(int handle);
room_t *room_of(int moduleOrRoomHandle);
int room_same(room_t *a, room_t *b);
room_t *room_find_user(const char *roomId, const char *userId);
room_t *room_at(int i);
void rooms_destroy_all(void);

int module_init(int kind, int room, const void *cb, size_t cbsize, int *handle);
module_t *module_get(int handle, int kind);
int module_free(int handle, int kind);
module_t *module_at(int i);
void modules_free_room(int room);

/* every module of kind k on self or on a room handle joined to the same room */
#define FOR_ALL(m, k, self) \
    for (int i_ = 0; i_ < MAX_MODULES; i_++) \
        if (((m) = module_at(i_)) && (m)->kind == (k) && (room_get((m)->room) == (self) || room_same(room_get((m)->room), (self))))

/* every module of kind k on another room handle joined to the same room as self */
#define FOR_OTHERS(m, k, self) \
    for (int i_ = 0; i_ < MAX_MODULES; i_++) \
        if (((m) = module_at(i_)) && (m)->kind == (k) && room_same(room_get((m)->room), (self)) && room_get((m)->room) != (self))

void count_sent(room_t *r, uint32_t len);
void count_received(room_t *r, uint32_t len);
stream_t *stream_find(room_t *r, const char *deviceId);
stream_t *stream_at(room_t *r, int kind, const char *owner, int n);
stream_t *stream_add(room_t *r, int kind, const char *localId);
void stream_remove(room_t *r, const char *deviceId);
module_t *module_of(room_t *r, int kind);
int sub_find(module_t *m, const char *id);
int sub_add(module_t *m, const char *id);
int sub_remove(module_t *m, const char *id);
void subs_drop(room_t *r, int kind, const char *id);
void audio_left(room_t *r);
void video_left(room_t *r);
void screen_left(room_t *r);

/* the last frame of a camera or screen: raw, or encoded when format is the codec's fourcc */
typedef struct
{
    uint32_t format;
    int width, height;
    uint32_t len;
    unsigned char *data;
} frame_t;

int render_exists(int render);
void render_show(int render, int room, const char *deviceId);
void renders_clear(int room, const char *deviceId);
const frame_t *frame_of(room_t *owner, const char *localId);
void record_frame(room_t *owner, const char *localId, const frame_t *frame);
int fake_bind(int capturer, int room, const char *localId);
void fake_unbind_room(int room);

void user_joined(room_t *r);
void user_left(room_t *r, int reason);
void user_status(room_t *r, uint32_t status);

#endif
