/*
 * Binds managed code to the native avd_sdk library through static P/Invoke declarations, grouped
 * by module: engine, room, per-room modules for users, chat, audio, video, screen, whiteboard and
 * recording, plus standalone rendering, screen recording and injected video. Int handles tie the
 * modules together. avd_room_init writes a room handle that the per-room init calls take, while
 * the audio and video device modules take the audio or video module's handle instead, so inits run
 * parent first. Results come back as int codes, through ref or out parameters, into caller-sized
 * byte arrays or unmanaged buffers, or through the callback structs passed by reference to most
 * init calls. Nothing is cached here, and each method is one direct native call.
 */
using System;
using System.Runtime.InteropServices;

namespace dorritix.avd.imp
{
    /// <summary>
    /// AVD SDK 原生接口（libavd_sdk）
    /// </summary>
    public static class CApi
    {
        #region engine
        /// <summary>
        /// The library name has no extension, so the runtime probes platform forms such as
        /// avd_sdk.dll or libavd_sdk.so. The library loads on the first call to any method here,
        /// and a missing export shows up as EntryPointNotFoundException only when that method is
        /// first called. The callback struct goes by reference, so native code gets its address.
        /// Any delegates it carries must stay reachable for as long as native code may call them,
        /// because the marshaler does not keep them alive after the call returns.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_init(ref AVDEngine_Callback cb, string serverUrl, string appKey, string appSecret);
        /// <summary>
        /// Takes no handle, so engine state lives on the native side rather than in a managed
        /// object; it is the counterpart of avd_engine_init.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_uninit();
        /// <summary>
        /// Returns int rather than bool, so no BOOL conversion applies and the caller reads the raw
        /// value.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_isWorking();
        /// <summary>
        /// The @ prefix only lets the C# keyword params serve as a parameter name. Binding uses the
        /// method name and parameter order, never parameter names, so this has no effect on the
        /// native side. Both strings use the default ANSI string marshaling, which on .NET Core is
        /// UTF-8 outside Windows and the active code page on Windows.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_setLogParams(string @params, string filename);
        /// <summary>
        /// len goes by value, so native code can learn the array's capacity but cannot report a
        /// written length back through it; the caller works out from the bytes where the text
        /// stops. Pass a len no larger than version.Length, for example 64 with a 64-byte array.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_getVersion(byte[] version, int len);
        /// <summary>
        /// byte[] is blittable, so the marshaler pins the array and native writes land directly in
        /// it. size goes by reference: it carries the array capacity in and brings back whatever
        /// value native code leaves in it. Keep size no larger than message.Length.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_getErrorMessage(int code, byte[] message, ref UInt32 size);
        /// <summary>
        /// ProxyType crosses as its underlying integer value. The address and credential strings
        /// use the same default ANSI marshaling as the other string parameters.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_setProxy(ProxyType type, string ip, int port, string username, string password);
        /// <summary>
        /// Asks about one FunctionType at a time and returns int, not bool.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_hasFunction(FunctionType ft);
        /// <summary>
        /// Returns one int for the whole set. Decoding it is up to the caller.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_getFunctions();
        /// <summary>
        /// Option values are written as text.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_setOption2(EngineOption type, string value);
        /// <summary>
        /// Unlike the setter, this reads the option back as bytes into a caller array sized by
        /// size, which is passed by reference in both directions. The caller must decode the bytes
        /// to text.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_getOption2(EngineOption type, byte[] value, ref UInt32 size);
        /// <summary>
        /// callId is by reference so native code can write an identifier for this request, and the
        /// engine's result events in the example carry a callId argument. RoomInfo is passed by
        /// address, and changes native code makes to it come back to the caller because the
        /// parameter is ref.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_scheduleRoom(ref UInt32 callId, ref RoomInfo roomInfo);
        /// <summary>
        /// Only a call id comes back. The signature has no room output, so any room data cannot
        /// arrive through this call's parameters.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_getRoomByRoomId(ref UInt32 callId, string roomId);
        /// <summary>
        /// Same shape as the room-id lookup above, but keyed by the application's own room id
        /// string.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_getRoomByAppRoomId(ref UInt32 callId, string appRoomId);
        /// <summary>
        /// Follows the same request pattern, returning only a code and a call id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_cancelRoom(ref UInt32 callId, string roomId);
        /// <summary>
        /// The count is not among the parameters. Only a call id is written back.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_engine_getUsersCount(ref UInt32 callId, string roomId);
        #endregion

