/*
 * Keeps one Room per room id in a static list, each wrapping a native room handle created by
 * avd_room_init. obtain reuses or creates rooms, and the instance methods check the handle and
 * forward to the native API. Native notifications come back through the delegates in apiCB, which
 * raise the matching public events. A room owns its modules and a lazily created user manager.
 * clearNative releases the modules, then the manager, then the native room, while destoryRoom and
 * destoryAllRooms call leave first and also drop rooms from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using dorritix.avd.imp;

namespace dorritix.avd
{
    public class Room
    {
        public delegate void D_onJoinResult(int result);
        public event D_onJoinResult onJoinResult;

        public delegate void D_onLeaveIndication(int result, string fromId);
        public event D_onLeaveIndication onLeaveIndication;

        public delegate void D_onPublicData(byte[] data, uint len, String fromId);
        public event D_onPublicData onPublicData;

        public delegate void D_onPrivateData(byte[] data, uint len, String fromId);
        public event D_onPrivateData onPrivateData;

        public delegate void D_onAppDataNotify(string key, string value);
        public event D_onAppDataNotify onAppDataNotify;

        public delegate void D_onRoomStatusNotify(RoomStatus status);
        public event D_onRoomStatusNotify onRoomStatusNotify;

        public delegate void D_onConnectionStatus(ConnectionStatus status);
        public event D_onConnectionStatus onConnectionStatus;

        public delegate void D_onOutgoingInviteStatusNotify(OutgoingInviteType type, string roomId, string addr, OutgoingStatus status, string msg);
        public event D_onOutgoingInviteStatusNotify onOutgoingInviteStatusNotify;

        public delegate void D_onStreamKeepAliveTimeoutNotify(string userId, string userName, int mediaType, string deviceId, int ssrc);
        public event D_onStreamKeepAliveTimeoutNotify onStreamKeepAliveTimeoutNotify;

        /// <summary>
        /// Zero means not yet initialized or already released; checkStatus throws on it.
        /// </summary>
        private int handle = 0;
        /// <summary>
        /// Holding the callback struct in a field keeps its delegates referenced for as long as the
        /// Room is; obtain passes it by reference to avd_room_init.
        /// </summary>
        private AVDRoom_Callback apiCB;
        /// <summary>
        /// Holds at most one module per Type when modules come through getModule; addModule itself
        /// does not check for duplicates.
        /// </summary>
        private List<MModule> modules = new List<MModule>();
        protected MUserManager usermanager;

        void checkStatus()
        {
            if (handle == 0)
                throw new System.Exception("Room 尚未初始化");
        }

        /// <summary>
        /// Returns the first registered module of this type. Otherwise createModule builds one and
        /// registers it through addModule, so a second call with the same type returns that
        /// instance. An unsupported type gives null each time.
        /// </summary>
        public MModule getModule(MModule.Type type)
        {
            foreach (var mod in modules)
            {
                if(type == mod.getType())
                {
                    return mod;
                }
            }

            return MModule.createModule(this, type);
        }

        public void addModule(MModule mod)
        {
            modules.Add(mod);
        }

        /// <summary>
        /// Only code inside Room can construct it, and obtain does so. Each native callback slot is
        /// bound to the instance method that raises the matching event.
        /// </summary>
        private Room()
        {
            apiCB.onJoinResult = new imp_onJoinResult(OnJoinRoom);
            apiCB.onLeaveIndication = new imp_onLeaveIndication(OnLeaveRoom);
            apiCB.onPublicData = new imp_onPublicData(OnPublicData);
            apiCB.onPrivateData = new imp_onPrivateData(OnPrivateData);
            apiCB.onAppDataNotify = new imp_onAppDataNotify(OnAppDataNotify);
            apiCB.onRoomStatusNotify = new imp_onRoomStatusNotify(OnRoomStatusNotify);
            apiCB.onConnectionStatus = new imp_onConnectionStatus(OnConnectionStatus);
            apiCB.onOutgoingInviteStatusNotify = new imp_onOutgoingInviteStatusNotify(OnOutgoingInviteStatusNotify);
            apiCB.onStreamKeepAliveTimeoutNotify = new imp_onStreamKeepAliveTimeoutNotify(OnStreamKeepAliveTimeoutNotify);

            System.Diagnostics.Trace.WriteLine(string.Format("Room：{0}", this));
        }

        ~Room()
        {
            System.Diagnostics.Trace.WriteLine(string.Format("~Room：{0} handle：{1}", this, handle));
        }

        /// <summary>
        /// Returns at once when the handle is already 0, so repeated calls do nothing. Modules are
        /// cleared first, then the user manager, and then the native room is uninitialized and the
        /// handle zeroed. The room stays in the static list unless destoryRoom or destoryAllRooms
        /// removes it.
        /// </summary>
        public void clearNative()
        {
            if (handle == 0)
                return;

            System.Diagnostics.Trace.WriteLine(string.Format("Room clearNative handle：{0}", handle));
            foreach (var mod in modules)
            {
                mod.clearNative();
            }

            if (usermanager != null)
            {
                usermanager.clearNative();
            }
            if (handle != 0)
            {
                CApi.avd_room_uninit(handle);
                handle = 0;
            }
        }

        /// <summary>
        /// Process-wide registry that obtain searches by room id.
        /// </summary>
        static List<Room> rooms = new List<Room>();
        public static void destoryAllRooms()
        {
            System.Diagnostics.Trace.WriteLine(string.Format("Room.destoryAllRooms begin... rooms:{0}", rooms.Count));
            foreach (var r in rooms)
            {
                r.leave();
                r.clearNative();
            }

            rooms.Clear();
        }

        /// <summary>
        /// The match compares roomId with each stored room's getRoomId, which reads the id from
        /// native code and skips checkStatus. A new room is initialized and added only when none
        /// matches, so repeated calls with the same id return the same Room.
        /// </summary>
        public static Room obtain(string roomId)
        {
            Predicate<Room> match = item =>
            {
                return roomId.Equals(item.getRoomId());
            };

            Room room = rooms.Find(match);
            if (room == null)
            {
                room = new Room();
                CApi.avd_room_init(roomId, ref room.apiCB, out room.handle);
                rooms.Add(room);
                System.Diagnostics.Trace.WriteLine(string.Format("Room.obtain new room:{0} handle:{1}", room, room.handle));
            }
            return room;
        }

        /// <summary>
        /// A null room is ignored. The room leaves, is released and is removed from the static
        /// list, so a later obtain with the same id creates a new native room.
        /// </summary>
        public static void destoryRoom(Room room)
        {
            if (room == null)
                return;

            System.Diagnostics.Trace.WriteLine(string.Format("Room.destoryRoom begin... room:{0} handle:{1}", room, room.handle));
            room.leave();
            room.clearNative();

            rooms.Remove(room);
            System.Diagnostics.Trace.WriteLine(string.Format("Room.destoryRoom end."));
        }

        public int closeRoom()
        {
            checkStatus();
            return CApi.avd_room_close(handle);
        }

        public int getHandle()
        {
            return handle;
        }

        public MUserManager getUserManager()
        {
            if (usermanager == null)
            {
                usermanager = new MUserManager(this);
            }
            return usermanager;
        }

        /// <summary>
        /// The user name is turned into a UTF-8 byte array bounded by Utils.Max_UserName before it
        /// goes into the User struct. The return value is the native call's status; the join
        /// outcome is reported through OnJoinRoom and the onJoinResult event.
        /// </summary>
        public int joinAsync(String userId, String userName, String password)
        {
            checkStatus();
            User user = new User
            {
                userId = userId,
                userName = Utils.StrToUtf8ByteArray(userName, Utils.Max_UserName, true)
            };

            return CApi.avd_room_join(handle, ref user, password, null);
        }

        public int reJoin()
        {
            checkStatus();
            return CApi.avd_room_reJoin(handle);
        }

        /// <summary>
        /// Unlike most methods here, it returns 0 instead of throwing when the handle is 0, so the
        /// destroy paths can call it on a room that is already released.
        /// </summary>
        public int leave()
        {
            if (handle == 0)
                return 0;
            return CApi.avd_room_leave(handle, 0);
        }

        public int kickoutUser(string userId)
        {
            checkStatus();
            return CApi.avd_room_kickoutUser(handle, 0, userId);
        }

        public int updateRoomStatus(RoomStatus status)
        {
            checkStatus();
            return CApi.avd_room_updateRoomStatus(handle, status);
        }

        public RoomStatus getRoomStatus()
        {
            checkStatus();
            return CApi.avd_room_getRoomStatus(handle);
        }

        /// <summary>
        /// The native call gets a 256-byte buffer with its capacity in size; the bytes are decoded
        /// with Utils.GetUtf8String, and the size written back is not read.
        /// </summary>
        public string getAppData(string key)
        {
            checkStatus();
            uint size = 256;
            byte[] valueBuf = new byte[size];

            CApi.avd_room_getAppData(handle, key, valueBuf, ref size);
            return Utils.GetUtf8String(valueBuf);
        }

        public int updateAppData(string key, string value)
        {
            checkStatus();
            return CApi.avd_room_updateAppData(handle, key, value);
        }

        /// <summary>
        /// obtain's search also calls this method. It has no checkStatus call, so it passes
        /// whatever handle it holds to native code, with a buffer of Utils.Max_RoomId bytes.
        /// </summary>
        public string getRoomId()
        {
            uint idlen = Utils.Max_RoomId;
            byte[] roomId = new byte[idlen];
            CApi.avd_room_getRoomId(handle, roomId, ref idlen);

            return Utils.GetUtf8String(roomId);
        }

        public string getAppRoomId()
        {
            checkStatus();
            uint idlen = Utils.Max_RoomId;
            byte[] appRoomId = new byte[idlen];
            CApi.avd_room_getAppRoomId(handle, appRoomId, ref idlen);

            return Utils.GetUtf8String(appRoomId);
        }

        public string getRoomName()
        {
            checkStatus();
            uint rnamelen = Utils.Max_RoomName;
            byte[] roomName = new byte[rnamelen];
            CApi.avd_room_getRoomName(handle, roomName, ref rnamelen);

            return Utils.GetUtf8String(roomName);
        }

        /// <summary>
        /// The topic buffer is sized by Utils.Max_RoomName.
        /// </summary>
        public string getRoomTopic()
        {
            checkStatus();
            uint rtopiclen = Utils.Max_RoomName;
            byte[] roomTopic = new byte[rtopiclen];
            CApi.avd_room_getRoomTopic(handle, roomTopic, ref rtopiclen);

            return Utils.GetUtf8String(roomTopic);
        }

        public RoomInfo getRoomInfo()
        {
            checkStatus();
            RoomInfo info = new RoomInfo();
            CApi.avd_room_getRoomInfo(handle, ref info);
            return info;
        }


        /// <summary>
        /// The length passed is the UTF-8 byte count, not the character count: "héllo" has 5
        /// characters but takes 6 bytes.
        /// </summary>
        public int sendPublicData(string data)
        {
            checkStatus();
            byte[] bytes = Encoding.UTF8.GetBytes(data);

            return CApi.avd_room_sendPublicData(handle, bytes, (uint)bytes.Length);
        }

        public int sendPrivateData(string data, string toId)
        {
            checkStatus();
            byte[] bytes = Encoding.UTF8.GetBytes(data);

            return CApi.avd_room_sendPrivateData(handle, bytes, (uint)bytes.Length, toId);
        }

        public int enableStats(bool isEnable)
        {
            checkStatus();
            return CApi.avd_room_enableStats(handle, isEnable);
        }

        /// <summary>
        /// Converts UTF-8 bytes to UTF-16 and cuts the text at the first '\0', which drops buffer
        /// padding. For example, bytes 61 62 00 63 decode to "ab\0c" and return "ab". Without a
        /// '\0', the whole decoded text is returned.
        /// </summary>
        public static string GetDefaultString(byte[] utf8String)
        {
            utf8String = Encoding.Convert(Encoding.GetEncoding("UTF-8"), Encoding.Unicode, utf8String);

            string result = Encoding.Unicode.GetString(utf8String);
            int end = result.IndexOf('\0');
            if (end >= 0)
                result = result.Substring(0, end);

            return result;
        }

        public RoomStats getRoomStats()
        {
            checkStatus();
            RoomStats stats = new RoomStats();
            CApi.avd_room_getRoomStats(handle, ref stats);
            return stats;
        }

        public MediaStats getMediaStats(string deviceId)
        {
            checkStatus();
            MediaStats stats = new MediaStats();
            CApi.avd_room_getMediaStats(handle, deviceId, ref stats);
            return stats;
        }

        public int setOption(RoomOption type, string value)
        {
            checkStatus();
            return CApi.avd_room_setOption2(handle, type, value);
        }

        /// <summary>
        /// Uses the same 256-byte buffer pattern as getAppData.
        /// </summary>
        public string getOption(RoomOption type)
        {
            checkStatus();
            uint len = 256;
            byte[] option = new byte[len];

            CApi.avd_room_getOption2(handle, type, option, ref len);
            return Utils.GetUtf8String(option);
        }

        /// <summary>
        /// getUserManager runs before the event, so handlers of onJoinResult find the user manager
        /// already created.
        /// </summary>
        private void OnJoinRoom(int handle, int result)
        {
            getUserManager();
            if (onJoinResult != null)
                onJoinResult(result);
        }

        /// <summary>
        /// Native code calls each On* handler through apiCB. The handler passes its arguments,
        /// minus the native handle, to the public event, and with no subscribers the notification
        /// is dropped.
        /// </summary>
        private void OnLeaveRoom(int handle, int result, string fromId)
        {
            if (onLeaveIndication != null)
                onLeaveIndication(result, fromId);
        }

        private void OnPublicData(int handle, byte[] data, uint len, string fromId)
        {
            if (onPublicData != null)
                onPublicData(data, len, fromId);
        }

        private void OnPrivateData(int handle, byte[] data, uint len, string fromId)
        {
            if (onPrivateData != null)
                onPrivateData(data, len, fromId);
        }

        private void OnAppDataNotify(int handle, string key, string value)
        {
            if (onAppDataNotify != null)
                onAppDataNotify(key, value);
        }

        private void OnRoomStatusNotify(int handle, RoomStatus status)
        {
            if (onRoomStatusNotify != null)
                onRoomStatusNotify(status);
        }

        private void OnConnectionStatus(int handle, ConnectionStatus status)
        {
            if (onConnectionStatus != null)
                onConnectionStatus(status);
        }

        private void OnOutgoingInviteStatusNotify(int handle, OutgoingInviteType type, string roomId, string addr, OutgoingStatus status, string msg)
        {
            if (onOutgoingInviteStatusNotify != null)
                onOutgoingInviteStatusNotify(type, roomId, addr, status, msg);
        }
  
        private void OnStreamKeepAliveTimeoutNotify(int handle, string userId, string userName, int mediaType, string deviceId, int ssrc)
        {
            if(onStreamKeepAliveTimeoutNotify != null)
                onStreamKeepAliveTimeoutNotify(userId, userName, mediaType, deviceId, ssrc);
        }
    }
}
