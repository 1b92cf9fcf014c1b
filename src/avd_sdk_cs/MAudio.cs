/*
 * Wraps a native audio module bound to a room. The constructor registers six managed callbacks
 * with native init and gets back a handle. Each public operation then runs checkStatus and passes
 * that handle to one CApi function. Native events return through the private On* methods, which
 * drop the handle argument and raise the matching public event. The instance registers under
 * Type.audio through MModule, so getAudio retrieves the one a room already holds, and clearNative,
 * also called by the finalizer, releases the native module.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using dorritix.avd.imp;

namespace dorritix.avd
{
    /// <summary>
    /// 音频控制类
    /// </summary>
    public class MAudio : MModule
    {
        public delegate void D_onMicrophoneStatusNotify(DeviceStatus status, String deviceId);
        public event D_onMicrophoneStatusNotify onMicrophoneStatusNotify;

        /// <summary>
        /// Handlers receive an AudioInfo by reference; OnAudioLevelMonitorNotify builds a new one
        /// for each notification from the native CAudioInfo.
        /// </summary>
        public delegate void D_onAudioLevelMonitorNotify(ref AudioInfo info);
        public event D_onAudioLevelMonitorNotify onAudioLevelMonitorNotify;

        public delegate void D_onOpenMicrophoneResult(int result);
        public event D_onOpenMicrophoneResult onOpenMicrophoneResult;

        public delegate void D_onCloseMicrophoneResult(int result);
        public event D_onCloseMicrophoneResult onCloseMicrophoneResult;

        public delegate void D_onSubscribeResult(int result, String uid);
        public event D_onSubscribeResult onSubscribeResult;

        public delegate void D_onUnsubscribeResult(int result, String uid);
        public event D_onUnsubscribeResult onUnsubscribeResult;

        /// <summary>
        /// Holds the delegates handed to avd_audio_init; keeping them in a field of this object
        /// keeps them reachable, so the garbage collector does not reclaim them while native code
        /// may still call them.
        /// </summary>
        AVDAudio_Callback apiCB;

        public MAudio(Room room)
            :base(room, Type.audio)
        {
            // Each slot gets a private adapter whose signature carries the native module handle
            // first, matching what native code calls.
            apiCB.onMicrophoneStatusNotify = OnMicrophoneStatusNotify;
            apiCB.onAudioLevelMonitorNotify = OnAudioLevelMonitorNotify;
            apiCB.onOpenMicrophoneResult = OnOpenMicrophoneResult;
            apiCB.onCloseMicrophoneResult = OnCloseMicrophoneResult;
            apiCB.onSubscribeResult = OnSubscribeResult;
            apiCB.onUnsubscribeResult = OnUnsubscribeResult;
            // Fills the inherited handle by reference; the six callback slots are assigned first
            // because apiCB is passed to native code as it stands at this call.
            CApi.avd_audio_init(room.getHandle(), ref apiCB, ref handle);
            Trace.WriteLine(string.Format("MAudio handle：{0}", handle));
        }

        /// <summary>
        /// Releases the native module through clearNative when the object is collected.
        /// </summary>
        ~MAudio()
        {
            clearNative();
            Trace.WriteLine(string.Format("~MAudio handle：{0}", handle));
        }

        public int getAudioHandle()
        {
            return handle;
        }

        public override void clearNative()
        {
            Trace.WriteLine(string.Format("MAudio clearNative handle：{0}", handle));
            // A zero handle means init produced no module, so uninit is skipped; base.clearNative
            // then runs the shared MModule teardown either way.
            if (handle != 0)
            {
                CApi.avd_audio_uninit(handle);
            }
            base.clearNative();
        }

        public static MAudio getAudio(Room room)
        {
            // Returns the module the room holds for Type.audio; the explicit cast throws
            // InvalidCastException if that entry is another type, and a null entry comes back as
            // null.
            return (MAudio)room.getModule(Type.audio);
        }

        /// <summary>
        /// 开启麦克风
        /// </summary>
        public int openMicrophoneAsync()
        {
            // Returns the native call's status code; a result code for the open request arrives
            // separately through onOpenMicrophoneResult, raised from the native callback.
            checkStatus();
            return CApi.avd_audio_openMicrophone(handle);
        }

        /// <summary>
        /// 关闭麦克风
        /// </summary>
        public int closeMicrophoneAsync()
        {
            // Like openMicrophoneAsync, the close result arrives through onCloseMicrophoneResult.
            checkStatus();
            return CApi.avd_audio_closeMicrophone(handle);
        }

        /// <summary>
        /// 获取本地麦克风状态
        /// </summary>
        /// <returns></returns>
        public DeviceStatus getMicrophoneStatus()
        {
            checkStatus();
            return CApi.avd_audio_getMicrophoneStatus(handle);
        }

        /// <summary>
        /// 设置静音
        /// </summary>
        public int muteMicrophone()
        {
            checkStatus();
            return CApi.avd_audio_muteMicrophone(handle);
        }

        /// <summary>
        /// 取消静音
        /// </summary>
        public int unmuteMicrophone()
        {
            checkStatus();
            return CApi.avd_audio_unmuteMicrophone(handle);
        }

        /// <summary>
        /// 是否是静音模式
        /// </summary>
        public bool isMuteMicrophone()
        {
            checkStatus();
            return CApi.avd_audio_ismuteMicrophone(handle);
        }

        /// <summary>
        /// 设置扬声器静音（扬声器是各个参会者共用的）
        /// </summary>
        public int muteSpeaker()
        {
            checkStatus();
            return CApi.avd_audio_muteSpeaker(handle);
        }

        /// <summary>
        /// 取消扬声器静音（扬声器是各个参会者共用的）
        /// </summary>
        public int unmuteSpeaker()
        {
            checkStatus();
            return CApi.avd_audio_unmuteSpeaker(handle);
        }

        /// <summary>
        /// 是否扬声器静音模式
        /// </summary>
        public bool isMuteSpeaker()
        {
            checkStatus();
            return CApi.avd_audio_ismuteSpeaker(handle);
        }

        /// <summary>
        /// 获取远端麦克风状态
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <returns></returns>
        public DeviceStatus getRemoteMicrophoneStatus(String userId)
        {
            checkStatus();
            // userId goes to native code unchanged; the answer uses the same DeviceStatus type as
            // the local microphone status.
            return CApi.avd_audio_getRemoteMicrophoneStatus(handle, userId);
        }

        /// <summary>
        /// 远端开启麦克风
        /// </summary>
        /// <param name="userId">用户id</param>
        public int remotecmdOpenMicrophone(String userId)
        {
            checkStatus();
            return CApi.avd_audio_remotecmdOpenMicrophone(handle, userId);
        }

        /// <summary>
        /// 远端关闭麦克风
        /// </summary>
        /// <param name="userId">用户id</param>
        public int remotecmdCloseMicrophone(String userId)
        {
            checkStatus();
            return CApi.avd_audio_remotecmdCloseMicrophone(handle, userId);
        }

        /// <summary>
        /// 订阅音频
        /// </summary>
        public int subscribeAudioAsync(String uid)
        {
            checkStatus();
            // Returns the request status; onSubscribeResult later carries a result code together
            // with a uid.
            return CApi.avd_audio_subscribe(handle, uid);
        }

        /// <summary>
        /// 取消订阅音频
        /// </summary>
        public int unsubscribeAudioAsync(String uid)
        {
            checkStatus();
            return CApi.avd_audio_unsubscribe(handle, uid);
        }

        /// <summary>
        /// 发布音频的总人数
        /// </summary>
        /// <returns></returns>
        public uint getPubAudioUsersCount()
        {
            checkStatus();
            return CApi.avd_audio_getPubAudioUsersCount(handle);
        }

        /// <summary>
        /// 订阅音频的总人数
        /// </summary>
        /// <returns></returns>
        public uint getSubAudioUsersCount()
        {
            checkStatus();
            return CApi.avd_audio_getSubAudioUsersCount(handle);
        }

        /// <summary>
        /// 发布音频的用户列表
        /// </summary>
        /// <returns></returns>
        public List<TUserId> getPubAudioUsers()
        {
            checkStatus();
            // The list is filled in two stages: the count first, then one native call per index
            // from 0 to count-1, each writing a TUserId through its out parameter. With a count of
            // 3 the calls use indexes 0, 1 and 2 and the list holds three entries in that order.
            List<TUserId> users = new List<TUserId>();
            // Checks the handle again after checkStatus; a zero handle throws here instead of
            // producing an empty list.
            if (handle == 0)
                throw new Exception("视频模块尚未初始化");

            uint count = CApi.avd_audio_getPubAudioUsersCount(handle);
            // No publishers gives an empty list, never null.
            if (count == 0)
                return users;

            for (uint i = 0; i < count; i++)
            {
                TUserId userId = new TUserId();
                CApi.avd_audio_getPubAudioUserByIndex(handle, i, out userId);
                users.Add(userId);
            }
            return users;
        }

        /// <summary>
        /// 订阅音频的用户列表
        /// </summary>
        /// <returns></returns>
        public List<TUserId> getSubAudioUsers()
        {
            checkStatus();
            // Same two-stage read as getPubAudioUsers, but over the count and entries of
            // subscribed users.
            List<TUserId> users = new List<TUserId>();
            if (handle == 0)
                throw new Exception("视频模块尚未初始化");

            uint count = CApi.avd_audio_getSubAudioUsersCount(handle);
            if (count == 0)
                return users;

            for (uint i = 0; i < count; i++)
            {
                TUserId userId = new TUserId();
                CApi.avd_audio_getSubdAudioUserByIndex(handle, i, out userId);
                users.Add(userId);
            }
            return users;
        }

        /// <summary>
        /// 当前用户是否已发布音频
        /// </summary>
        public bool isAudioPublished(String uid)
        {
            checkStatus();
            return CApi.avd_audio_isAudioPublished(handle, uid);
        }

        /// <summary>
        /// 当前用户是否已订阅音频
        /// </summary>
        public bool isAudioSubscribed(String uid)
        {
            checkStatus();
            return CApi.avd_audio_isAudioSubscribed(handle, uid);
        }

        /// <summary>
        /// 开始监听实时的音频音量
        /// </summary>
        public int monitorAudioLevel()
        {
            checkStatus();
            // Turns on level reports, which reach handlers through OnAudioLevelMonitorNotify;
            // unmonitorAudioLevel turns them off.
            return CApi.avd_audio_monitorAudioLevel(handle);
        }

        /// <summary>
        /// 结束监听实时的音频音量
        /// </summary>
        public int unmonitorAudioLevel()
        {
            checkStatus();
            return CApi.avd_audio_unmonitorAudioLevel(handle);
        }

        /// <summary>
        /// 是否处于监听实时的音频音量
        /// </summary>

        public bool ismonitorAudioLevel()
        {
            checkStatus();
            return CApi.avd_audio_ismonitorAudioLevel(handle);
        }

        /// <summary>
        /// Each native callback adapter ignores its handle argument and raises the event only when
        /// it has subscribers.
        /// </summary>
        private void OnMicrophoneStatusNotify(int handle, DeviceStatus status, string deviceId)
        {
            if (onMicrophoneStatusNotify != null)
                onMicrophoneStatusNotify(status, deviceId);
        }

        private void OnAudioLevelMonitorNotify(int handle, ref CAudioInfo info)
        {
            // The conversion is skipped entirely when nobody is subscribed.
            if (onAudioLevelMonitorNotify != null)
            {
                AudioInfo audioInfo = new AudioInfo();
                audioInfo.levels = new List<int>();
                audioInfo.userids = new List<string>();

                audioInfo.input_level = info.input_level;
                audioInfo.output_level = info.output_level;
                // count drives the loop, so only the first count entries of levels and userids are
                // read; a count of zero yields two empty lists.
                audioInfo.count = info.count;
                for (int i = 0; i < info.count; i++)
                {
                    // userids is one flat character buffer cut into slots of MAX_DEF.Max_UserId
                    // characters: entry i starts at i * Max_UserId and its text ends at the first
                    // NUL. With a slot width of W, entry 2 covers characters 2W to 3W-1, and a
                    // shorter id is cut at its padding.
                    String id = new String(info.userids, i * MAX_DEF.Max_UserId, MAX_DEF.Max_UserId).Split('\0')[0];
                    // levels[i] belongs to the id in slot i, so both lists keep the same order.
                    int level = info.levels[i];

                    audioInfo.userids.Add(id);
                    audioInfo.levels.Add(level);
                }

                onAudioLevelMonitorNotify(ref audioInfo);
            }
        }

        private void OnOpenMicrophoneResult(int handle, int result)
        {
            if (onOpenMicrophoneResult != null)
                onOpenMicrophoneResult(result);
        }

        private void OnCloseMicrophoneResult(int handle, int result)
        {
            if (onCloseMicrophoneResult != null)
                onCloseMicrophoneResult(result);
        }

        private void OnSubscribeResult(int handle, int result, String uid)
        {
            if (onSubscribeResult != null)
                onSubscribeResult(result, uid);
        }

        private void OnUnsubscribeResult(int handle, int result, String uid)
        {
            if (onUnsubscribeResult != null)
                onUnsubscribeResult(result, uid);
        }
    }
}