        #region room
        /// <summary>
        /// The handle comes back through out, so the caller's variable needs no starting value.
        /// That handle is the first argument of every avd_room_* call and the roomHandle of the
        /// per-room init calls below.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_init(string roomId, ref AVDRoom_Callback cb, out int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_uninit(int handle);
        /// <summary>
        /// The joinResult delegate is marshaled to a native function pointer that is valid only
        /// while the delegate object is reachable. Keep a managed reference to it until the join
        /// result has been delivered, or the garbage collector may reclaim it first. user goes by
        /// address like the other ref structs.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_join(int handle, ref User user, string password, AVDFuncJoinResult joinResult);
        /// <summary>
        /// Needs only the room handle, so it reuses whatever join data native code kept from the
        /// earlier join.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_reJoin(int handle);
        /// <summary>
        /// reason is a plain int, and its values are not defined in this class.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_leave(int handle, int reason);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_close(int handle);
        /// <summary>
        /// Takes the same kind of int reason as avd_room_leave, plus the target user's id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_kickoutUser(int handle, int reason, string userId);
        /// <summary>
        /// RoomStatus crosses as its underlying integer.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_updateRoomStatus(int handle, RoomStatus status);
        /// <summary>
        /// Returns the RoomStatus enum directly instead of an int code. A failure cannot be told
        /// apart from a status value through this signature.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern RoomStatus avd_room_getRoomStatus(int handle);
        /// <summary>
        /// Same buffer pattern as the engine getters: the caller allocates value, passes its
        /// capacity in size, and reads size back after the call.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getAppData(int handle, string key, byte[] value, ref uint size);
        /// <summary>
        /// Writes take plain strings, while reads return bytes, so the caller must decode what
        /// avd_room_getAppData returns.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_updateAppData(int handle, string key, string value);
        /// <summary>
        /// This getter and the three after it share one pattern. The caller allocates a byte array,
        /// passes its capacity in len, and reads len back after the call. The bytes then need
        /// decoding to text.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getRoomId(int handle, byte[] roomId, ref uint len);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getAppRoomId(int handle, byte[] appRoomId, ref uint len);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getRoomName(int handle, byte[] roomName, ref uint len);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getRoomTopic(int handle, byte[] roomTopic, ref uint len);
        /// <summary>
        /// The caller supplies a RoomInfo, and native code fills it through the reference.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getRoomInfo(int handle, ref RoomInfo info);
        /// <summary>
        /// Arrays marshal as a pointer to their first element, so native code learns the byte count
        /// only from len. Keep len no larger than data.Length.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_sendPublicData(int handle, byte[] data, uint len);
        /// <summary>
        /// Same as public data, with toId naming the single recipient.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_sendPrivateData(int handle, byte[] data, uint len, string toId);
        /// <summary>
        /// isEnable is marshaled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_enableStats(int handle, bool isEnable);
        /// <summary>
        /// Both stats calls fill a caller-supplied struct by reference. Media stats are kept per
        /// device id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getRoomStats(int handle, ref RoomStats stats);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getMediaStats(int handle, string deviceId, ref MediaStats stats);
        /// <summary>
        /// Room options mirror the engine's: text in here, bytes out through avd_room_getOption2
        /// with a by-ref length.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_setOption2(int handle, RoomOption type, string value);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_room_getOption2(int handle, RoomOption type, byte[] value, ref uint len);
        #endregion

