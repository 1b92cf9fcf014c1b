/*
 * Wraps the native AVD engine behind a single, process-wide AVDEngine instance and defines FOURCC
 * codes for video formats. initAsync must succeed before the room and user-count calls, because
 * each of those runs checkStatus and throws while the native engine reports it is not working. The
 * room and user-count calls return only the immediate native code. Their outcome arrives later
 * through native callbacks, which the private E_ handlers pass on to the public events. Every
 * request takes a fresh id from one shared counter and passes it by reference to the native
 * function, and the result events carry a callId argument.
 */
using System;
using dorritix.avd.imp;

namespace dorritix.avd
{
    public static class VideoFormat
    {
        # region 常用视频图片格式
        public static UInt32 FOURCC_I420 = FOURCC('I', '4', '2', '0');
        public static UInt32 FOURCC_YV12 = FOURCC('Y', 'V', '1', '2');
        public static UInt32 FOURCC_NV21 = FOURCC('N', 'V', '2', '1');
        public static UInt32 FOURCC_NV12 = FOURCC('N', 'V', '1', '2');

        public static UInt32 FOURCC_YUY2 = FOURCC('Y', 'U', 'Y', '2');
        public static UInt32 FOURCC_UYVY = FOURCC('U', 'Y', 'V', 'Y');

        public static UInt32 FOURCC_MJPG = FOURCC('M', 'J', 'P', 'G');

        public static UInt32 FOURCC_ARGB = FOURCC('A', 'R', 'G', 'B');
        public static UInt32 FOURCC_24BG = FOURCC('2', '4', 'B', 'G');

        public static UInt32 FOURCC_H264 = FOURCC('H', '2', '6', '4');      //H264
        public static UInt32 FOURCC_H265 = FOURCC('H', '2', '6', '5');      //H265
        # endregion
        /// <summary>
        /// Packs four characters into one 32-bit code, with a in bits 0–7 and d in bits 24–31, by
        /// shifting each character code and OR-ing them. For 'H','2','6','4' this gives 0x48 |
        /// 0x32&lt;&lt;8 | 0x36&lt;&lt;16 | 0x34&lt;&lt;24 = 0x34363248.
        /// </summary>
        public static UInt32 FOURCC(char a, char b, char c, char d)
        {
            UInt32 _a = Convert.ToUInt32(a);
            UInt32 _b = (Convert.ToUInt32(b) << 8);
            UInt32 _c = (Convert.ToUInt32(c) << 16);
            UInt32 _d = (Convert.ToUInt32(d) << 24);
            return _a | _b | _c | _d;
        }
    }    
    
    public class AVDEngine
    {
        # region 对外属性
        /// <summary>
        /// These accessors only read and write the stored fields, so assigning them does not reach
        /// the native engine. The engine gets its server and keys only as initAsync arguments, and
        /// initAsync overwrites these fields after a successful start.
        /// </summary>
        public string ServerUrl
        {
            get { return serverUrl; }
            set { serverUrl = value; }
        }
        public string AppKey
        {
            get { return appKey; }
            set { appKey = value; }
        }
        public string AppSecret
        {
            get { return appSecret; }
            set { appSecret = value; }
        }
        # endregion

        # region 对外事件接口
        /// <summary>
        /// An event is raised only if a handler is attached when the native result arrives; a
        /// result that arrives with no subscriber is dropped.
        /// </summary>
        public event onInitResult onInitResult;
        public event onUninitResult onUninitResult;
        public event onGetRoomResult onGetRoomResult;
        public event onScheduleRoomResult onScheduleRoomResult;
        public event onCancelRoomResult onCancelRoomResult;
        public event onGetUsersCountResult onGetUsersCountResult;
        #endregion

        # region 私有属性
        private string serverUrl;
        private string appKey;
        private string appSecret;
        /// <summary>
        /// Backs generateCallId. It starts at 0, so the first id handed out is 1, and the room,
        /// user-count and scheduling calls on this instance all share it.
        /// </summary>
        private UInt32 callIdIdx;
        /// <summary>
        /// Holds the delegates registered with the native engine. As a field of the singleton, it
        /// keeps them reachable, so the garbage collector cannot reclaim them while native code may
        /// still call through them.
        /// </summary>
        private dorritix.avd.imp.AVDEngine_Callback apiCB;
        #endregion 

