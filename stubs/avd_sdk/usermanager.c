/*
 * Stand-in for the native AVD SDK and its server: the participants of a room (J6).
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
    avd_lock();
    module_t *m = module_new(K_USER, room, cb, sizeof *cb);
    if (!m)
        RET(Err_Invalid_Arg);
    *handle = m->handle;
    RET(0);
}

API int avd_usermanager_uninit(int handle)
{
    avd_lock();
    RET(module_free(handle, K_USER));
}
