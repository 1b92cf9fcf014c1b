/*
 * Wraps a room's native video module. The constructor fills a callback struct with private
 * handlers, registers it through CApi.avd_video_init together with the room's handle, and receives
 * the module handle that later calls pass back. Public methods forward preview, publish,
 * subscribe, render, mirror and bitrate requests to CApi, mostly after checkStatus, and return its
 * int result. Native notifications arrive on the private On... handlers, which convert native
 * camera structs with the static conversion helpers and raise the matching public events. The same
 * helpers turn native byte-array strings into .NET strings and back, and MVideoDevice uses them
 * too.
 */
using System;
using System.Collections.Generic;
using System.Text;
using dorritix.avd.imp;

namespace dorritix.avd
{
    public class MVideo : MModule
    {
        /// <summary>
        /// Holds the delegates handed to native code. As a field, they stay reachable for as long
        /// as this object is, not only during the constructor.
        /// </summary>
        AVDVideo_Callback apiCB;

        /// <summary>
        /// These events are raised from the native callbacks below. Each handler checks for
        /// subscribers first, so a notification that arrives with none attached is dropped.
        /// </summary>
        public event D_onCameraDataNotify onCameraDataNotify;
        public event D_onCameraStatusNotify onCameraStatusNotify;
        public event D_onPublishCameraNotify onPublishCameraNotify;
        public event D_onUnpublishCameraNotify onUnpublishCameraNotify;
        public event D_onPublishLocalResult onPublishLocalResult;
        public event D_onUnpublishLocalResult onUnpublishLocalResult;
        public event D_onSubscribeResult onSubscribeResult;
        public event D_onUnsubscribeResult onUnsubscribeResult;
        public event D_onCameraCapabilityNotify onCameraCapabilityNotify;
        /// <summary>
        /// Every callback slot is filled before avd_video_init is called, because the struct is
        /// passed to native code in that call. The module handle is written back by reference into
        /// handle.
        /// </summary>
        public MVideo(Room room) : base(room, Type.video)
        {
            //CBC
            apiCB.onCameraStatusNotify = OnCameraStatusNotify;
            apiCB.onCameraDataNotify = OnCameraDataNotify;
            apiCB.onPublishCameraNotify = OnPublishCameraNotify;
            apiCB.onUnpublishCameraNotify = OnUnpublishCameraNotify;
            apiCB.onPublishLocalResult = OnPublishLocalResult;
            apiCB.onUnpublishLocalResult = OnUnpublishLocalResult;
            apiCB.onSubscribeResult = OnSubscribeResult;
            apiCB.onUnsubscribeResult = OnUnsubscribeResult;
            apiCB.onCameraCapabilityNotify = OnCameraCapabilityNotify;

            CApi.avd_video_init(room.getHandle(), ref apiCB, ref handle);
            System.Diagnostics.Trace.WriteLine($"MVideo handle：{handle}");
        }

        /// <summary>
        /// Finalizer path: releases the native module if the owner never called clearNative.
        /// </summary>
        ~MVideo()
        {
            clearNative();
            System.Diagnostics.Trace.WriteLine($"~MVideo handle：{handle}");
        }

        /// <summary>
        /// Returns the raw native module handle. Within this class, 0 is treated as not
        /// initialised.
        /// </summary>
        public int getMvideoHandle()
        {
            return handle;
        }
        /// <summary>
        /// Calls avd_video_uninit only when a handle exists, then defers to the base class. It can
        /// run both from an explicit call and from the finalizer.
        /// </summary>
        public override void clearNative()
        {
            System.Diagnostics.Trace.WriteLine($"MVideo clearNative handle：{handle}");
            if (handle != 0)
            {
                CApi.avd_video_uninit(handle);
            }
            base.clearNative();
        }
        /// <summary>
        /// Looks up the room's video module and casts it. The cast throws InvalidCastException if
        /// the registered module is not an MVideo.
        /// </summary>
        public static MVideo getVideo(Room room)
        {
            return (MVideo)room.getModule(Type.video);
        }