        #region 构造、单例
        private static AVDEngine g_instance;
        private AVDEngine()
        {
            callIdIdx = 0;
        }
        /// <summary>
        /// Throws instead of passing a request to a native engine that reports it is not working.
        /// </summary>
        private void checkStatus()
        {
            if (!isWorking())
                throw new System.Exception("AVD引擎尚未初始化");
        }
        /// <summary>
        /// Pre-increments the shared counter, so ids run 1, 2, 3 across every request kind on this
        /// instance.
        /// </summary>
        private UInt32 generateCallId()
        {
            return ++callIdIdx;
        }
        /// <summary>
        /// Lazily creates the single instance on first use. The private constructor only zeroes the
        /// counter, so creating it does no native work.
        /// </summary>
        public static AVDEngine instance()
        {
            if (g_instance == null)
            {
                g_instance = new AVDEngine();
            }
            return g_instance;
        }
        # endregion

        #region 基本方法
        /// <summary>
        /// If the engine already reports working, this returns 0 at once and leaves the callbacks
        /// and the stored ServerUrl, AppKey and AppSecret unchanged. A non-zero native code is
        /// thrown as an exception, so a normal return is always 0.
        /// </summary>
        public int initAsync(string serverUrl, string appKey, string appSecret)    // AVD引擎初始化
        {
            if (isWorking()){
                return 0;
            }

            // Every delegate is placed in apiCB before avd_engine_init, because that call hands
            // the struct to native code by reference.
            apiCB.onInitResult = new onInitResult(E_onInitResult);      
            apiCB.onUninitResult = new onUninitResult(E_onUninitResult);
            apiCB.onFindRoomsResult = new onFindRoomsResult(E_onFindRoomsResult);
            apiCB.onGetRoomResult = new onGetRoomResult(E_onGetRoomResult);
            apiCB.onScheduleRoomResult = new onScheduleRoomResult(E_onScheduleRoomResult);
            apiCB.onCancelRoomResult = new onCancelRoomResult(E_onCancelRoomResult);
            apiCB.onGetUsersCountResult = new onGetUsersCountResult(E_onGetUsersCountResult);
            int ret = CApi.avd_engine_init(ref apiCB, serverUrl, appKey, appSecret);
            if (ret != 0)
            {
                throw new System.Exception(string.Format("AVDEngine 初始化失败, ret:{0}", ret));
            }
            // The settings are stored only after success, so a failed start keeps the previous
            // values.
            this.serverUrl = serverUrl;
            this.appKey = appKey;
            this.appSecret = appSecret;

            return ret;
        }

        /// <summary>
        /// Destroys all rooms first, while the native engine is still running, then returns the
        /// native uninit code.
        /// </summary>
        public int uninit()                                                         // AVD引擎反初始化
        {
            Room.destoryAllRooms();                                                                                          
            return CApi.avd_engine_uninit();
        }

        /// <summary>
        /// Only a native value of exactly 1 counts as working; any other value reads as false.
        /// </summary>
        public bool isWorking()
        {
            return 1 == CApi.avd_engine_isWorking();                                                  // 是否初始化
        }

        public int setLogParams(string @params, string filename)                    // 设置日志参数
        {
            return CApi.avd_engine_setLogParams(@params, filename);
        }

        public string getVersion()                                                  // 获取SDK版本
        {
            // Native code fills a 32-byte buffer. The text is read up to the first zero byte, or
            // across the whole buffer if there is none.
            byte[] version = new byte[32];
            CApi.avd_engine_getVersion(version, 32);
            return Utils.GetUtf8String(version);
        }

        public string getErrorMessage(int code)                                     // 获取错误消息
        {
            // size goes in as the buffer capacity and is passed by reference, so native code may
            // change it. The text is still cut at the first zero byte.
            UInt32 size = 128;
            byte[] message = new byte[size];
            CApi.avd_engine_getErrorMessage(code, message, ref size);
            return Utils.GetUtf8String(message);
        }

        public void setProxy(ProxyType type, string ip, int port, string username, string password)
        {
            CApi.avd_engine_setProxy(type, ip, port, username, password);
        }

        public bool hasFunction(FunctionType ft)                                    // 检查是否有此功能
        {
            return 1 == CApi.avd_engine_hasFunction(ft);
        }

        public int getFunctions()                                                   // 获取功能列表
        {
            return CApi.avd_engine_getFunctions();
        }

        public int setOption(EngineOption type, string value)                       // 设置选项
        {
            return CApi.avd_engine_setOption2(type, value);
        }

