/*
 * Wraps the room's native user manager and turns its callbacks into .NET events. It does not
 * derive from MModule, so it keeps its own handle and checkStatus, which throws when the handle is
 * 0. The constructor wires six delegates into apiCB before avd_usermanager_init writes the handle.
 * clearNative releases the handle and resets it to 0, so later calls throw and a second
 * clearNative skips the release. String getters pass a fixed-size buffer and its length to native
 * code and decode the result with Utils.GetUtf8String. getParticipants reads the count first and
 * then fills an array of that size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorritix.avd.imp;
using System.Diagnostics;

namespace dorritix.avd
{
    public class MUserManager
    {

        public delegate void D_onUserJoinNotify( ref User user);
        public delegate void D_onUserLeaveNotify( ref User user);
        public delegate void D_onUserLeaveNotifyReson(int reson,ref User user);
        public delegate void D_onUserUpdateNotify(ref User user);
        public delegate void D_onUserStatusNotify( UserStatus status,string fromId);
        public delegate void D_onUserDataNotify(byte[] userData ,uint size,string fromId);

        public event D_onUserJoinNotify onUserJoinNotify;
        public event D_onUserLeaveNotify onUserLeaveNotify;
        public event D_onUserLeaveNotifyReson onUserLeaveNotifyReson;
        public event D_onUserUpdateNotify onUserUpdateNotify;
        public event D_onUserStatusNotify onUserStatusNotify;
        public event D_onUserDataNotify onUserDataNotify;

        /// <summary>
        /// Every public instance method except clearNative calls this first. A zero handle means
        /// init wrote none or clearNative has already run.
        /// </summary>
        void checkStatus()
        {
            if (handle == 0)
                throw new Exception("MUserManager 尚未初始化");
        }

        /// <summary>
        /// Keeps the six callback delegates referenced for as long as this instance is alive.
        /// </summary>
        private AVDUserManager_Callback apiCB;
        private int handle = 0;


        public MUserManager(Room room)
        {
            apiCB.onUserJoinNotify = new imp_onUserJoinNotify(OnUserJoin);
            apiCB.onUserLeaveNotify = new imp_onUserLeaveNotify(OnUserLeave);
            apiCB.onUserLeaveNotifyReson = new imp_onUserLeaveNotifyReson(OnUserLeaveReson);
            apiCB.onUserUpdateNotify = new imp_onUserUpdateNotify(OnUserUpdate);
            apiCB.onUserStatusNotify = new imp_onUserStatusNotify(OnUserStatus);
            apiCB.onUserDataNotify = new imp_onUserDataNotify(OnUserData);
            CApi.avd_usermanager_init(room.getHandle(), ref apiCB, ref handle);
            Trace.WriteLine(String.Format("MUserManager handle：{0}", handle));
        }
        ~MUserManager()
        {
            clearNative();
            Trace.WriteLine(String.Format("~MUserManager handle：{0}", handle));
        }

        public void clearNative()
        {
            Trace.WriteLine(String.Format("MUserManager clearNative handle：{0}", handle));
            if (handle != 0)
            {
                CApi.avd_usermanager_uninit(handle);
            }
            // Zeroing the handle here makes later calls throw in checkStatus and keeps the
            // finalizer from releasing the handle a second time.
            handle = 0;
        }

        public static MUserManager getUserManager(Room room)
        {
            // The instance comes from the room's own accessor, not from getModule, because this
            // class is not an MModule.
            return room.getUserManager();
        }

        public int updateUser(User user)
        {
            checkStatus();

            return CApi.avd_usermanager_updateUser(handle, ref user);
        }

        public User getSelfUser()
        {
            checkStatus();

            User user = new User();
            CApi.avd_usermanager_getSelfUser(handle, ref user);
            return user;
        }

        public string getSelfUserId()
        {
            checkStatus();
            // len starts as the buffer capacity. Any length the native call writes back is not
            // used, because the string is decoded from the whole buffer.
            uint len = Utils.Max_UserId;
            byte[] buf = new byte[len];
            CApi.avd_usermanager_getSelfUserId(handle, buf, ref len);

            return Utils.GetUtf8String(buf);
        }
        public String getSelfUserData()
        {
            checkStatus();
            uint len = Utils.Max_UserData;
            byte[] buf = new byte[len];
            CApi.avd_usermanager_getSelfUserData(handle, buf, ref len);

            return Utils.GetUtf8String(buf);
        }

        public Boolean hasUser(string userId)
        {
            checkStatus();

            // Only a native result of exactly 1 counts as true. Any other value, including an
            // error code, gives false.
            return 1 == CApi.avd_usermanager_hasUser(handle, userId);
        }

        public int updateSelfUserData(string data)
        {
            checkStatus();

            return CApi.avd_usermanager_updateSelfUserData(handle, data);
        }

        /// <summary>
        /// The status value goes to native code unchanged as an unsigned integer.
        /// </summary>
        public int updateSelfUserStatus(uint status)
        {
            checkStatus();

            return CApi.avd_usermanager_updateSelfUserStatus(handle, status);
        }

        public User getUser(string userId)
        {
            checkStatus();

            User user = new User();
            CApi.avd_usermanager_getUser(handle, userId, ref user);
            return user;
        }

        public uint getParticipantsCount()
        {
            checkStatus();

            return CApi.avd_usermanager_getParticipantsCount(handle);
        }


        public List<User> getParticipants()
        {
            checkStatus();

            // The array is sized from the count. len is then passed in and out, so native code can
            // report how many entries it actually filled.
            uint len = CApi.avd_usermanager_getParticipantsCount(handle);
            if (len == 0)
                return new List<User>();

            User[] buf = new User[len];
            int ret =CApi.avd_usermanager_getParticipants(handle, 0, ref len, ref buf);
            // A nonzero return code or a filled count of zero both yield an empty list rather than
            // an exception.
            if (ret != 0 || len == 0) return new List<User>();

            // Trims the result to the reported count. For example, with 5 slots allocated and len
            // reported as 3, only the first 3 users are returned.
            return buf.Take((int)len).ToList();
        }



        public Boolean isSelfUser(string userId)
        {
            checkStatus();

            return 1 == CApi.avd_usermanager_isSelfUser(handle, userId);
        }


        public Boolean isSelfDevice(string deviceId)
        {
            checkStatus();

            return 1 == CApi.avd_usermanager_isSelfDevice(handle, deviceId);
        }


        public string getOwnerId(string deviceId)
        {
            checkStatus();

            uint len = Utils.Max_UserId;
            byte[] buf = new byte[len];
            CApi.avd_usermanager_getOwnerId(handle, deviceId, buf, ref len);

            return Utils.GetUtf8String(buf);
        }
        public string getOwnerName(string deviceId)
        {
            checkStatus();
            // Uses the user-name capacity rather than the user-id capacity, because the owner name
            // can be longer than an id.
            uint len = Utils.Max_UserName;
            byte[] buf = new byte[len];
            CApi.avd_usermanager_getOwnerName(handle, deviceId, buf, ref len);

            return Utils.GetUtf8String(buf);
        }

        private void OnUserJoin(int handle, ref User user)
        {
            if (onUserJoinNotify != null) onUserJoinNotify(ref user);
        }

        private void OnUserLeave(int handle, ref User user)
        {
            if (onUserLeaveNotify != null) onUserLeaveNotify(ref user);
        }
        private void OnUserLeaveReson(int handle, int reson, ref User user)
        {
            // The reason code is passed through as a raw int before the user.
            if (onUserLeaveNotifyReson != null) onUserLeaveNotifyReson(reson, ref user);
        }

        private void OnUserUpdate(int handle, ref User user)
        {
            if (onUserUpdateNotify != null) onUserUpdateNotify(ref user);
        }
        private void OnUserStatus(int handle, UserStatus status, string fromId)
        {
            if (onUserStatusNotify != null) onUserStatusNotify(status, fromId);
        }
        private void OnUserData(int handle, byte[] userData, uint size, string fromId)
        {
            // userData and size are forwarded exactly as native code delivered them. size gives
            // the payload length in bytes.
            if (onUserDataNotify != null) onUserDataNotify(userData, size, fromId);
        }
    }
}
