/*
 * Wraps the native video-device layer bound to a video module handle. The constructor registers
 * plug-in and plug-out callbacks and receives its own handle from avd_videodevice_init. Query
 * methods check that handle first, then either fetch cameras one index at a time or have native
 * code fill an unmanaged buffer that is read back entry by entry and freed. Native camera structs
 * become Camera values through MVideo's static conversion helpers, and clearNative releases the
 * handle and resets it to 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using dorritix.avd.imp;

namespace dorritix.avd
{
    public class MVideoDevice
    {
        /// <summary>
        /// Keeps the callback delegates reachable for as long as this object is, since native code
        /// holds them after init.
        /// </summary>
        AVDVideoDevice_Callback apiCB;

        /// <summary>
        /// Guards each query and setter: a handle of 0, whether before init succeeds or after
        /// clearNative, throws.
        /// </summary>
        private void checkStatus()
        {
            if (handle == 0) throw new Exception("MVideoDevice 尚未初始化");
        }
        private int handle = 0;
        public MVideoDevice(int videoHandle)
        {

            //CBC
            apiCB.onCameraPlugin = OnCameraPlugin;
            apiCB.onCameraPlugout = OnCameraPlugout;

            CApi.avd_videodevice_init(videoHandle, ref apiCB, ref handle);
            System.Diagnostics.Trace.WriteLine($"MVideoDevice handle：{handle}");
        }

        ~MVideoDevice()
        {
            clearNative();
            System.Diagnostics.Trace.WriteLine($"~MVideoDevice handle：{handle}");
        }

        /// <summary>
        /// Resetting handle to 0 means a second call, such as the finalizer after an explicit call,
        /// skips the uninit. Later queries then fail checkStatus.
        /// </summary>
        public void clearNative()
        {
            System.Diagnostics.Trace.WriteLine($"MVideoDevice clearNative handle：{handle}");
            if ( handle != 0)
            {
                CApi.avd_videodevice_uninit(handle);
            }
            handle = 0;
        }

        /// <summary>
        /// 获得本地摄像头列表
        /// </summary>
        public List<Camera> getLocalCameras ()
        {
            checkStatus();
            List<Camera> arr = new List<Camera>();
            uint iCnt = CApi.avd_videodevice_getLocalCameraCount(handle);
            if (iCnt == 0) return arr;
            for (uint i = 0; i < iCnt; i++)
            {
                CCamera ccam = new CCamera();
                Camera cam = new Camera();
                CApi.avd_videodevice_getLocalCamera(handle, i, ref ccam);
                MVideo.convertCCamertToCamer(ccam, ref cam);
                arr.Add(cam);
            }
            return arr;
        }

        /// <summary>
        /// Hands native code a pointer to a single pointer slot, which holds the address of a
        /// buffer sized for 100 CameraCapability entries. The requested count is capped at 100 and
        /// passed by reference. The loop then reads as many entries as iCnt holds after the call,
        /// each at offset i times the marshalled struct size. For example, a reported count of 130
        /// becomes 100 before the call. Both unmanaged blocks are freed before returning.
        /// </summary>
        public List<CameraCapability> getCameraCapabilities(string deviceId)
        {
            checkStatus();

            uint arrSize = 100;  
            IntPtr[] arrPtr = new IntPtr[1];
            int iTypeSize = Marshal.SizeOf(typeof(CameraCapability));

            uint iCnt = CApi.avd_videodevice_getCameraCapabilitiesCount(handle, deviceId);
            // A zero count returns an empty list before anything is allocated.
            if (iCnt == 0) return new List<CameraCapability>();

            List<CameraCapability> arr = new List<CameraCapability>();
            arrPtr[0] = Marshal.AllocHGlobal(iTypeSize * (int)arrSize);
            IntPtr pArr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            Marshal.Copy(arrPtr, 0, pArr, 1);
            if (arrSize < iCnt)
            {
                iCnt = arrSize;
            }
            CApi.avd_videodevice_getCameraCapabilities(handle, deviceId, ref iCnt, pArr);
            for (int i = 0; i < iCnt; i++)
            {
                CameraCapability capability = (CameraCapability)Marshal.PtrToStructure(arrPtr[0] + i * iTypeSize, typeof(CameraCapability));
                arr.Add(capability);
            }
            //释放intptr的内存
            Marshal.FreeHGlobal(arrPtr[0]);
            Marshal.FreeHGlobal(pArr);
            return arr;
        }

        /// <summary>
        /// 获取远程摄像头列表
        /// </summary>
        public List<Camera> getRemoteCameras(string userid)
        {
            checkStatus();

            // Same buffer handshake as getCameraCapabilities, with room for 20 CCamera entries.
            // Each entry read back is converted to a Camera.
            uint arrSize = 20;
            IntPtr[] arrPtr = new IntPtr[1];
            int iTypeSize = Marshal.SizeOf(typeof(CCamera));

            uint iCnt = CApi.avd_videodevice_getRemoteCameraCount(handle, userid);
            if (iCnt == 0) return new List<Camera>();

            List<Camera> arr = new List<Camera>();
            arrPtr[0] = Marshal.AllocHGlobal(iTypeSize * (int)arrSize);
            IntPtr pArr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            Marshal.Copy(arrPtr, 0, pArr, 1);
            if (arrSize < iCnt)
            {
                iCnt = arrSize;
            }
            CApi.avd_videodevice_getRemoteCameras(handle, userid, ref iCnt, pArr);
            for (int i = 0; i < iCnt; i++)
            {
                CCamera ccam = (CCamera)Marshal.PtrToStructure(arrPtr[0] + i * iTypeSize, typeof(CCamera));
                Camera cam = new Camera();
                MVideo.convertCCamertToCamer(ccam, ref cam);
                arr.Add(cam);
            }
            //释放intptr的内存
            Marshal.FreeHGlobal(arrPtr[0]);
            Marshal.FreeHGlobal(pArr);
            return arr;
        }

        /// <summary>
        /// 设置视频采集参数
        /// </summary>
        /// <param name="deviceId">设备Id</param>
        /// <param name="capability">设备参数</param>
        public int setCaptureCapability(string deviceId, CameraCapability capability)
        {
            checkStatus();
            return CApi.avd_videodevice_setCaptureCapability(handle, deviceId, ref capability);
        }

        public Camera getDefaultCamera()
        {
            checkStatus();
            CCamera cam = new CCamera();
            Camera cm = new Camera();
            // The native call fills a fresh CCamera, which is then converted into the returned
            // Camera.
            CApi.avd_videodevice_getDefaultCamera(handle, ref cam);
            MVideo.convertCCamertToCamer(cam, ref cm);
            return cm;
        }
        public int setDefaultCamera(string deviceId)
        {
            checkStatus();
            return CApi.avd_videodevice_setDefaultCamera(handle, deviceId);
        }


        public event D_onCameraPlugin onCameraPlugin;
        public event D_onCameraPlugout onCameraPlugout;
        public delegate void D_onCameraPlugin(ref Camera item);
        public delegate void D_onCameraPlugout(ref Camera item);

        #region CBC
        /// <summary>
        /// Converts the native struct only when someone has subscribed. Handlers get a ref to a
        /// local Camera copy, not to the native data.
        /// </summary>
        private void OnCameraPlugin(int handle, ref CCamera camera)
        {
            if (onCameraPlugin != null)
            {
                Camera cam = new Camera();
                MVideo.convertCCamertToCamer(camera, ref cam);
                onCameraPlugin(ref cam);
            }
        }

        void OnCameraPlugout(int handle, ref CCamera camera)
        {
            if (onCameraPlugout != null)
            {
                Camera cam = new Camera();
                MVideo.convertCCamertToCamer(camera, ref cam);
                onCameraPlugout(ref cam);

            }

        }
        #endregion
    }
}