        #region usermanager
        /// <summary>
        /// Takes the handle written by avd_room_init. The module handle here is ref, not out, so C#
        /// requires the caller to assign the variable before the call, and its value travels in as
        /// well as out.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_init(int roomHandle, ref AVDUserManager_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_uninit(int handle);
        /// <summary>
        /// updateUser and getSelfUser both pass a User by address. One sends it, and the other has
        /// native code fill it.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_updateUser(int handle, ref User user);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_getSelfUser(int handle, ref User user);
        /// <summary>
        /// The id and data getters use the caller-sized byte array with a by-ref length.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_getSelfUserId(int handle, byte[] buf, ref uint len);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_getSelfUserData(int handle, byte[] buf, ref uint len);
        /// <summary>
        /// Membership checks here return int, not bool.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_hasUser(int handle, string userId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_updateSelfUserData(int handle, string data);
        /// <summary>
        /// status is an unsigned int, and its meaning is not defined in this class.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_updateSelfUserStatus(int handle, uint status);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_getUser(int handle, string userId, ref User user);
        /// <summary>
        /// Gives the number of participants, which helps size the array for
        /// avd_usermanager_getParticipants.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_usermanager_getParticipantsCount(int handle);
        /// <summary>
        /// begindex picks the first entry, and len tells native code how many fit. Because the
        /// array is passed by ref with SizeParamIndex = 2 (zero-based, so len), the marshaler
        /// builds the returned User[] using the element count in len after the call. For example, a
        /// len of 10 going in and 3 coming back yields a three-element array.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_getParticipants(int handle, uint begindex, ref uint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ref User[] buf);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_isSelfUser(int handle, string userId);
        /// <summary>
        /// Like avd_usermanager_isSelfUser but keyed by device id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_isSelfDevice(int handle, string deviceId);
        /// <summary>
        /// The owner lookups go from a device id to its owner's id or name, using the usual buffer
        /// and by-ref length.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_getOwnerId(int handle, string deviceId, byte[] buf, ref uint len);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_usermanager_getOwnerName(int handle, string deviceId, byte[] buf, ref uint len);
        #endregion

        #region chat
        /// <summary>
        /// Takes a room handle, with the module handle passed by ref as in the other per-room
        /// inits.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_chat_init(int roomHandle, ref AVDChat_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_chat_uninit(int handle);
        /// <summary>
        /// Messages go as bytes with an explicit length, so the caller picks the text encoding.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_chat_sendPublicMessage(int handle, byte[] message, uint len);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_chat_sendPrivateMessage(int handle, byte[] message, uint len, string toId);
        /// <summary>
        /// pt is raw memory, so the marshaler allocates, copies and frees nothing for it. The
        /// caller allocates an unmanaged block large enough for count entries, for example with
        /// Marshal.AllocHGlobal, reads the entries with Marshal.PtrToStructure, and frees the block
        /// afterwards. count goes by reference, and latest is marshaled as a 4-byte BOOL.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_chat_getPublicHistoryMessage(int handle, bool latest, uint beginIndex, ref uint count, IntPtr pt);
        /// <summary>
        /// Same contract as the public history call, limited to the conversation with userId.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_chat_getPrivateHistoryMessage(int handle, string userId, bool latest, uint beginIndex, ref uint count, IntPtr pt);
        #endregion

        #region audio
        /// <summary>
        /// The handle written here is the audioHandle that avd_audiodevice_init expects, so this
        /// init must run first.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_init(int roomHandle, ref AVDAudio_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_uninit(int handle);
        /// <summary>
        /// Open and close return int codes. Status comes separately from
        /// avd_audio_getMicrophoneStatus.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_openMicrophone(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_closeMicrophone(int handle);
        /// <summary>
        /// Returns the DeviceStatus enum directly, with no separate error code.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern DeviceStatus avd_audio_getMicrophoneStatus(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_muteMicrophone(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_unmuteMicrophone(int handle);
        /// <summary>
        /// Bool returns use the default 4-byte Win32 BOOL marshaling, where any nonzero value
        /// becomes true.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool avd_audio_ismuteMicrophone(int handle);
        /// <summary>
        /// Speaker mute controls local playout and takes only the module handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_muteSpeaker(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_unmuteSpeaker(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool avd_audio_ismuteSpeaker(int handle);
        /// <summary>
        /// Reads a remote user's microphone state by user id, again as a DeviceStatus.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern DeviceStatus avd_audio_getRemoteMicrophoneStatus(int handle, string userId);
        /// <summary>
        /// The remotecmd calls address another user by id rather than acting on the local
        /// microphone.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_remotecmdOpenMicrophone(int handle, string userId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_remotecmdCloseMicrophone(int handle, string userId);
        /// <summary>
        /// Audio subscription is keyed by user id, whereas avd_video_subscribe and
        /// avd_screen_subscribe are keyed by device id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_subscribe(int handle, string userId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_unsubscribe(int handle, string userId);
        /// <summary>
        /// The two counts bound the indexes passed to the by-index getters below.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_audio_getPubAudioUsersCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_audio_getSubAudioUsersCount(int handle);
        /// <summary>
        /// userId is out, so native code writes into fresh TUserId storage and the caller needs no
        /// initialized struct.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_getPubAudioUserByIndex(int handle, uint index, out TUserId userId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_getSubdAudioUserByIndex(int handle, uint index, out TUserId userId);
        /// <summary>
        /// Both checks take a user id and return a BOOL-marshaled bool.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool avd_audio_isAudioPublished(int handle, string userId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool avd_audio_isAudioSubscribed(int handle, string userId);
        /// <summary>
        /// Level monitoring is toggled with two int-returning calls and queried through
        /// avd_audio_ismonitorAudioLevel.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_monitorAudioLevel(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audio_unmonitorAudioLevel(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool avd_audio_ismonitorAudioLevel(int handle);
        #endregion