        #region utf8 string
        /// <summary>
        /// Produces a zero-padded buffer of exactly max bytes for a fixed-size native field. At
        /// most max - 1 bytes of text are copied, so a trailing 0 always remains. The cut is moved
        /// back over UTF-8 continuation bytes (10xxxxxx) so no multi-byte character is split.
        /// Example with max = 4: "abé" encodes to 61 62 C3 A9, copyLen starts at 3, byte 3 (A9) is
        /// a continuation so copyLen drops to 2, byte 2 (C3) is a lead byte, and the result is 61
        /// 62 00 00. When max &lt;= 0 the result is a single 0 byte.
        /// </summary>
        public static byte[] GetUtf8Bytes(string str, int max)
        {
            if (max > 0)
            {
                //初始化utf8字符串为max个字节
                byte[] byteArray = new byte[max];
                
                //取得utf8字符数组
                byte[] utfString = System.Text.Encoding.UTF8.GetBytes(str);

                //计算要复制的长度（新字符串长度达到max则截断，留出结尾的0，不截断多字节字符）
                int copyLen = byteArray.Length > utfString.Length ? utfString.Length : byteArray.Length - 1;
                while (copyLen > 0 && copyLen < utfString.Length && (utfString[copyLen] & 0xC0) == 0x80) copyLen--;

                //复制数组
                Array.Copy(utfString, byteArray, copyLen);

                return byteArray;
            }
            else
            {
                return new byte[]{0};
            }
        }

        /// <summary>
        /// Counterpart of GetUtf8Bytes, used for the name and description fields of native devices.
        /// </summary>
        public static string GetDefaultString(byte[] utf8String)
        {
            //将utf8字符数组转换为字符串
            return Utils.GetUtf8String(utf8String);
        }
        #endregion


        #region 类型转换


        /// <summary>
        /// Native-to-managed copies. Ids, level, status and quality values are assigned directly,
        /// and byte-array text fields are decoded. Each level converts its nested struct first,
        /// passing it by ref so the caller's target is filled in place.
        /// </summary>
        public static void convertCDeviceToDevice(CDevice cdv, ref Device dv)
        {
            dv.id = cdv.id;
            dv.realid = cdv.realid;
            dv.name = GetDefaultString(cdv.name);

            dv.status = cdv.status;
        }


        public static void convertCVideoDeviceToVideoDevice(CVideoDevice cdv, ref VideoDevice dv)
        {
            convertCDeviceToDevice(cdv.device, ref dv.device);
            dv.level = cdv.level;
            dv.description = GetDefaultString(cdv.description);
            dv.deviceQualities = cdv.deviceQualities;
            dv.publishedQualities = cdv.publishedQualities;   
        }

        public static void convertCCamertToCamer(CCamera ccam, ref Camera cam)
        {
            convertCVideoDeviceToVideoDevice(ccam.videodevice, ref cam.videodevice);
            cam.type = ccam.type;
        }

        public static void converCScreenWindowToSCrrenWnd(CScreenWindow cscrn, ref ScreenWindow scrn)
        {
            convertCVideoDeviceToVideoDevice(cscrn.videodevice, ref scrn.videodevice);
            scrn.type = cscrn.type;
        }

        /// <summary>
        /// Managed-to-native direction. Returns false when the encoded name is not exactly
        /// Utils.Max_DeviceName bytes long, which with GetUtf8Bytes happens only when that limit is
        /// zero or negative. By then id and realid have already been copied, but status has not.
        /// </summary>
        public static bool convertCDeviceFromDevice(ref CDevice cdv, Device dv)
        {
            cdv.id = dv.id;
            cdv.realid = dv.realid;
            cdv.name = GetUtf8Bytes(dv.name, Utils.Max_DeviceName);
            if (cdv.name.Length != Utils.Max_DeviceName) return false;
            cdv.status = dv.status;
            return true;
        }


        /// <summary>
        /// Stops at the first failed field and returns false, leaving the remaining fields of cdv
        /// unset.
        /// </summary>
        public static bool convertCVideoDeviceFromVideoDevice(ref CVideoDevice cdv, VideoDevice dv)
        {
            bool b = convertCDeviceFromDevice(ref cdv.device, dv.device);
            if (!b) return b;

            cdv.level = dv.level;
            cdv.description = GetUtf8Bytes(dv.description, Utils.Max_DeviceDescription);
            if (cdv.description.Length != Utils.Max_DeviceDescription) return false;
            cdv.deviceQualities = dv.deviceQualities;
            cdv.publishedQualities = dv.publishedQualities;
            return true;
        }

