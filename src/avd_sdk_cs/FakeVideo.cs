/*
 * Feeds video supplied by the application into the native engine in place of a real camera. A
 * native fake capturer handle is created, raw or encoded frames are pushed into it, and the handle
 * can back a camera preview or a publish. Native start and stop notifications arrive through
 * callbacks that are routed to the onStart and onStop events. Static helpers fill byte buffers and
 * compute frame sizes.
 */
using System;
using System.Linq;
using System.Diagnostics;

using dorritix.avd.imp;

namespace dorritix.avd
{
    public class FakeVideo
    {
        dorritix.avd.imp.AVDFakeVideo_Callback apiFakeCB;

        public delegate bool D_onStart();
        public delegate void D_onStop();
        public event D_onStart onStart;
        public event D_onStop onStop;

        /// <summary>
        /// Prepares the default callbacks; fakeVideoCapturer_create copies them into any slot the
        /// caller left null.
        /// </summary>
        public FakeVideo()
        {            
            apiFakeCB.onStart = new imp_onStart(OnStart);
            apiFakeCB.onStop = new imp_onStop(OnStop);
        }
        ~FakeVideo()
        {
            Trace.WriteLine(string.Format("~FakeVideo"));
        }    
        # region 对下接口
        public int fakeVideoCapturer_create(ref int videoCapturerHandle, UInt32 fourFormat, int isScreen, ref AVDFakeVideo_Callback cb)
        {
            if (cb.onStart == null) cb.onStart = apiFakeCB.onStart;
            if (cb.onStop == null) cb.onStop = apiFakeCB.onStop;
            return CApi.avd_fakeVideoCapturer_create(ref videoCapturerHandle, fourFormat, isScreen, ref cb);
        }
        public int fakeVideoCapturer_inputCapturedFrame(int videoCapturerHandle, UInt64 timestamp_ns, UInt32 format, int w, int h, byte[] data, int len, int rotation, bool mirror)
        {
            return CApi.avd_fakeVideoCapturer_inputCapturedFrame(videoCapturerHandle, timestamp_ns, format, w, h, data, len, rotation, mirror);
        }
        public int fakeVideoCapturer_inputEncodedFrame(int videoCapturerHandle, UInt64 timestamp_ns, int w, int h, byte[] sample, int sample_size)
        {
            return CApi.avd_fakeVideoCapturer_inputEncodedFrame(videoCapturerHandle, timestamp_ns, w, h, sample, sample_size);
        }
        public bool fakeVideoIsRunning(int videoCapturerHandle)
        {
            return CApi.avd_fakeVideoisRunning(videoCapturerHandle);
        }
        /// <summary>
        /// Sets the caller's handle to 0 after the native destroy, whatever its result.
        /// </summary>
        public int fakeVideoCapturer_destory(ref int videoCapturerHandle)
        {
            int ret = CApi.avd_fakeVideoCapturer_destory(videoCapturerHandle);   
            videoCapturerHandle = 0;
            return ret;
        }
        public int video_previewLocalCameraWithFakeCapturer(int videoHandle, ref CCamera fakeDevice, int videoCapturerHandle, int renderHandle)
        {
            return CApi.avd_video_previewLocalCameraWithFakeCapturer(videoHandle, ref fakeDevice, videoCapturerHandle, renderHandle);
        }
        public int video_publishLocalCameraWithFakeCapturer(int videoHandle, ref CCamera fakeDevice, int videoCapturerHandle)
        {
            return CApi.avd_video_publishLocalCameraWithFakeCapturer(videoHandle, ref fakeDevice, videoCapturerHandle);
        }
        # endregion

        # region 对上事件
        /// <summary>
        /// With no subscriber, reports false to the native side.
        /// </summary>
        private bool OnStart()
        {
            if (onStart != null)
                return onStart();
            return false;
        }
        private void OnStop()
        {
            if (onStop != null)
                onStop();
        }
        # endregion

        # region 辅助函数
        /// <summary>
        /// Fills size bytes starting at istart, with the end clamped to the buffer. For example,
        /// length 10, istart 5 and size 8 give iend 13, clamped to 10, so bytes 5 to 9 change.
        /// </summary>
        public static void memset(byte[] buf, byte val, int size, int istart)
        {
            int iend = istart + size;
            int imax = buf.Length;
            if (iend > imax) iend = imax;
            for (int i = istart; i < iend; i++)
                buf[i] = val;
        }
        /// <summary>
        /// Writes at most buf.Length - 1 characters followed by a zero byte; each char is cast to
        /// one byte, keeping only its low 8 bits. A 4-byte buffer with "hello" gives h e l 00.
        /// </summary>
        public static void setString(byte[] buf, string str)
        {
            int buflen = buf.Length;
            int strlen = str.Length;
            if (buflen <= strlen) strlen = buflen - 1;
            buf[strlen] = 0;
            for (int i = 0; i < strlen; i++)
            {
                buf[i] = (byte)str.ElementAt(i);
            }
        }
        /// <summary>
        /// Returns the byte count for one full w×h plane plus two planes of half width and half
        /// height, rounded up, as 4:2:0 formats such as I420 use. For example, 640×480 gives 307200
        /// + 320·240·2 = 460800, and 5×3 gives 15 + 3·2·2 = 27.
        /// </summary>
        public static int SizeOf(int w, int h)
        {
            return w * h + ((w + 1) / 2) * ((h + 1) / 2) * 2;
        }
        # endregion
    }
}
