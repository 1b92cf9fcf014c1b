/*
 * Stand-in for the native AVD SDK and its server: the participants of a room.
 */
#include "avd_stub.h"

void user_joined(room_t *r)
{
    module_t *m;
    FOR_OTHERS(m, K_USER, r)
        if (m->cb.user.onUserJoinNotify)
            m->cb.user.onUserJoinNotify(m->handle, &r->user);
}

void user_left(room_t *r, int reason)
{
    module_t *m;
    FOR_OTHERS(m, K_USER, r)
    {
        if (m->cb.user.onUserLeaveNotify)
            m->cb.user.onUserLeaveNotify(m->handle, &r->user);
        if (m->cb.user.onUserLeaveNotifyReson)
            m->cb.user.onUserLeaveNotifyReson(m->handle, reason, &r->user);
    }
}

API int avd_usermanager_init(int room, AVDUserManager_Callback *cb, int *handle)
{
    return module_init(K_USER, room, cb, sizeof *cb, handle);
}

API int avd_usermanager_uninit(int handle)
{
    return module_free(handle, K_USER);
}

static room_t *self_of(int handle)
{
    module_t *m = module_get(handle, K_USER);
    room_t *r = m ? room_get(m->room) : NULL;
    return r && r->joined ? r : NULL;
}

API int avd_usermanager_updateUser(int handle, const User *user)
{
    avd_lock();
    room_t *r = self_of(handle);
    if (!r)
        RET(Err_Wrong_Status);
    room_t *u = room_find_user(r->roomId, user->userId);
    if (!u)
        RET(Err_Not_Found);
    memcpy(u->user.userName, user->userName, sizeof u->user.userName);
    memcpy(u->user.userData, user->userData, sizeof u->user.userData);
    u->user.userName[sizeof u->user.userName - 1] = u->user.userData[sizeof u->user.userData - 1] = 0;
    module_t *m;
    FOR_OTHERS(m, K_USER, r)
        if (m->cb.user.onUserUpdateNotify)
            m->cb.user.onUserUpdateNotify(m->handle, &u->user);
    RET(0);
}

API int avd_usermanager_getSelfUser(int handle, User *user)
{
    avd_lock();
    room_t *r = self_of(handle);
    if (!r)
        RET(Err_Wrong_Status);
    *user = r->user;
    RET(0);
}

static int self_string(int handle, char *buf, uint32_t *len, int data)
{
    avd_lock();
    room_t *r = self_of(handle);
    if (!r)
        RET(Err_Wrong_Status);
    cpy(buf, data ? r->user.userData : r->user.userId, *len);
    *len = (uint32_t)strlen(buf);
    RET(0);
}

API int avd_usermanager_getSelfUserId(int handle, char *buf, uint32_t *len)
{
    return self_string(handle, buf, len, 0);
}

API int avd_usermanager_getSelfUserData(int handle, char *buf, uint32_t *len)
{
    return self_string(handle, buf, len, 1);
}

API int avd_usermanager_hasUser(int handle, const char *userId)
{
    avd_lock();
    room_t *r = self_of(handle);
    RET(r && room_find_user(r->roomId, userId) ? 1 : 0);
}

API int avd_usermanager_updateSelfUserData(int handle, const char *data)
{
    avd_lock();
    room_t *r = self_of(handle);
    if (!r)
        RET(Err_Wrong_Status);
    cpy(r->user.userData, data, sizeof r->user.userData);
    module_t *m;
    FOR_OTHERS(m, K_USER, r)
        if (m->cb.user.onUserDataNotify)
            m->cb.user.onUserDataNotify(m->handle, r->user.userData, (uint32_t)strlen(r->user.userData), r->user.userId);
    RET(0);
}

/* sets the user's status and tells the others when it changes */
void user_status(room_t *r, uint32_t status)
{
    if (r->user.status == status)
        return;
    r->user.status = status;
    module_t *m;
    FOR_OTHERS(m, K_USER, r)
        if (m->cb.user.onUserStatusNotify)
            m->cb.user.onUserStatusNotify(m->handle, status, r->user.userId);
}

API int avd_usermanager_updateSelfUserStatus(int handle, uint32_t status)
{
    avd_lock();
    room_t *r = self_of(handle);
    if (!r)
        RET(Err_Wrong_Status);
    user_status(r, status);
    RET(0);
}

API int avd_usermanager_getUser(int handle, const char *userId, User *user)
{
    avd_lock();
    room_t *r = self_of(handle);
    room_t *u = r ? room_find_user(r->roomId, userId) : NULL;
    if (!u)
        RET(Err_Not_Found);
    *user = u->user;
    RET(0);
}

/* the users joined to r's room, in join order */
static int participants(room_t *r, room_t **out)
{
    int n = 0;
    for (int i = 0; i < MAX_ROOMS; i++)
        if (room_same(room_at(i), r))
        {
            int j = n++;
            for (; j > 0 && out[j - 1]->seq > room_at(i)->seq; j--)
                out[j] = out[j - 1];
            out[j] = room_at(i);
        }
    return n;
}

API uint32_t avd_usermanager_getParticipantsCount(int handle)
{
    avd_lock();
    room_t *r = self_of(handle), *all[MAX_ROOMS];
    RET((uint32_t)(r ? participants(r, all) : 0));
}

API int avd_usermanager_getParticipants(int handle, uint32_t begin, uint32_t *len, User **buf)
{
    avd_lock();
    room_t *r = self_of(handle), *all[MAX_ROOMS];
    if (!r)
        RET(Err_Wrong_Status);
    uint32_t n = (uint32_t)participants(r, all), k = 0;
    for (uint32_t i = begin; i < n && k < *len; i++)
        (*buf)[k++] = all[i]->user;
    *len = k;
    RET(0);
}

API int avd_usermanager_isSelfUser(int handle, const char *userId)
{
    avd_lock();
    room_t *r = self_of(handle);
    RET(r && userId && strcmp(r->user.userId, userId) == 0 ? 1 : 0);
}

API int avd_usermanager_isSelfDevice(int handle, const char *deviceId)
{
    avd_lock();
    room_t *r = self_of(handle);
    stream_t *d = stream_find(r, deviceId);
    RET(d && strcmp(d->ownerId, r->user.userId) == 0 ? 1 : 0);
}

static int owner_string(int handle, const char *deviceId, char *buf, uint32_t *len, int name)
{
    avd_lock();
    room_t *r = self_of(handle);
    stream_t *d = stream_find(r, deviceId);
    room_t *o = d ? room_find_user(r->roomId, d->ownerId) : NULL;
    if (!d)
        RET(Err_Not_Found);
    cpy(buf, !name ? d->ownerId : o ? o->user.userName : "", *len);
    *len = (uint32_t)strlen(buf);
    RET(0);
}

API int avd_usermanager_getOwnerId(int handle, const char *deviceId, char *buf, uint32_t *len)
{
    return owner_string(handle, deviceId, buf, len, 0);
}

API int avd_usermanager_getOwnerName(int handle, const char *deviceId, char *buf, uint32_t *len)
{
    return owner_string(handle, deviceId, buf, len, 1);
}