        /// <summary>
        /// type is copied even when the nested conversion failed. Callers must check the flag, as
        /// publishLocalCameraWithDeviceAsync and remotecmdPublishCamera do by returning -1.
        /// </summary>
        public static bool convertCCamertFromCamer(ref CCamera ccam, Camera cam)
        {
            bool b = convertCVideoDeviceFromVideoDevice(ref ccam.videodevice, cam.videodevice);
            ccam.type = cam.type;

            return b;
        }

        public static bool converCScreenWindowFromSCrrenWnd(ref CScreenWindow cscrn, ScreenWindow scrn)
        {
            bool b = convertCVideoDeviceFromVideoDevice(ref cscrn.videodevice, scrn.videodevice);
            cscrn.type = scrn.type;

            return b;
        }
        #endregion

        /// <summary>
        /// A null renderer returns Err_Null_Pointer before checkStatus runs. Otherwise the
        /// renderer's native handle is passed along with the module handle.
        /// </summary>
        public int previewLocalCamera(VideoRender render)
        {
            if (render == null)
            {
                return ErrorCode.Err_Null_Pointer;
            }
            checkStatus();
            return CApi.avd_video_previewLocalCamera(handle, render.nativeHandle());
        }

        public int unpreviewLocalCamera()
        {
            checkStatus();
            return CApi.avd_video_unpreviewLocalCamera(handle);
        }

        /// <summary>
        /// 取消指定id的摄像头预览
        /// </summary>
        /// <param name="deviceId">摄像头设备Id</param>
        /// <param name="render">设置的渲染器</param>
        public int unpreviewLocalCamera(string deviceId, VideoRender render)
        {
            if (render == null)
            {
                return ErrorCode.Err_Null_Pointer;
            }
            checkStatus();
            return CApi.avd_video_unpreviewLocalCameraWithDeviceId(handle, deviceId);
        }


        /// <summary>
        /// Returns the native call's immediate code. The On...Result handlers below relay later
        /// results that carry a device id.
        /// </summary>
        public int publishLocalCameraAsync()
        {
            checkStatus();
            return CApi.avd_video_publishLocalCamera(handle);
        }

        public int unpublishLocalCameraAsync()
        {
            checkStatus();
            return CApi.avd_video_unpublishLocalCamera(handle);
        }

        public int subscribeAsync(string deviceid)
        {
            checkStatus();
            return CApi.avd_video_subscribe(handle, deviceid);
        }

        public int unsubscribeAsync(string deviceid)
        {
            checkStatus();
            return CApi.avd_video_unsubscribe(handle, deviceid);
        }

        /// <summary>
        /// Handler signature for onCameraDataNotify, which receives level, description and sender
        /// id exactly as OnCameraDataNotify gets them.
        /// </summary>
        public delegate void D_onCameraDataNotify(int level, string description, string fromId);

        public int setVideoBitrate(string deviceId, int minBitrateBps, int maxBitrateBps)
        {
            checkStatus();
            return CApi.avd_video_setVideoBitrate(handle, deviceId, minBitrateBps, maxBitrateBps);
        }

        /// <summary>
        /// The enum is passed to native code as its underlying int value.
        /// </summary>
        public int changeSubscribedVideoQuality(string deviceId, VideoQuality quality)
        {
            checkStatus();
            return CApi.avd_video_changeSubscribedVideoQuality(handle, deviceId, (int)quality);
        }


        /// <summary>
        /// Builds the list by asking native code for a count, then fetching each index into a fresh
        /// CCamera and converting it to a Camera. A zero count returns an empty list. Throws if
        /// handle is 0 once checkStatus has run.
        /// </summary>
        public List<Camera> getPublishedCameras()
        {
            checkStatus();
            List<Camera> arr = new List<Camera>();
            if (handle == 0) throw new Exception("视频模块尚未初始化");
            uint iCnt = CApi.avd_video_getPublishedCameraCount(handle);
            if (iCnt == 0) return arr;
            for (uint i = 0; i < iCnt; i++)
            {
                CCamera ccam = new CCamera();
                Camera cam = new Camera();
                CApi.avd_video_getPublishedCamera(handle, i, ref ccam);
                convertCCamertToCamer(ccam, ref cam);
                arr.Add(cam);
            }
            return arr;
        }


