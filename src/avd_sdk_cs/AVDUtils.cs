/*
 * Holds fixed buffer sizes, UTF-8 conversion helpers and the numeric error codes used by the other
 * wrappers. The size constants serve as marshaling lengths for fixed arrays and strings.
 * StrToUtf8ByteArray and GetUtf8String convert between .NET strings and the zero-terminated UTF-8
 * buffers that native code reads and fills.
 */
using System;
using System.Linq;
using System.Text;

namespace dorritix.avd
{
    public class Utils
    {
        # region 数据大小
        /// <summary>
        /// These are consts because attribute arguments such as RecordInfo's SizeConst values must
        /// be compile-time constants.
        /// </summary>
        public const int Max_RoomId          = 64;
        public const int Max_UserId          = 40;
        public const int Max_UserData        = 128;
        public const int Max_DeviceId        = 256;
        public const int Max_StreamId        = 64;

        public const int Max_UserName        = 32;
        public const int Max_DeviceName      = 64;
        public const int Max_DeviceDescription = 128;
        public const int Max_RoomName        = 256;

        public const int Max_Password        = 16;
        public const int Max_Message         = 1024;
        public const int Max_Address         = 64;
        public const int Max_StringEnum      = 32;

        public const int Max_UrlLen          = 256;
        public const int Max_TimeLen         = 64;
        # endregion

        /// <summary>
        /// With fixedlength, this returns exactly len bytes: the UTF-8 bytes are copied up to len -
        /// 1 and the rest stay zero, so the result always ends in a zero byte. For example, "abc"
        /// with len 8 gives 61 62 63 00 00 00 00 00, and a 300-byte string with len 256 keeps its
        /// first 255 bytes. Without fixedlength it returns the raw bytes, or the first len of them,
        /// with no terminator added. Cutting is by bytes, not characters, and a null str throws
        /// from Encoding.UTF8.GetBytes.
        /// </summary>
        static public byte[] StrToUtf8ByteArray(string str, int len, bool fixedlength = true) {
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(str);
            if (fixedlength) {
                byte[] result = new byte[len];
                Buffer.BlockCopy(utf8Bytes, 0, result, 0, utf8Bytes.Length < (len - 1) ? utf8Bytes.Length : (len - 1));
                return result;
            } else {
                if (utf8Bytes.Length <= len) return utf8Bytes; else return utf8Bytes.Take(len).ToArray();
            }
        }

        /// <summary>
        /// Decodes bytes up to the first zero byte, which marks the end of text in the fixed native
        /// buffers; 68 69 00 41 gives "hi". If there is no zero byte, the whole array is decoded.
        /// </summary>
        static public string GetUtf8String(byte[] bytes)
        {
            byte[] str = bytes.TakeWhile(b => b != 0).ToArray();
            return System.Text.Encoding.UTF8.GetString(str);
        }
    }
    
    /// <summary>
    /// These are the int codes that native calls and callbacks return; initAsync and AVDRecord
    /// treat only 0 as success. The numbers have gaps (for example, 1010 and 1012 are absent), so
    /// match on the named constants, not on ranges. AVDEngine.getErrorMessage asks the native
    /// engine for the text of a code.
    /// </summary>
    public class ErrorCode
    {
        // DORRITIX_ErrorCode
        public const int Err_Base = 1000;
        public const int Err_Failure = 1001;
        public const int Err_Not_Initialized = 1002;
        public const int Err_Already_Initialized = 1003;
        public const int Err_Not_Implemented = 1004;
        public const int Err_Null_Pointer = 1005;
        public const int Err_UnExpected = 1006;
        public const int Err_Out_Of_Memory = 1007;
        public const int Err_Invalid_Arg = 1008;
        public const int Err_Not_Available = 1009;
        public const int Err_Not_Found = 1011;
        public const int Err_TimeOut = 1014;
        public const int Err_Wrong_Status = 1015;
        public const int Err_Network_Failure = 1016;
        public const int Err_No_Token = 1017;
        public const int Err_ImageConvert_Failed = 1018;
        public const int Err_Morebuff_Needed = 1019;
        public const int Err_DeviceOccupied = 1020;
        public const int Err_Operation_Completed = 1021;
        public const int Err_Function_Unauthorized = 1025;
        public const int Err_Cluster_Invalid = 1026;
        public const int Err_McuConnection_Failure = 1027;
        public const int Err_Video_NotSupportResolution = 1028;
        public const int Err_Room_Close = 1029;
        public const int Err_Stream_Connection_TimeOut = 1030;
        public const int Err_Rest_GetMcu_Failure = 1031;
        public const int Err_Net_ChannelSignal_Failure = 1032;
        public const int Err_Net_ChannelData_Failure = 1033;
        public const int Err_Waiting_Data = 1034;
        public const int Err_Importer_Video_Failure = 1080;
        public const int Err_Importer_Audio_Failure = 1081;
        public const int Err_Importer_BeKicked = 1082;

        // DORRITIX_Srv_Code					
        public const int Err_Base_Srv = 0;
        public const int Err_Unauthorized = 401;
        public const int Err_Rejoin = 402;
        public const int Err_Room_None = 404;
        public const int Err_License_Expired = 405;
        public const int Err_Mcu_NoRegister = 406;
        public const int Err_Rest_InvalidParam = 407;
        public const int Err_Rest_Notsupported = 408;
        public const int Err_Rest_TimeOut = 409;
        public const int Err_Server_NoAvailable = 410;
        public const int Err_Server_OutofMaxUser = 411;
        public const int Err_Server_BoxVersion = 412;
        public const int Err_Room_InUsed = 413;
        public const int Err_Schedule_Failed = 414;
        public const int Err_NoMcu_ByRoomId = 415;
        public const int Err_NoRoom_InMcu = 416;
        public const int Err_Mcu_Offline = 417;
        public const int Err_Master_RpcTimeout = 418;
        public const int Err_Cluster_NoMaster = 419;
        public const int Err_Cluster_Error = 420;
        public const int Err_Server_NotLeader = 421;				// mcu 非leader
        public const int Err_Server_McuNone = 422;				    // mcu 没有启动
        public const int Err_Outgoing_Assistant_Failed = 434;       //小助手外呼失败

        public const int Err_Service_Unavailable = 503;			    // https error
        public const int Err_Server_TimeOut = 504;					// server room timeout

        public const int Err_Version_Invalid = 505;					// license版本不对
        public const int Err_Server_OutofUser = 506;					// 超过服务器最大并发
        public const int Err_Room_OutofUser = 507;					// 超过房间最大并发用户数
        public const int Err_License_OutofUser = 508;					// license报错

        public const int Err_RoomId_Invalid = 601;
        public const int Err_Auth_Failed = 602;
        public const int Err_GetMcu_NoRoom = 612;
        public const int Err_Proxy_UpConn_Failed = 613;

        public const int Err_Database_Error = 700;
        public const int Err_Server_NoPermition = 701;

        public const int Err_Room_OutofVideo = 800;		            // 超过房间最大并发上传视频流数
        public const int Err_Room_OutofAudio = 801;		            // 超过房间最大并发上传音频流数
        public const int Err_Duplicate_Publish = 802;
        public const int Err_Room_ErrToken = 803;
        public const int Err_User_DuplicateJoin = 804;
        public const int Err_Server_InternalError = 805;				// mcu网络故障 
        public const int Err_Server_DBConnTimeout = 806;				// mcu 中继网络不通
        public const int Err_User_DataConnection_Failed = 807;		// mcu 数据通路建立失败
    }    
}