        #region audiodevice
        /// <summary>
        /// Takes the audio module's handle, not a room handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_init(int audioHandle, ref AVDAudioDevice_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_uninit(int handle);
        /// <summary>
        /// The microphone and speaker lists work as a count followed by an out CDevice for each
        /// index.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_audiodevice_getMicrophoneCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_getMicrophone(int handle, uint index, out CDevice device);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_audiodevice_getSpeakerCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_getSpeaker(int handle, uint index, out CDevice device);
        /// <summary>
        /// The current recording microphone comes back as a whole CDevice, but setting it takes
        /// only the device id string.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_getRecordingMicrophone(int handle, out CDevice device);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_setRecordingMicrophone(int handle, string deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_getPlayoutSpeaker(int handle, out CDevice device);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_setPlayoutSpeaker(int handle, string deviceId);
        /// <summary>
        /// Volumes are unsigned ints. Their valid range is not set by this declaration.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_audiodevice_getRecordingVolume(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_setRecordingVolume(int handle, uint volume);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_audiodevice_getPlayoutVolume(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_setPlayoutVolume(int handle, uint volume);
        /// <summary>
        /// Start and stop carry only the handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_recordPlayStart(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_recordPlayStop(int handle);
        /// <summary>
        /// loop is marshaled as a 4-byte BOOL. avd_audiodevice_stopVoice below takes no file, so it
        /// ends whatever is playing on this handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_playVoice(int handle, string file, bool loop);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_audiodevice_stopVoice(int handle);
        #endregion

        #region audioexport
        /// <summary>
        /// With no EntryPoint, the method name is the export name, and the lookup is
        /// case-sensitive. The capital A must match the native export exactly, and so must the
        /// whitebord spelling further down.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_Audioexport_init(int roomHandle, ref Audioexport_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_Audioexport_uninit(int handle);
        /// <summary>
        /// freq and channels are 32-bit ints naming the format wanted for the chosen user's audio.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_Audioexport_selectUser4Export(int handle, string userId, Int32 freq, Int32 channels);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_Audioexport_stopExport(int handle);
        #endregion