        /// <summary>
        /// Same count-then-index pattern as getPublishedCameras, applied to subscribed cameras.
        /// </summary>
        public List<Camera> getSubsrcibedCameras()
        {
            checkStatus();
            List<Camera> arr = new List<Camera>();
            if (handle == 0) throw new Exception("视频模块尚未初始化");
            uint iCnt = CApi.avd_video_getSubscribedCameraCount(handle);
            if (iCnt == 0) return arr;
            for (uint i = 0; i < iCnt; i++)
            {
                CCamera ccam = new CCamera();
                Camera cam = new Camera();
                CApi.avd_video_getSubscribedCamera(handle, i, ref ccam);
                convertCCamertToCamer(ccam, ref cam);
                arr.Add(cam);
            }
            return arr;
        }

        /// <summary>
        /// 切换预览的摄像头设备
        /// </summary>
        /// <param name="fromId">原摄像头设备Id</param>
        /// <param name="toId">目标摄像头设备Id</param>
        /// <returns></returns>
        public int switchLocalCamera(string fromId, string toId)
        {
            checkStatus();
            return CApi.avd_video_switchLocalCamera(handle, fromId, toId );
        }

        /// <summary>
        /// 预览指定id的摄像头
        /// </summary>
        /// <param name="deviceId">摄像头设备Id</param>
        /// <param name="render">设置的渲染器</param>
        public int previewLocalCameraWithDevice(string deviceId, VideoRender render)
        {
            checkStatus();
            return CApi.avd_video_previewLocalCameraWithDeviceId(handle, deviceId, render.nativeHandle());
        }

        /// <summary>
        /// 发布指定的摄像头的音视频数据
        /// </summary>
        public int publishLocalCameraWithDeviceAsync(Camera camera)
        {
            // Converts the camera into a native struct first. If the name or description cannot be
            // encoded to its fixed size, the native call is skipped and -1 is returned.
            checkStatus();
            CCamera ccam = new CCamera();
            if (convertCCamertFromCamer(ref ccam, camera))
                return CApi.avd_video_publishLocalCameraWithDevice(handle, ref ccam);
            return -1;
        }

        /// <summary>
        /// 取消发布指定camera的音视频数据
        /// </summary>
        /// <param name="deviceId">deviceId</param>
        public int unpublishLocalCameraWithDeviceIdAsync(string deviceId)
        {
            checkStatus();
            return CApi.avd_video_unpublishLocalCameraWithDeviceId(handle, deviceId);
        }

        /// <summary>
        /// 远程发布指定camera
        /// </summary>
        public int remotecmdPublishCamera(Camera camera)
        {
            // Same conversion guard as publishLocalCameraWithDeviceAsync: returns -1 without a
            // native call when conversion fails.
            checkStatus();
            CCamera ccam = new CCamera();
            if (convertCCamertFromCamer(ref ccam, camera))
                return CApi.avd_video_remotecmdPublishCamera(handle, ref ccam);
            return -1;
        }

        /// <summary>
        /// 远程取消发布camera
        /// </summary>
        public int remotecmdUnpublishCamera(string deviceId)
        {
            checkStatus();
            return CApi.avd_video_remotecmdUnpublishCamera(handle, deviceId);
        }

        /// <summary>
        /// 将指定摄像头的图像进行镜像翻转
        /// </summary>
        /// <param name="mirror">true：镜像翻转；false：不需要翻转</param>
        public int switchMirror(string deviceid, bool mirror)
        {
            checkStatus();
            return CApi.avd_video_setMirror(handle, deviceid, mirror);
        }

        /// <summary>
        /// 设置渲染器的承接对象
        /// </summary>
        public int attachRender(string deviceid, VideoRender render)
        {
            // A null renderer returns Err_Null_Pointer before any status check or native call.
            if (render == null)
            {
                return ErrorCode.Err_Null_Pointer;
            }
            checkStatus();
            return CApi.avd_video_attachRender(handle, deviceid, render.nativeHandle());

        }

