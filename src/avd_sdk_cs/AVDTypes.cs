/*
 * Declares the data shapes and callback signatures exchanged with a native audio/video
 * conferencing library through platform invoke. Most structs use sequential layout with one-byte
 * packing and fixed-size inline buffers, so their bytes line up exactly with native structs. A few
 * twins, such as Device, cMessage and AudioInfo, hold managed strings or lists instead and carry
 * no MarshalAs attributes on those fields. The enums supply the integer codes the native side uses
 * for options, statuses and bit masks. Cdecl delegates describe functions that native code calls
 * back into, and the nested imp namespace groups them into tables whose field order mirrors the
 * native callback structures.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace dorritix.avd
{
    /// <summary>
    /// Native video device record. Sequential layout with Pack = 1 puts fields in declaration order
    /// with no padding, so reordering, adding or resizing a field shifts every later offset away
    /// from the native struct. The embedded CDevice is stored inline, and its full size comes
    /// before level.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct CVideoDevice
    {
        public CDevice device;
        public uint level;
        /// <summary>
        /// description is copied as raw bytes of exactly Max_DeviceDescription length rather than
        /// as a string, so the reader has to decode it and may find bytes after its terminating
        /// zero.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_DeviceDescription)]
        public byte[] description;
        /// <summary>
        /// Both quality fields stay raw 32-bit values, so any bit combination the native side sends
        /// survives marshalling unchanged.
        /// </summary>
        public uint deviceQualities;
        public uint publishedQualities;
    }

    /// <summary>
    /// Exactly twelve bytes: three unsigned 32-bit values with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct CameraCapability
    {
        public uint width;
        public uint height;
        public uint maxFPS;
    }

    public enum CameraType
    {
        unknown_c = 0,
        front_c = 1,
        back_c = 2
    };

    public enum ConnectionStatus
    {
        cs_ready = 0,
        cs_connecting = 1,
        cs_connected = 2,
        cs_connectFailed = 3
    };

    /// <summary>
    /// Native device descriptor. With CharSet.Ansi each ByValTStr field is an inline buffer of
    /// SizeConst single-byte characters that the marshaler null-terminates, so at most SizeConst -
    /// 1 characters survive and longer ids are truncated.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct CDevice
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_DeviceId)]
        public string id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_DeviceId)]
        public string realid;
        /// <summary>
        /// name, unlike id and realid, is kept as raw bytes, so the marshaler applies no ANSI
        /// conversion to it and the reader decodes it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_DeviceName)]
        public byte[] name;
        /// <summary>
        /// An enum field marshals as its underlying int, so status occupies four bytes here.
        /// </summary>
        public DeviceStatus status;
    }

    /// <summary>
    /// Managed counterpart of CDevice that holds name as a string; it carries no marshalling
    /// attributes.
    /// </summary>
    public struct Device
    {
        public String id;
        public String realid;
        public String name;
        public DeviceStatus status;
    }

    /// <summary>
    /// ds_none is 0, so a default-initialised CDevice reports this status.
    /// </summary>
    public enum DeviceStatus
    {
        ds_none = 0,
        ds_ready = 1,
        ds_published = 2,
        ds_muted = 3,
    };

    /// <summary>
    /// Members without an explicit value count up from the previous one, so
    /// eo_camera_mode_frontback is 0 and eo_video_codec_hw_encode is 26. Inserting or removing a
    /// member above eo_livecast_appmanageroom renumbers every later one, and the native side would
    /// then receive a different option number.
    /// </summary>
    public enum EngineOption
    {
        eo_camera_mode_frontback = 0,
        eo_camera_capability_default,
        eo_video_quality_publish_default,
        eo_video_ration_default,
        eo_video_quality_subscribe_default,
        eo_video_publish_svc_default,
        eo_video_codec_priority,
        eo_demo_urlbase_liverecord,
        eo_data_channel_tcp_priority,
        eo_network_proxy,
        eo_video_resolution_16balign,
        eo_video_swapwh_by_rotation,
        eo_video_codec_hw_priority,
        eo_audio_aec_LowLatencyModeDelayEstimate,
        eo_audio_aec_HighLatencyModeDelayEstimate,
        eo_audio_agc_PlayoutGainMultipleValue,
        eo_audio_agc_RecordGainMultipleValue,
        
        /// <summary>
        /// By that count eo_audio_aec_AudioDelayOffset is 17, between the gain options at 15 and 16
        /// and the enable switches starting at 18.
        /// </summary>
        eo_audio_aec_AudioDelayOffset,
        
        eo_audio_aec_Enable,
        eo_audio_aec_DAEcho_Enable,
        eo_audio_noiseSuppression_Enable,
        eo_audio_autoGainControl_Enable,
        eo_audio_highpassFilter_Enable,

        eo_mcu_cluster_route_params,

        eo_media_connproxy_ip,
        eo_media_connproxy_port,

        // hw codec cfg
        eo_video_codec_hw_encode,
        eo_video_codec_hw_decode,

        eo_video_renderusecapture,

        eo_audio_noiseSuppression_Level,

        // test dump
        eo_dump_audio_pcm_record,


        eo_video_resolution_lowNosupported,
        eo_video_localrender_lowfps,

        eo_video_enable_simulcast ,
        eo_video_h264_sw_qp_min ,
        eo_video_h264_sw_qp_max,
        eo_video_h264_sw_svc_Enable,
        
        eo_video_use_decode,
        eo_audio_use_decode,

        /// <summary>
        /// The explicit value restarts the count, so these last members stay at 1000 to 1002
        /// whatever is added above.
        /// </summary>
        eo_livecast_appmanageroom = 1000,   //use app manager room mode
        
        // for test only
        eo_test_rtc_string_1 = 1001,
        eo_test_rtc_int_1 = 1002, 
    };

    public enum MediaFileType
    {
        mt_mp4 = 0,
        mt_webm
    };

    /// <summary>
    /// Per-media statistics with the network counters embedded inline first. With Pack = 1 the
    /// struct is 76 bytes of NetworkStats, two 32-byte text buffers and five ints, 160 bytes in
    /// all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct MediaStats
    {
        public NetworkStats netstats;
        /// <summary>
        /// These are fixed 32-byte ANSI buffers, so media_type and codec_name hold at most 31
        /// characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string media_type;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string codec_name;
        public int audio_input_level;
        public int audio_output_level;
        public int frame_width;
        public int frame_height;
        public int frame_rate;
    };

    /// <summary>
    /// Chat message that native code hands to imp_onPublicMessage and imp_onPrivateMessage. fromId
    /// is a fixed ANSI buffer, while fromName and message are raw byte arrays of Max_UserName and
    /// Max_Message length that the reader decodes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct Message
    {
        public uint timestamp;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string fromId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_UserName)]
        public byte[] fromName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_Message)]
        public byte[] message;
    };

    /// <summary>
    /// Managed form of Message with text fields as strings and the same timestamp; it has no layout
    /// attributes.
    /// </summary>
    public struct cMessage
    {
        public uint timestamp;
        public String fromId;
        public String fromName;
        public String message;
    }

    /// <summary>
    /// Network counters. Five 4-byte ints come first, so with Pack = 1 bytes_received starts at
    /// offset 20 instead of the 24 that default 8-byte alignment would give, and the whole struct
    /// is 76 bytes. The native struct must use the same packing for the counters to line up.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct NetworkStats
    {
        public int bps_received;
        public int bps_sent;
        public int lostpercent;
        public int lostpercent_received;
        public int lostpercent_sent;
        /// <summary>
        /// The byte and packet totals are 64-bit, so their range goes well past the 32-bit limit of
        /// about 4.29 billion.
        /// </summary>
        public Int64 bytes_received;
        public Int64 bytes_sent;
        public Int64 packets_lost;
        public Int64 packets_lost_received;
        public Int64 packets_lost_sent;
        public Int64 packets_received;
        public Int64 packets_sent;
    }

    /// <summary>
    /// Numbering starts at 1 and continues implicitly, giving SIP 1, H323 2 and RTSP 3.
    /// </summary>
    public enum OutgoingInviteType
    {
        OutgoingInviteTypeSIP = 1,
        OutgoingInviteTypeH323,
        OutgoingInviteTypeRTSP
    }

    /// <summary>
    /// Codes reported through imp_onOutgoingInviteStatusNotify. They are explicit, do not start at
    /// zero and are not contiguous.
    /// </summary>
    public enum OutgoingStatus
    {
        OutStatus_RpcFailed = 912,
        OutStatus_DeviceInroom = 914,
        OutStatus_WrongDeviceAddr = 915,
        OutStatus_CallReject = 916,
        OutStatus_CallFailed = 917,
        OutStatus_DeviceBusy = 918,
        OutStatus_CallTimeout = 919,
        OutStatus_RemoteNumNotExist = 920,
        OutStatus_RemoteAddrUnavlid = 921,
        OutStatus_RemoteTerminate = 922
    }

    /// <summary>
    /// No member has the value 0, so default(ProxyType) names no defined proxy type.
    /// </summary>
    public enum ProxyType
    {
        PROXY_HTTPS = 1,
        PROXY_SOCKS5 = 2
    };

    public enum RecordAudioType
    {
        ra_none = 0,
        ra_user_single = 1,
        ra_user_all = 2
    }

    /// <summary>
    /// Implicit numbering gives rs_created 0 through rs_exception 4.
    /// </summary>
    public enum RecordStatus
    {
        rs_created = 0, rs_recording, rs_availble, rs_removed, rs_exception
    };

    public enum RecordVideoType
    {
        rv_none = 0,
        rv_main = 1,
        rv_ass1 = 2,
        rv_ass2 = 3
    };


    /// <summary>
    /// Room descriptor delivered by onGetRoomResult. Names and topics stay raw bytes, while ids and
    /// passwords are ANSI buffers truncated to SizeConst - 1 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct RoomInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_RoomId)]
        public string roomId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_RoomName)]
        public byte[] roomName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_RoomId)]
        public string appRoomId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_RoomName)]
        public byte[] roomTopic;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string ownerId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string hostId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_Password)]
        public string hostPassword;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_Password)]
        public string confPassword;
        public UInt32 startTime;
        public UInt32 duration;
        public UInt32 bandwidth;
        public UInt32 maxAttendee;
        public UInt32 maxAudio;
        public UInt32 maxVideo;
        /// <summary>
        /// roomMode has the same width as the uint-backed RoomMode, so a RoomMode mask fits here
        /// through a cast. status, an int-backed enum, takes four bytes.
        /// </summary>
        public UInt32 roomMode;
        public RoomStatus status;
    }

    /// <summary>
    /// Each of the three high bits (0x80000000, 0x40000000, 0x20000000) selects a mode group, and
    /// bit 0, equal to clear_set, marks the second option of that group; for example, rm_p2p is
    /// rm_mcu | clear_set.
    /// </summary>
    public enum RoomMode : uint
    {
        clear_set = 0x00000001u,
        rm_mcu = 0x80000000u,
        rm_p2p = 0x80000001u,
        rm_free = 0x40000000u,
        rm_host = 0x40000001u,
        rm_temperary = 0x20000000u,
        rm_persisist = 0x20000001u,
        /// <summary>
        /// Combines the first option of each group: 0x80000000 | 0x40000000 | 0x20000000 =
        /// 0xE0000000, with bit 0 clear.
        /// </summary>
        RoomMode_Default = rm_mcu | rm_free | rm_temperary
    }

    /// <summary>
    /// Values are explicit and reach native code as they are, so each new member needs its own
    /// unused number.
    /// </summary>
    public enum RoomOption
    {
        ro_video_drop_data = 0,								// 是否丢弃视频报文
        ro_audio_drop_data = 1,								// 是否丢弃音频报文
        ro_media_use_dtls = 2,								// 是否使用DTLS加密

        ro_room_reconnect_times = 3,						// 加入房间重试次数	
        ro_room_connect_timeout = 4,						// 加入房间连接超时时间

        ro_audio_auto_subscribe = 5,						// 自动订阅音频
        ro_audio_option_codec = 6,							// 音频选项，指定编码器
        ro_audio_mixerdata_callback_buffered= 7,			// 音频混音数据回调时，使用内部缓冲

        ro_video_default_camera = 8,						// 进房后默认打开摄像头

        ro_room_auto_rejoin = 9,							// 是否自动重新加入房间
        ro_room_rejoin_times = 10,							// 重新加入房间的次数
        ro_room_options_apply = 11,							// 应用房间选项

        ro_screen_share_fps = 12,							// 屏幕共享帧率
        ro_screen_share_audio = 13,							// 允许屏幕共享的音频
        
        ro_video_mixer_published = 1000,					// 发布混画视频
    };

    /// <summary>
    /// Room-level statistics: network counters inline, then two bandwidth ints, then fixed ANSI
    /// address buffers of Max_Address bytes and a 32-byte transport name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct RoomStats
    {
        public NetworkStats netstats;
        public int available_receive_bandwidth;
        public int available_send_bandwidth;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_Address)]
        public string local_address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_Address)]
        public string remote_address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string transport_type;
    }

    /// <summary>
    /// Implicit numbering: scheduled 0, opening 1, locked 2, closed 3.
    /// </summary>
    public enum RoomStatus
    {
        rs_scheduled = 0, rs_opening, rs_locked, rs_closed
    }

    public enum ScreenType
    {
        st_unknown = 0, st_desktop, st_application
    };

    /// <summary>
    /// Screen or window source: the full CVideoDevice, with its nested CDevice, is embedded inline
    /// before the 4-byte type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct CScreenWindow
    {
        public CVideoDevice videodevice;
        public ScreenType type;
    }

    /// <summary>
    /// Bit mask of per-user media state that combines by OR. A user whose microphone is present and
    /// on reports microphone_has | microphone_on = 0xC0000000; status_all sets every bit.
    /// </summary>
    public enum Status : uint
    {
        microphone_has = 0x80000000u,
        microphone_on = 0x40000000u,
        camera_has = 0x20000000u,
        camera_on = 0x10000000u,
        screen_on = 0x02000000u,
        status_all = 0xFFFFFFFFu,
    }

    /// <summary>
    /// Wraps one fixed-size user id. With Pack = 1 it is exactly Max_UserId bytes, so an array of
    /// it has that stride.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct TUserId
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string userId;
    }

    /// <summary>
    /// Native user record. userName is raw bytes for the reader to decode, while userId and
    /// userData are ANSI buffers limited to SizeConst - 1 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct User
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string userId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_UserName)]
        public byte[] userName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserData)]
        public string userData;
        public UserStatus status;
    }

    /// <summary>
    /// Managed form of CAudioInfo. The interop marshaler cannot marshal the List fields despite the
    /// layout attribute, so this struct serves managed code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct AudioInfo
    {
        public int input_level;
        public int output_level;
        public int count;

        /// <summary>
        /// userids and levels are reference fields that are null in default(AudioInfo) and must be
        /// created before use.
        /// </summary>
        public List<String> userids;
        public List<int> levels;

    }

    /// <summary>
    /// Native audio-level snapshot delivered by imp_onAudioLevelMonitorNotify. Under CharSet.Ansi
    /// each char in userids marshals as one byte, so the 640-element block is 640 bytes and holds
    /// all ids together rather than as separate strings. levels is an inline int array of
    /// MAX_DEF.MAX_AUDIO_SPEAKER entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct CAudioInfo
    {
        public int input_level;
        public int output_level;
        /// <summary>
        /// count sits beside fixed-size arrays, which keep their full SizeConst length whatever
        /// count reports.
        /// </summary>
        public int count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640)]
        public char[] userids;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DEF.MAX_AUDIO_SPEAKER)]
        public int[] levels;

    }

    /// <summary>
    /// Values are distinct bits, so they can be combined by OR; 3 would mean low and normal.
    /// </summary>
    public enum VideoQuality
    {
        quality_low = 1,
        quality_normal = 2,
        quality_high = 4
    };

    /// <summary>
    /// Numbering starts at 1, so 0 is not a defined scaling mode.
    /// </summary>
    public enum AVDScalingType
    {
        Scale_Fill = 1,
        Scale_Aspect_Fit = 2,
        Scale_Aspect_Full = 3,
    };

    /// <summary>
    /// Feature bit mask. ft_basic = 0x02 | 0x04 | 0x08 | 0x10 = 0x1E; ft_standard adds the screen,
    /// p2p and both record bits to give 0x3045E; ft_platform_all is 0x3F00000.
    /// </summary>
    public enum FunctionType
    {
        ft_none = 0,
        ft_roommanager = 0x00000001,
        ft_datachannel = 0x00000002,
        ft_chat = 0x00000004,
        ft_audio = 0x00000008,
        ft_video = 0x00000010,
        ft_video_hd = 0x00000020,
        ft_screen = 0x00000040,
        ft_annotation = 0x00000080,
        ft_p2p = 0x00000400,

        ft_record_audio = 0x00010000,
        ft_record_video = 0x00020000,

        ft_livebroadcast = 0x00040000,

        ft_platform_android = 0x00100000,
        ft_platform_ios = 0x00200000,
        ft_platform_win = 0x00400000,
        ft_platform_mac = 0x00800000,
        ft_platform_linux = 0x01000000,
        ft_platform_web = 0x02000000,

        ft_platform_all = ft_platform_android | ft_platform_ios | ft_platform_win | ft_platform_mac | ft_platform_linux | ft_platform_web,

        ft_basic = ft_datachannel | ft_chat | ft_audio | ft_video,
        ft_standard = ft_basic | ft_screen | ft_p2p | ft_record_audio | ft_record_video,
        /// <summary>
        /// ft_all ORs every feature and platform bit: 0x3045E | 0x01 | 0x20 | 0x80 | 0x40000 |
        /// 0x3F00000 = 0x3F704FF. Repeating ft_basic inside both ft_standard and ft_all changes
        /// nothing, because OR is idempotent.
        /// </summary>
        ft_all = ft_roommanager | ft_basic | ft_standard | ft_video_hd | ft_annotation | ft_livebroadcast | ft_platform_android | ft_platform_ios | ft_platform_win | ft_platform_mac | ft_platform_linux | ft_platform_web
    };

    /// ------------------------ AVDEngine callback ------------------------
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onInitResult(int result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onUninitResult(int result);

    /// <summary>
    /// The RoomInfo arrives by reference and is copied into a managed struct for the call; its
    /// raw-byte fields still need decoding.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onGetRoomResult(UInt32 callId, int result, ref RoomInfo room);

    /// <summary>
    /// rooms arrives as a raw pointer with a count, not a marshalled array. If it points at
    /// RoomInfo records laid end to end, record i is read with Marshal.PtrToStructure at rooms + i
    /// * Marshal.SizeOf(typeof(RoomInfo)).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onFindRoomsResult(UInt32 callId, int result, IntPtr rooms, UInt32 numOfRoom);

    /// <summary>
    /// String parameters are marshalled as null-terminated ANSI text, the default for delegates,
    /// and copied into managed strings before the handler runs.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onScheduleRoomResult(UInt32 callId, int result, string roomId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onCancelRoomResult(UInt32 callId, int result, string roomId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onGetUsersCountResult(UInt32 callId, int result, UInt32 usersCount, string roomId);


    /// ------------------------ AVDRecord callback ------------------------
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onCreateRecord(int callId, int result, ref RecordInfo info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onSelectMedia4Record(UInt32 callId, int result, string recordId,
        string selectedVideo_deviceId);
  

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onCreateUserRecord(UInt32 callId, int result, ref RecordInfo info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onStopRecord(UInt32 callId, int result, string recordId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onRecordInfo(UInt32 callId, int result, ref RecordInfo info);

    /// <summary>
    /// items is another raw pointer with a count, numOfItem, and is walked entry by entry in the
    /// same way as rooms in onFindRoomsResult.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onRecordInfos(UInt32 callId, int result, UInt32 total, UInt32 begin, IntPtr items, UInt32 numOfItem);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void onDeleteRecord(UInt32 callId, int result, string recordId);

    namespace imp
    {
        public enum AudioRecordedType
        {
            ART_NONE = 0,
            ART_ALL = 1,
            ART_ONLY_SELF = 2,
            ART_ONLY_OTHERS = 3
        };

        // call back control structure 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AVDFuncJoinResult(int result);

        // Engine call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDEngine_Callback
        {
            /// <summary>
            /// When the struct is marshalled, each field becomes a function pointer in declaration
            /// order, so the order must match the native callback table, and a null field becomes a
            /// null pointer. The delegates must stay referenced from managed code while native code
            /// may call them; otherwise the garbage collector can reclaim them and a later call
            /// fails.
            /// </summary>
            public onInitResult onInitResult;
            public onUninitResult onUninitResult;
            public onGetRoomResult onGetRoomResult;
            public onFindRoomsResult onFindRoomsResult;
            public onScheduleRoomResult onScheduleRoomResult;
            public onCancelRoomResult onCancelRoomResult;
            public onGetUsersCountResult onGetUsersCountResult;
        }

        // Record call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDRecord_Callback
        {
            /// <summary>
            /// Same ordering rule as AVDEngine_Callback: seven pointers in this exact sequence.
            /// </summary>
            public onCreateRecord onCreateRecord;
            public onSelectMedia4Record onSelectMedia4Record;
            public onCreateUserRecord onCreateUserRecord;
            public onStopRecord onStopRecord;
            public onRecordInfo onRecordInfo;
            public onRecordInfos onRecordInfos;
            public onDeleteRecord onDeleteRecord;
        }

        // Room call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDRoom_Callback
        {
            /// <summary>
            /// Nine pointers whose order must match the native room callback table.
            /// </summary>
            public imp_onJoinResult onJoinResult;
            public imp_onLeaveIndication onLeaveIndication;
            public imp_onPublicData onPublicData;
            public imp_onPrivateData onPrivateData;
            public imp_onAppDataNotify onAppDataNotify;
            public imp_onRoomStatusNotify onRoomStatusNotify;

            public imp_onConnectionStatus onConnectionStatus;

            public imp_onOutgoingInviteStatusNotify onOutgoingInviteStatusNotify;
            public imp_onStreamKeepAliveTimeoutNotify onStreamKeepAliveTimeoutNotify;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onJoinResult(int handle, int result);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onLeaveIndication(int handle, int result, string fromId);
        /// <summary>
        /// SizeParamIndex = 2 points at the zero-based third parameter, len, so the marshaler
        /// builds a managed array of len bytes from the native buffer; a len of 5 yields a 5-byte
        /// array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onPublicData(int handle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, UInt32 len, string fromId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onPrivateData(int handle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, UInt32 len, string fromId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onAppDataNotify(int handle, string key, string value);

        /// <summary>
        /// The enum arrives as a 4-byte int. A native code outside rs_scheduled to rs_closed still
        /// converts, as an unnamed RoomStatus value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onRoomStatusNotify(int handle, RoomStatus status);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onConnectionStatus(int handle, ConnectionStatus status);

        /// <summary>
        /// OutgoingInviteType and OutgoingStatus arrive as raw ints, so codes not listed in those
        /// enums still reach the handler as unnamed values.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onOutgoingInviteStatusNotify(int roomHandle, OutgoingInviteType type,
            string roomId,
            string addr,
            OutgoingStatus status,
            string msg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onStreamKeepAliveTimeoutNotify(int roomHandle,
            string userId, string userName, 
            int mediaType,
            string deviceId, int ssrc);

        /// ///////////////////////
        /// Chat
        /// ///////////////////////
        // Chat call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDChat_Callback
        {
            /// <summary>
            /// Two pointers, public then private, in native order.
            /// </summary>
            public imp_onPublicMessage onPublicMessage;
            public imp_onPrivateMessage onPrivateMessage;
        }

        /// <summary>
        /// The Message is copied from the native pointer into a managed struct; fromName and
        /// message remain raw byte arrays.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onPublicMessage(int handle, ref Message message);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onPrivateMessage(int handle, ref Message message);

        /// ///////////////////////
        /// device status
        /// ///////////////////////
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDUserManager_Callback
        {
            /// <summary>
            /// Six pointers; the ordering rule of the other callback tables applies here too.
            /// </summary>
            public imp_onUserJoinNotify onUserJoinNotify;
            public imp_onUserLeaveNotify onUserLeaveNotify;
            public imp_onUserLeaveNotifyReson onUserLeaveNotifyReson;
            public imp_onUserUpdateNotify onUserUpdateNotify;
            public imp_onUserStatusNotify onUserStatusNotify;
            public imp_onUserDataNotify onUserDataNotify;
        }

        /// ///////////////////////
        /// AudioDevice
        /// ///////////////////////
        // AudioDevice call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDAudioDevice_Callback
        {
            /// <summary>
            /// Pointers in native table order: microphone plug in and out, speaker plug in and out,
            /// then the two volume changes.
            /// </summary>
            public imp_onMicrophonePlugin onMicrophonePlugin;
            public imp_onMicrophonePlugout onMicrophonePlugout;
            public imp_onSpeakerPlugin onSpeakerPlugin;
            public imp_onSpeakerPlugout onSpeakerPlugout;
            public imp_onMicrophoneVolumeChanged onMicrophoneVolumeChanged;
            public imp_onSpeakerVolumeChanged onSpeakerVolumeChanged;
        }

        /// <summary>
        /// The CDevice is copied in by reference, and its name field stays raw bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onMicrophonePlugin(int handle, ref CDevice item);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onMicrophonePlugout(int handle, ref CDevice item);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onSpeakerPlugin(int handle, ref CDevice item);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onSpeakerPlugout(int handle, ref CDevice item);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onMicrophoneVolumeChanged(int handle, UInt32 volume);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onSpeakerVolumeChanged(int handle, UInt32 volume);

        /// ///////////////////////
        /// Audio
        /// ///////////////////////
        // Audio call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDAudio_Callback
        {
            /// <summary>
            /// The subscribe and unsubscribe delegates are stored under the shorter names
            /// onSubscribeResult and onUnsubscribeResult; their position, not their name, links
            /// them to the native table.
            /// </summary>
            public imp_onMicrophoneStatusNotify onMicrophoneStatusNotify;
            public imp_onAudioLevelMonitorNotify onAudioLevelMonitorNotify;
            public imp_onOpenMicrophoneResult onOpenMicrophoneResult;
            public imp_onCloseMicrophoneResult onCloseMicrophoneResult;
            public imp_onSubscribeAudioResult onSubscribeResult;
            public imp_onUnsubscribeAudioResult onUnsubscribeResult;
        }

        // Audio call function
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onMicrophoneStatusNotify(int handle, DeviceStatus status, string deviceId);

        /// <summary>
        /// CAudioInfo is copied from native memory together with its fixed 640-byte id block and
        /// its level array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onAudioLevelMonitorNotify(int handle, ref CAudioInfo info);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onOpenMicrophoneResult(int handle, int result);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onCloseMicrophoneResult(int handle, int result);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onSubscribeAudioResult(int handle, int result, string userId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onUnsubscribeAudioResult(int handle, int result, string userId);


        /// ///////////////////////
        /// VideoDevice
        /// ///////////////////////
        // VideoDevice call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDVideoDevice_Callback
        {
            public imp_onCameraPlugin onCameraPlugin;
            public imp_onCameraPlugout onCameraPlugout;

        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onCameraPlugin(int handle, ref CCamera item);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onCameraPlugout(int handle, ref CCamera item);

        /// ///////////////////////
        /// Video
        /// ///////////////////////
        // Video call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDVideo_Callback
        {

            /// <summary>
            /// Nine pointers in native order.
            /// </summary>
            public imp_onCameraStatusNotify onCameraStatusNotify;
            public imp_onCameraDataNotify onCameraDataNotify;
            public imp_onPublishCameraNotify onPublishCameraNotify;
            public imp_onUnpublishCameraNotify onUnpublishCameraNotify;
            public imp_onSubscribeResult onSubscribeResult;
            public imp_onUnsubscribeResult onUnsubscribeResult;
            public imp_onPublishLocalResult onPublishLocalResult;
            public imp_onUnpublishLocalResult onUnpublishLocalResult;
            public imp_onCameraCapabilityNotify onCameraCapabilityNotify;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onCameraStatusNotify(int handle, DeviceStatus status, string fromId);

        /// <summary>
        /// Here level and description arrive as plain parameters, whereas CVideoDevice carries
        /// description as a fixed raw byte buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onCameraDataNotify(int handle, int level, string description, string fromId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onPublishCameraNotify(int handle, ref CCamera from);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onUnpublishCameraNotify(int handle, ref CCamera from);

        /// <summary>
        /// Used by both the video and the screen callback tables, so both deliver subscribe results
        /// in the same (handle, result, deviceId) shape.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onSubscribeResult(int handle, int result, string deviceId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onPublishLocalResult(int handle, int result, string deviceId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onUnpublishLocalResult(int handle, int result, string deviceId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onCameraCapabilityNotify(int handle, string fromId, int width, int height, int fps);

        /// ///////////////////////
        /// Screen
        /// ///////////////////////
        // Screen call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDScreen_Callback
        {
            /// <summary>
            /// Eight pointers in native order; the subscribe slot reuses the video delegate type.
            /// </summary>
            public imp_onScreenStatusNotify onScreenStatusNotify;
            public imp_onScreenDataNotify onScreenDataNotify;
            public imp_onPublishScreenNotify onPublishScreenNotify;
            public imp_onUnpublishScreenNotify onUnpublishScreenNotify;
            public imp_onSubscribeResult onSubscribeResult;
            public imp_onUnsubscribeResult onUnsubscribeResult;
            public imp_onPublishScreenResult onPublishScreenResult;
            public imp_onUnpublishScreenResult onUnpublishScreenResult;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onScreenStatusNotify(int handle, DeviceStatus status, string fromId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onScreenDataNotify(int handle, int level, string description, string fromId);

        /// <summary>
        /// CScreenWindow is copied in by reference with its nested CVideoDevice and CDevice.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onPublishScreenNotify(int handle, ref CScreenWindow from);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onUnpublishScreenNotify(int handle, ref CScreenWindow from);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onPublishScreenResult(int handle, int result, string fromId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onUnpublishScreenResult(int handle, int result, string fromId);

        /// ///////////////////////
        /// MWhiteBoard
        /// ///////////////////////

        // MWhiteBoard call back
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct MWhiteBoard_Callback
        {
            /// <summary>
            /// Seven pointers in native order. The first field is named onCreateBoardNotif, but
            /// only its position matters for marshalling.
            /// </summary>
            public imp_onCreateBoardNotify onCreateBoardNotif;
            public imp_onRemoveBoardNotify onRemoveBoardNotify;
            public imp_onUpdateBoardNotify onUpdateBoardNotify;
            public imp_onShareBoardNotify onShareBoardNotify;
            public imp_onCloseBoardNotify onCloseBoardNotify;
            public imp_onSaveBmpNotify onSaveBmpNotify;
            public imp_onSetBackgroundResult onSetBackgroundResult;
        }

        /// <summary>
        /// board arrives by value rather than by reference, unlike the ref struct parameters of the
        /// other callbacks.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onCreateBoardNotify(int handle, TWhiteboard board);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onRemoveBoardNotify(int handle, string bid);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onShareBoardNotify(int handle, TWhiteboard board);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onCloseBoardNotify(int handle, string bid);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onSaveBmpNotify(int handle, int ret, string filename);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onSetBackgroundResult(int handle, string bid, int ret, string msg, string filename);

        /// ///////////////////////
        /// Local Record
        /// ///////////////////////
        // call back control structure 

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDmlocalrecord_Callback
        {
            /// <summary>
            /// Two pointers, video then audio, in native order.
            /// </summary>
            public imp_record_videoStreamOut onRecordvideoStreamOut;
            public imp_record_audioStreamOut onRecordaudioStreamOut;
        }


        /// ///////////////////////
        /// Audio Export
        /// ///////////////////////
        // call back control structure 
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Audioexport_Callback
        {
            /// <summary>
            /// Single-entry table, so the struct marshals as one function pointer.
            /// </summary>
            public imp_audioStreamOut audioStreamOut;
        }
        /// <summary>
        /// data is a raw pointer to len bytes that the marshaler does not copy, unlike the byte[]
        /// of imp_onPublicData, so the handler reads it itself, for example with Marshal.Copy.
        /// timestamp_ns is an unsigned 64-bit value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_audioStreamOut(int handle, string userId, ulong timestamp_ns, int sampleRate,
                     int channels, IntPtr data, uint len);


        // fake video
        // call back control structure 
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AVDFakeVideo_Callback
        {
            /// <summary>
            /// onStart, then onStop, in native table order.
            /// </summary>
            public imp_onStart onStart;
            public imp_onStop onStop;
        }

        /// <summary>
        /// A bool return marshals by default as a 4-byte Win32 BOOL, so the handler's true becomes
        /// a nonzero value on the native side.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool imp_onStart();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void imp_onStop();
    }
}