        /// <summary>
        /// Reads the option into a 128-byte buffer and decodes it up to the first zero byte; the
        /// native return code is not passed back.
        /// </summary>
        public string getOption(EngineOption type)                                  // 获取选项
        {
            UInt32 size = 128;
            byte[] message = new byte[size];
            CApi.avd_engine_getOption2(type, message, ref size);
            return Utils.GetUtf8String(message);
        }
        #endregion

        #region 房间相关
        /// <summary>
        /// Builds a RoomInfo and asks the native engine to schedule the room; the new room id comes
        /// later in onScheduleRoomResult. roomName and roomTopic become 256-byte, zero-filled UTF-8
        /// arrays holding at most 255 bytes. maxAttendee also sets the audio and video limits, and
        /// the room mode is always the default.
        /// </summary>
        public int scheduleRoomAsync(string roomName, string roomTopic,             // 创建会议(异步),返回的结果通过上层订阅的onScheduleRoomResult事件通知上层
            string appRoomId, string roomId, string ownerId,
            string confPassword, string hostPassword, 
            string hostId, UInt32 maxAttendee)   
        {
            checkStatus();
            RoomInfo roomInfo = new RoomInfo
            {
                roomName = Utils.StrToUtf8ByteArray(roomName, Utils.Max_RoomName, true),
                roomTopic = Utils.StrToUtf8ByteArray(roomTopic, Utils.Max_RoomName, true),
                appRoomId = appRoomId,
                ownerId = ownerId,
                confPassword = confPassword,
                hostPassword = hostPassword,
                hostId = hostId,
                maxAttendee = maxAttendee,
                maxAudio = maxAttendee,
                maxVideo = maxAttendee,
                roomMode = (uint)RoomMode.RoomMode_Default,
                roomId = roomId,
            };
            UInt32 callId = generateCallId();
            return CApi.avd_engine_scheduleRoom(ref callId, ref roomInfo);
        }
        
        /// <summary>
        /// Both lookups report through the same onGetRoomResult event; this one looks up by roomId
        /// and the next by appRoomId.
        /// </summary>
        public int getRoomByRoomIdAsync(string roomId)                              // 查询会议(异步),返回的结果通过上层订阅的onGetRoomResult事件通知上层
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_engine_getRoomByRoomId(ref callId, roomId);
        }

        public int getRoomByAppRoomIdAsync(string appRoomId)                        // 查询会议(异步),返回的结果通过上层订阅的onGetRoomResult事件通知上层
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_engine_getRoomByAppRoomId(ref callId, appRoomId);
        }

        public int cancelRoomAsync(string roomId)                                   // 取消会议(异步),返回的结果通过上层订阅的onCancelRoomResult事件通知上层
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_engine_cancelRoom(ref callId, roomId);
        }
        # endregion

        #region 其它相关
        /// <summary>
        /// Returns the immediate native code, not the count; the count arrives as usersCount.
        /// </summary>
        public int getUsersCount(string roomId)                                     // 查询会议成员数(异步),返回的结果通过上层订阅的onGetUsersCountResult事件通知上层
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_engine_getUsersCount(ref callId, roomId);
        }
        #endregion

        # region 引擎SDK回调
        /// <summary>
        /// Each E_ handler is the managed target of one native callback. It passes its arguments
        /// unchanged to the matching public event and does nothing when no handler is attached.
        /// </summary>
        private void E_onInitResult(int result)
        {
            if (onInitResult != null) this.onInitResult(result); 
        }
        private void E_onUninitResult(int result)
        {
            if (onUninitResult != null) this.onUninitResult(result); 
        }
        private void E_onFindRoomsResult(UInt32 callId, int result, IntPtr rooms, UInt32 numOfRoom)
        {
        }
        private void E_onGetRoomResult(UInt32 callId, int result, ref RoomInfo room)
        {
            if (onGetRoomResult != null) this.onGetRoomResult(callId, result, ref room);
        }
        private void E_onScheduleRoomResult(UInt32 callId, int result, string roomId)
        {
            if (onScheduleRoomResult != null) this.onScheduleRoomResult(callId, result, roomId);
        }
        private void E_onCancelRoomResult(UInt32 callId, int result, string roomId)
        {
            if (onCancelRoomResult != null) this.onCancelRoomResult(callId, result, roomId);
        }
        private void E_onGetUsersCountResult(UInt32 callId, int result, UInt32 usersCount, string roomId)
        {
            if (onGetUsersCountResult != null) this.onGetUsersCountResult(callId, result, usersCount, roomId);
        }
        # endregion
    }
}