        #region video
        /// <summary>
        /// The handle written here is the videoHandle that avd_videodevice_init expects.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_init(int roomHandle, ref AVDVideo_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_uninit(int handle);
        /// <summary>
        /// render is a plain int, the same type avd_render_create writes through its out handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_previewLocalCamera(int handle, int render);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_previewLocalCameraWithDeviceId(int handle, string deviceId, int render);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_unpreviewLocalCamera(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_unpreviewLocalCameraWithDeviceId(int handle, string deviceId);
        /// <summary>
        /// The plain publish and unpublish calls name no device. The variants below pick one by
        /// CCamera or device id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_publishLocalCamera(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_unpublishLocalCamera(int handle);
        /// <summary>
        /// CCamera goes by address, so the caller fills it, for example from
        /// avd_videodevice_getLocalCamera.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_publishLocalCameraWithDevice(int handle, ref CCamera camera);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_unpublishLocalCameraWithDeviceId(int handle, string deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_subscribe(int handle, string deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_unsubscribe(int handle, string deviceId);
        /// <summary>
        /// The two bitrates are ints in the units their names state, for one device.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_setVideoBitrate(int handle, string deviceId, int minBitrateBps, int maxBitrateBps);
        /// <summary>
        /// quality is a plain int, and its values are not defined here.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_changeSubscribedVideoQuality(int handle, string deviceId, int quality);
        /// <summary>
        /// Each count pairs with a by-index getter that fills a caller-supplied CCamera.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_video_getPublishedCameraCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_getPublishedCamera(int handle, uint index, ref CCamera camera);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_video_getSubscribedCameraCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_getSubscribedCamera(int handle, uint index, ref CCamera camera);
        /// <summary>
        /// Swaps the source from one local device id to another in one call.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_switchLocalCamera(int handle, string fromId, string toId);
        /// <summary>
        /// Asks another user's camera to publish, described by a full CCamera. Unpublishing needs
        /// only its device id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_remotecmdPublishCamera(int handle, ref CCamera camera);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_remotecmdUnpublishCamera(int handle, string deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_setMirror(int handle, string deviceId, bool mirror);
        /// <summary>
        /// attachRender binds a render to a device. It can be undone by render handle alone or by
        /// device id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_attachRender(int handle, string deviceId, int render);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_detachRender(int handle, int render);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_detachRenderWithDeviceId(int handle, string deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool avd_video_isCameraPublished(int handle, string deviceId);
        /// <summary>
        /// level is an int and description a string, both sent for one device.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_updateCameraData(int handle, string deviceId, int level, string description);
        /// <summary>
        /// videoCapturerHandle has the same name and type as the handle
        /// avd_fakeVideoCapturer_create fills, so a capturer is created before it is used here.
        /// fakeDevice describes it as a CCamera.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_previewLocalCameraWithFakeCapturer(int handle, ref CCamera fakeDevice, int videoCapturerHandle, int render);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_video_publishLocalCameraWithFakeCapturer(int handle, ref CCamera fakeDevice, int videoCapturerHandle);
        #endregion

        #region videodevice
        /// <summary>
        /// Takes the video module's handle, not a room handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_videodevice_init(int videoHandle, ref AVDVideoDevice_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_videodevice_uninit(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_videodevice_getLocalCameraCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_videodevice_getLocalCamera(int handle, uint index, ref CCamera camera);
        /// <summary>
        /// The capabilities count sizes the unmanaged block passed as pt to the next call, whose
        /// count goes by reference.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_videodevice_getCameraCapabilitiesCount(int handle, string deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_videodevice_getCameraCapabilities(int handle, string deviceId, ref uint count, IntPtr pt);
        /// <summary>
        /// Remote cameras follow the same count, then IntPtr block pattern, per user id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_videodevice_getRemoteCameraCount(int handle, string userId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_videodevice_getRemoteCameras(int handle, string userId, ref uint count, IntPtr pt);
        /// <summary>
        /// CameraCapability goes by address for the chosen device.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_videodevice_setCaptureCapability(int handle, string deviceId, ref CameraCapability capability);
        /// <summary>
        /// Reads the default camera into a CCamera, while setting it takes only the device id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_videodevice_getDefaultCamera(int handle, ref CCamera camera);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_videodevice_setDefaultCamera(int handle, string deviceId);
        #endregion

        #region screen
        /// <summary>
        /// Another per-room module init that takes the room handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_init(int roomHandle, ref AVDScreen_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_uninit(int handle);
        /// <summary>
        /// CScreenWindow goes by address and describes the window or screen to publish.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_publishScreen(int handle, ref CScreenWindow win);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_unpublishScreen(int handle);
        /// <summary>
        /// Switches the published source by window id string.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_swithToScreen(int handle, string winId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_subscribe(int handle, string deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_unsubscribe(int handle, string deviceId);
        /// <summary>
        /// These two counts return int, while the window count further down returns uint.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_getPublishedScreenCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_getPublishedScreen(int handle, uint index, ref CScreenWindow win);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_getSubscribedScreenCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_getSubscribedScreen(int handle, uint index, ref CScreenWindow win);
        /// <summary>
        /// The render attach and detach calls have the same shape as the video module's.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_attachRender(int handle, string deviceId, int render);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_detachRender(int handle, int render);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_detachRenderWithDeviceId(int handle, string deviceId);
        /// <summary>
        /// Lists capturable windows through this module's handle, one CScreenWindow per index.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint avd_screen_getScreenWindowCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_getScreenWindow(int handle, uint index, ref CScreenWindow win);
        /// <summary>
        /// Annotation starts and stops per screen id. Annotating someone else's screen also takes a
        /// render handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_startAnnotation(int handle, string screenId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_stopAnnotation(int handle, string screenId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_startOtherAnnotation(int handle, string screenId, int render);
        /// <summary>
        /// The bar position is two int coordinates.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screen_setAnnotationBarPosition(int handle, int x, int y);
        /// <summary>
        /// Needs no module handle. size is out, so the caller needs no starting value, unlike the
        /// ref counts of the other IntPtr list calls, which carry a value both ways. pt is
        /// caller-managed unmanaged memory.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_getScreenWindows(out int size, IntPtr pt);
        #endregion

