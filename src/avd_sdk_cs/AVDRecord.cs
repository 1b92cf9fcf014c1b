/*
 * Exposes native recording through a single AVDRecord instance and the RecordInfo struct, which
 * carries one record across the native boundary. Creating the instance registers callbacks and
 * initializes the native record module, but every request also requires the AVD engine itself to
 * be working. Requests return only the immediate native code; their outcomes arrive through native
 * callbacks, which the E_ handlers pass on to the public events. release shuts the native module
 * down and drops the instance, so the next instance() call starts afresh.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using dorritix.avd.imp;

namespace dorritix.avd
{
    /// <summary>
    /// ByValTStr strings are laid out inline as fixed character buffers of the given size. name,
    /// description and tags are fixed byte arrays of 64, 128 and 128 bytes, which the caller must
    /// create at those lengths, for example with Utils.StrToUtf8ByteArray.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct RecordInfo    
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string id;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] name;                     

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] description;              

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] tags;                     

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string userId;                

        public MediaFileType fileType;          
        public RecordAudioType audioType;       
        public RecordVideoType videoType;       

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UrlLen)]
        public string url;                    

        public long size;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_TimeLen)]
        public string createTime;            

        public long duration;                   

        public RecordStatus status;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_RoomId)]
        public string roomId;

        /// <summary>
        /// Sets roomId and userId, with audioType ra_user_single and videoType rv_main; all other
        /// fields keep their values.
        /// </summary>
        public void initUserInfo(string aroomId, string auserId)
        {
            roomId = aroomId;
            userId = auserId;
            audioType = RecordAudioType.ra_user_single;
            videoType = RecordVideoType.rv_main;
        }
        /// <summary>
        /// A record is valid only when id is non-null and non-empty, so a cleared record reads as
        /// invalid.
        /// </summary>
        public bool isValid()
        {
            return id != null && id != string.Empty;
        }
        /// <summary>
        /// Resets the strings to empty, sets the byte arrays to null, sets the audio and video
        /// types to none, and zeroes size and duration; fileType and status are left untouched.
        /// </summary>
        public void clear()
        {
            id = string.Empty;
            userId = string.Empty;
            url = string.Empty;
            createTime = string.Empty;
            roomId = string.Empty;
            name = null;
            description = null;
            tags = null;
            audioType = RecordAudioType.ra_none;
            videoType = RecordVideoType.rv_none;
            size = 0;
            duration = 0;
        }
    }
    public class AVDRecord
    {
        # region 提供接口       
        public event onCreateRecord onCreateRecord;
        public event onSelectMedia4Record onSelectMedia4Record;
        public event onCreateUserRecord onCreateUserRecord;
        public event onStopRecord onStopRecord;
        public event onRecordInfo onRecordInfo;
        public event onRecordInfos onRecordInfos;
        public event onDeleteRecord onDeleteRecord;
        # endregion

        /// <summary>
        /// Backs generateCallId; the first id handed out is 1.
        /// </summary>
        private uint callIdIdx;
        /// <summary>
        /// Holds the delegates registered with the native record module. As a field of the
        /// singleton, it keeps them reachable while native code may call them.
        /// </summary>
        private dorritix.avd.imp.AVDRecord_Callback apiCB;
        private static AVDRecord g_instance;
        /// <summary>
        /// Registers every callback and initializes the native record module. A non-zero code
        /// throws, and because the exception escapes the constructor, instance() stores nothing and
        /// the next call tries again.
        /// </summary>
        private AVDRecord()
        {
            callIdIdx = 0;

            apiCB.onCreateRecord = new onCreateRecord(E_onCreateRecord);
            apiCB.onSelectMedia4Record = new onSelectMedia4Record(E_onSelectMedia4Record);
            apiCB.onCreateUserRecord = new onCreateUserRecord(E_onCreateUserRecord);
            apiCB.onStopRecord = new onStopRecord(E_onStopRecord);
            apiCB.onRecordInfo = new onRecordInfo(E_onRecordInfo);
            apiCB.onRecordInfos = new onRecordInfos(E_onRecordInfos);
            apiCB.onDeleteRecord = new onDeleteRecord(E_onDeleteRecord);
            int ret = CApi.avd_record_init(ref apiCB);
            if (ret != 0)
            {
                throw new System.Exception(string.Format("AVDRecord 初始化失败, ret:{0}", ret));
            }
            Trace.WriteLine(string.Format("AVDRecord：{0}", this));
        }

        /// <summary>
        /// Checks the engine, not the record module: requests throw until AVDEngine.initAsync has
        /// brought the native engine up, even if this instance already exists.
        /// </summary>
        private void checkStatus()
        {
            if (!isWorking())
                throw new System.Exception("AVD引擎尚未初始化");
        }
        private uint generateCallId()
        {
            return ++callIdIdx;
        }
        public static AVDRecord instance()
        {
            if (g_instance == null)
            {
                g_instance = new AVDRecord();
            }
            return g_instance;
        }

        /// <summary>
        /// After this call, instance() builds a new object, which registers its own callbacks and
        /// initializes the native module again.
        /// </summary>
        public void release()
        {
            CApi.avd_record_uninit();

            g_instance = null;

            Trace.WriteLine(string.Format("AVDRecord.release"));
        }

        public bool isWorking()
        {
            return 1 == CApi.avd_engine_isWorking();                                                  // 是否初始化
        }

        /// <summary>
        /// createRecord and createUserRecord pass the caller's RecordInfo by reference; the outcome
        /// comes back as a RecordInfo in onCreateRecord or onCreateUserRecord.
        /// </summary>
        public int createRecord(ref RecordInfo info)
        {
            checkStatus();
            uint callId = generateCallId();
            return CApi.avd_record_createRecord(ref callId, ref info);
        }

        public int selectMedia4Record(string recordId, string roomId, string selectedVideo_deviceId)
        {
            checkStatus();
            uint callId = generateCallId();
            return CApi.avd_record_selectMedia4Record(ref callId, recordId, roomId,selectedVideo_deviceId);
        }

        public int createUserRecord(ref RecordInfo info)
        {
            checkStatus();
            uint callId = generateCallId();
            return CApi.avd_record_createUserRecord(ref callId, ref info);
        }

        public int stopRecord(string recordId)
        {
            checkStatus();
            uint callId = generateCallId();
            return CApi.avd_record_stopRecord(ref callId, recordId);
        }

        public int getRecordInfo(string recordId)
        {
            checkStatus();
            uint callId = generateCallId();
            return CApi.avd_record_getRecordInfo(ref callId, recordId);
        }

        /// <summary>
        /// Paged query: begindex and ncount select the window and filter narrows it. onRecordInfos
        /// reports the total together with the begin index and the returned items.
        /// </summary>
        public int findRecordInfos(uint begindex, uint ncount, string filter)                           // 查询录制信息
        {
            checkStatus();
            uint callId = generateCallId();
            return CApi.avd_record_findRecordInfos(ref callId, begindex, ncount, filter);
        }


        public int deleteRecord(string recordId)
        {
            checkStatus();
            uint callId = generateCallId();
            return CApi.avd_record_deleteRecord(ref callId, recordId);
        }
        
        /// <summary>
        /// Each E_ handler passes a native callback's arguments unchanged to its public event and
        /// does nothing when no handler is attached.
        /// </summary>
        private void E_onCreateRecord(int callId, int result, ref RecordInfo info)
        {
            if (onCreateRecord != null)
            {
                onCreateRecord(callId, result, ref info);
            }
        }

        private void E_onSelectMedia4Record(uint callId,int result, string recordId, string selectedVideo_deviceId)
        {
            if (onSelectMedia4Record != null)
            {
                onSelectMedia4Record(callId, result, recordId,selectedVideo_deviceId);
            }
        }

        private void E_onCreateUserRecord(uint callId, int result, ref RecordInfo info)
        {
            if (onCreateUserRecord!=null)
            {
                onCreateUserRecord(callId, result, ref info);
            }
        }

        private void E_onStopRecord(uint callId, int result, string recordId)
        {
            if (onStopRecord != null)
            {
                onStopRecord(callId, result, recordId);
            }
        }

        private void E_onRecordInfo(uint callId, int result, ref RecordInfo info)
        {
            if (onRecordInfo != null)
            {
                onRecordInfo(callId, result, ref info);
            }
        }

        /// <summary>
        /// items is passed on as the raw native pointer with numOfItem entries; nothing here
        /// converts them, so subscribers must read the records from it themselves.
        /// </summary>
        private void E_onRecordInfos(uint callId, int result, uint total, uint begin, IntPtr items, uint numOfItem)
        {
            if (onRecordInfos != null)
            {
                onRecordInfos(callId, result, total, begin, items, numOfItem);
            }
        }

        private void E_onDeleteRecord(uint callId, int result, string recordId)
        {
            if (onDeleteRecord != null)
            {
                onDeleteRecord(callId, result, recordId);
            }
        }
    }
}
