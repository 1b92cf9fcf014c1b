/*
 * Stand-in for the native AVD SDK and its server: chat and the room's message history.
 */
#include <stdlib.h>
#include <time.h>
#include "avd_stub.h"

static room_t *chat_room(int handle)
{
    module_t *m = module_get(handle, K_CHAT);
    room_t *r = m ? room_get(m->room) : NULL;
    return r && r->joined ? r : NULL;
}

API int avd_chat_init(int room, AVDChat_Callback *cb, int *handle)
{
    return module_init(K_CHAT, room, cb, sizeof *cb, handle);
}

API int avd_chat_uninit(int handle)
{
    return module_free(handle, K_CHAT);
}

/* keeps the message in the room's history (the last MAX_HISTORY) */
static Message *keep(room_t *r, const char *text, uint32_t len, const char *toId)
{
    srvroom_t *s = srvroom_find(r->roomId);
    if (!s->history)
        s->history = calloc(MAX_HISTORY, sizeof *s->history);
    histmsg_t *h = &s->history[s->historyNext];
    s->historyNext = (s->historyNext + 1) % MAX_HISTORY;
    if (s->historyCount < MAX_HISTORY)
        s->historyCount++;
    memset(h, 0, sizeof *h);
    h->m.timestamp = (uint32_t)time(NULL);
    cpy(h->m.fromId, r->user.userId, sizeof h->m.fromId);
    memcpy(h->m.fromName, r->user.userName, sizeof h->m.fromName);
    memcpy(h->m.message, text, len < sizeof h->m.message ? len : sizeof h->m.message);
    cpy(h->toId, toId, sizeof h->toId);
    return &h->m;
}

API int avd_chat_sendPublicMessage(int handle, const char *text, uint32_t len)
{
    avd_lock();
    room_t *r = chat_room(handle);
    if (!r)
        RET(Err_Wrong_Status);
    Message *msg = keep(r, text, len, "");
    count_sent(r, len);
    module_t *m;
    FOR_OTHERS(m, K_CHAT, r)
    {
        count_received(room_get(m->room), len);
        if (m->cb.chat.onPublicMessage)
            m->cb.chat.onPublicMessage(m->handle, msg);
    }
    RET(0);
}

API int avd_chat_sendPrivateMessage(int handle, const char *text, uint32_t len, const char *toId)
{
    avd_lock();
    room_t *r = chat_room(handle);
    if (!r)
        RET(Err_Wrong_Status);
    room_t *to = room_find_user(r->roomId, toId);
    if (!to)
        RET(Err_Not_Found);
    Message *msg = keep(r, text, len, toId);
    count_sent(r, len);
    count_received(to, len);
    module_t *m = module_of(to, K_CHAT);
    if (m && m->cb.chat.onPrivateMessage)
        m->cb.chat.onPrivateMessage(m->handle, msg);
    RET(0);
}

/* pages through the messages that match: public ones (peer NULL), or those between self and peer */
static int history(int handle, const char *peer, int latest, uint32_t begin, uint32_t *count, Message **pt)
{
    avd_lock();
    room_t *r = chat_room(handle);
    srvroom_t *s = r ? srvroom_find(r->roomId) : NULL;
    if (!s)
        RET(Err_Wrong_Status);
    uint32_t k = 0, index = 0;
    for (int i = 0; i < s->historyCount && k < *count; i++)
    {
        int age = latest ? i : s->historyCount - 1 - i;
        histmsg_t *h = &s->history[(s->historyNext - 1 - age + 2 * MAX_HISTORY) % MAX_HISTORY];
        int match = !peer ? !*h->toId
            : (strcmp(h->m.fromId, r->user.userId) == 0 && strcmp(h->toId, peer) == 0)
              || (strcmp(h->m.fromId, peer) == 0 && strcmp(h->toId, r->user.userId) == 0);
        if (match && index++ >= begin)
            (*pt)[k++] = h->m;
    }
    *count = k;
    RET(0);
}

API int avd_chat_getPublicHistoryMessage(int handle, int latest, uint32_t begin, uint32_t *count, Message **pt)
{
    return history(handle, NULL, latest, begin, count, pt);
}

API int avd_chat_getPrivateHistoryMessage(int handle, const char *userId, int latest, uint32_t begin, uint32_t *count, Message **pt)
{
    return history(handle, userId && *userId ? userId : "", latest, begin, count, pt);
}