        #region screenrecorder
        /// <summary>
        /// Needs no room, so a screen recorder exists apart from any session. The handle comes back
        /// through out and is released with avd_screenrecorder_destroy.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_create(out int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_destroy(int handle);
        /// <summary>
        /// The file name is a string with default ANSI marshaling.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_setRecorderFile(int handle, string filename);
        /// <summary>
        /// fps, bitrate, width and height are all unsigned ints.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_setVideoFps(int handle, uint fps);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_setVideoBitRate(int handle, uint bitRate);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_setVideoResolution(int handle, uint width, uint height);
        /// <summary>
        /// AudioRecordedType crosses as its underlying integer.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_setRecordedAudio(int handle, AudioRecordedType recordedAudio);
        /// <summary>
        /// Takes the same CScreenWindow struct as the screen module, so an entry read from
        /// avd_screen_getScreenWindow has the right type here.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_setRecordedScreen(int handle, ref CScreenWindow win);
        /// <summary>
        /// Start, stop, pause and restore take only the handle and return int codes.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_startScreenRecord(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_stopScreenRecord(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_pauseScreenRecord(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_screenrecorder_restoreScreenRecord(int handle);
        /// <summary>
        /// Returns a BOOL-marshaled bool.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool avd_screenrecorder_isStarted(int handle);
        #endregion