        public int detachRender(VideoRender render)
        {
            if (render == null)
            {
                return ErrorCode.Err_Null_Pointer;
            }
            checkStatus();
            return CApi.avd_video_detachRender(handle, render.nativeHandle());
        }

        public int detachRenderWithDeviceId(string deviceId)
        {
            checkStatus();
            return CApi.avd_video_detachRenderWithDeviceId(handle, deviceId);
        }

        /// <summary>
        /// 判断某个摄像头是否已经发布
        /// </summary>
        /// <param name="deviceId">摄像头设备编号</param>
        /// <returns></returns>
        public bool isCameraPublished(string deviceId)
        {
            checkStatus();
            return CApi.avd_video_isCameraPublished(handle, deviceId);
        }

        /// <summary>
        /// 修改指定Id摄像头的级别和描述
        /// </summary>
        /// <param name="deviceId">摄像头设备编号</param>
        /// <param name="level">新的级别</param>
        /// <param name="description">新的描述，可传任意文本</param>
        /// <returns></returns>
        public int updateCameraData(string deviceId, int level, string description)
        {
            //本函数必须处于视频的初始化和未初始化之间
            checkStatus();
        return CApi.avd_video_updateCameraData(handle, deviceId, level, description);
        }

        #region CBC
        /// <summary>
        /// Native callbacks: the leading handle argument is dropped, and the remaining values are
        /// passed through unchanged to subscribers.
        /// </summary>
        void OnCameraStatusNotify(int handle, DeviceStatus status, string fromId)
        {
            onCameraStatusNotify?.Invoke(status, fromId);
        }

        void OnCameraDataNotify(int handle, int level, string description, string fromId)
        {
            if (onCameraDataNotify != null)
                onCameraDataNotify(level, description, fromId);

        }

        /// <summary>
        /// Conversion to Camera happens only when someone has subscribed. Handlers receive a ref to
        /// a local copy, so changes they make do not reach the native struct.
        /// </summary>
        void OnPublishCameraNotify(int handle, ref CCamera from)
        {
            if (onPublishCameraNotify != null)
            {
                Camera cam = new Camera();
                convertCCamertToCamer(from, ref cam);
                onPublishCameraNotify(ref cam);
            }
        }

        void OnPublishLocalResult(int handle, int result, string deviceId)
        {
            if (onPublishLocalResult != null)
                onPublishLocalResult(result, deviceId);
        }

        void OnSubscribeResult(int handle, int result, string deviceId)
        {
            if (onSubscribeResult != null)
                onSubscribeResult(result, deviceId);
        }

        void OnUnpublishCameraNotify(int handle, ref CCamera from)
        {
            if (onUnpublishCameraNotify != null)
            {
                Camera cam = new Camera();
                convertCCamertToCamer(from, ref cam);
                onUnpublishCameraNotify(ref cam);
            }
        }


        void OnUnpublishLocalResult(int handle, int result, string deviceId)
        {
            if (onUnpublishLocalResult != null)
                onUnpublishLocalResult(result, deviceId);
        }

        void OnUnsubscribeResult(int handle, int result, string deviceId)
        {
            if (onUnsubscribeResult != null)
                onUnsubscribeResult(result, deviceId);
        }

        public delegate void D_onCameraStatusNotify(DeviceStatus status, string fromId);
        public delegate void D_onCameraCapabilityNotify(string fromId, int width, int height, int fps);
        public delegate void D_onPublishCameraNotify(ref Camera from);
        public delegate void D_onUnpublishCameraNotify(ref Camera from);
        public delegate void D_onPublishLocalResult(int result, string deviceId);
        public delegate void D_onUnpublishLocalResult(int result, string deviceId);
        public delegate void D_onSubscribeResult(int result, string deviceId);
        public delegate void D_onUnsubscribeResult(int result, string deviceId);

        /// <summary>
        /// Public, unlike the other handlers, but wired the same way in the constructor. It
        /// forwards the width, height and fps reported for fromId.
        /// </summary>
        public void OnCameraCapabilityNotify(int handle, string fromId, int width, int height, int fps)
        {
            if (onCameraCapabilityNotify != null)
            {
                onCameraCapabilityNotify.Invoke(fromId, width, height, fps);
            }
        }
        #endregion
    }
}