        #region whiteboard
        /// <summary>
        /// Takes the room handle, with the module handle passed by ref.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_whitebord_init(int roomHandle, ref MWhiteBoard_Callback cb, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_whitebord_uninit(int handle);
        /// <summary>
        /// The board goes by reference here.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_createBoard(int handle, ref TWhiteboard board);
        /// <summary>
        /// Share, remove and close each name the board by id.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_shareBoard(int handle, string id);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_removeBoard(int handle, string id);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_closeBoard(int handle, string id);
        /// <summary>
        /// board is passed by value, unlike avd_createBoard and avd_getWhiteBoard. Native code gets
        /// a copy, and nothing it changes comes back.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_updateBoard(int handle, string id, TWhiteboard board);
        /// <summary>
        /// The next declaration reuses the C# name avd_setBackground but binds to the export
        /// avd_setBackgroundColor through EntryPoint. Overload resolution on the argument types, a
        /// file path with an int timeout versus four char components, picks the native function.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_setBackground(int handle, string id, string filepathname, int timeout);
        // 颜色分量 0-255：按 U2 传递，ANSI char 会把 127 以上的值转码
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl, EntryPoint = "avd_setBackgroundColor")]
        public static extern int avd_setBackground(int handle, string id, [MarshalAs(UnmanagedType.U2)] char r, [MarshalAs(UnmanagedType.U2)] char g, [MarshalAs(UnmanagedType.U2)] char b, [MarshalAs(UnmanagedType.U2)] char a);
        /// <summary>
        /// Width and height are set per board id as ints.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_setWidth(int handle, string id, int width);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_setHeight(int handle, string id, int height);
        /// <summary>
        /// winid is an unsigned 32-bit value, unlike the int render handles of the video and screen
        /// modules.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_attachBoard(int handle, string id, UInt32 winid);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_detachBoard(int handle, string id);
        /// <summary>
        /// Counts are UInt32 and pair with by-index getters that fill a TWhiteboard.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 avd_getWhiteBoardCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_getWhiteBoard(int handle, UInt32 index, ref TWhiteboard board);
        /// <summary>
        /// The shared-board list is read with the same count and index pattern as the full list.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 avd_getSharedWhiteCount(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_getSharedWhiteBoard(int handle, UInt32 index, ref TWhiteboard board);
        /// <summary>
        /// Takes only the module handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_redrawall(int handle);
        #endregion

        #region localrecord
        /// <summary>
        /// Unlike the other per-room inits, this one passes no callback struct.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_init(int roomHandle, ref int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_uninit(int handle);
        /// <summary>
        /// A ref int len travels with the recorderId string, and whatever native code writes into
        /// it comes back. Both flags are marshaled as 4-byte BOOLs.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_createRecorder(int handle, string filePath, string recorderId, ref int len, bool continueDecode, bool isRecordFile);
        /// <summary>
        /// Hands a callback struct by reference instead of a file path. Any delegates in it must
        /// stay reachable while the recorder can still call them.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_createRecorderWithStreamOut(int handle, ref AVDmlocalrecord_Callback cb, string recorderId, ref int len, bool continueDecode);
        /// <summary>
        /// Video selection is keyed by device id, and audio selection by user id. The two variants
        /// after it select every user's audio, one of them leaving out the local user.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_selectVideo4Recorder(int handle, string recorderId, string deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_selectAudio4Recorder(int handle, string recorderId, string userId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_selectAllAudio4Recorder(int handle, string recorderId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_selectAllAudioWithoutMe4Recorder(int handle, string recorderId);
        /// <summary>
        /// Stops one recorder by id. avd_localrecord_stopRecorderAll stops every recorder on the
        /// handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_stopRecorder(int handle, string recorderId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_localrecord_stopRecorderAll(int handle);
        #endregion

        #region record
        /// <summary>
        /// Takes no handle, and the record calls below identify work by call id and record id
        /// strings.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_init(ref AVDRecord_Callback cb);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_uninit();
        /// <summary>
        /// The call id is written back by reference, and RecordInfo goes by address.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_createRecord(ref uint callId, ref RecordInfo info);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_createUserRecord(ref uint callId, ref RecordInfo info);
        /// <summary>
        /// Names the room by its id string rather than by a room handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_selectMedia4Record(ref uint callId, string recordId, string roomId, string selectedVideo_deviceId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_stopRecord(ref uint callId, string recordId);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_getRecordInfo(ref uint callId, string recordId);
        /// <summary>
        /// begindex and ncount page through results, and filter is passed as text.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_findRecordInfos(ref uint callId, uint begindex, uint ncount, string filter);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_record_deleteRecord(ref uint callId, string recordId);
        #endregion

        #region render
        /// <summary>
        /// window is a native window handle carried as IntPtr. The render handle comes back through
        /// out, and both flags are marshaled as 4-byte BOOLs.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_render_create(out int handle, IntPtr window, bool isFullscreen, bool isgdi);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_render_destory(int handle);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_render_updateSize(int handle);
        /// <summary>
        /// scalingType is a plain int.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_render_setScalingType(int handle, int scalingType);
        /// <summary>
        /// enable is marshaled as a 4-byte BOOL. captureImage writes to fileName with an int
        /// quality.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_render_enableCapture(int handle, bool enable);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_render_captureImage(int handle, string fileName, int quality);
        #endregion

        #region fakevideo
        /// <summary>
        /// videoCapturerHandle is ref, so the caller must assign it first. isScreen is an int
        /// rather than a bool, and the callback struct goes by address.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_fakeVideoCapturer_create(ref int videoCapturerHandle, UInt32 fourFormat, int isScreen, ref AVDFakeVideo_Callback cb);
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_fakeVideoCapturer_destory(int videoCapturerHandle);
        /// <summary>
        /// data arrives as a pointer, so len tells native code how many bytes to read. For example,
        /// a 640x480 frame at 4 bytes per pixel needs 640*480*4 = 1,228,800 bytes. w, h and
        /// rotation are ints, and mirror is a 4-byte BOOL.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_fakeVideoCapturer_inputCapturedFrame(int videoCapturerHandle, UInt64 timestamp_ns, UInt32 format, int w, int h, byte[] data, int len, int rotation, bool mirror);
        /// <summary>
        /// Encoded samples take only size and dimensions, with no format, rotation or mirror.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int avd_fakeVideoCapturer_inputEncodedFrame(int videoCapturerHandle, UInt64 timestamp_ns, int w, int h, byte[] sample, int sample_size);
        /// <summary>
        /// Returns a BOOL-marshaled bool for the given capturer handle.
        /// </summary>
        [DllImport("avd_sdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool avd_fakeVideoisRunning(int videoCapturerHandle);
        #endregion
    }
}
