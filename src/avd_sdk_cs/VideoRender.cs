/*
 * Wraps a native video render target bound to a window handle. createRender asks native code for a
 * render id and wraps it only when it is positive. The instance methods check the id and forward
 * to the native render API, and clearNative or the finalizer destroys the native render once.
 */
using System;

using dorritix.avd.imp;

namespace dorritix.avd
{
    public class VideoRender
    {
        protected int handle = 0;
        protected void checkStatus()
        {
            if (handle == 0)
                throw new System.Exception("VideoRender 尚未初始化");
        }

        protected VideoRender(int ahandle)
        {
            handle = ahandle;
            System.Diagnostics.Trace.WriteLine(string.Format("VideoRender handle：{0}", handle));
        }

        /// <summary>
        /// Calls clearNative only for a positive handle, so an object that is already cleared does
        /// not reach the native destroy again.
        /// </summary>
        ~VideoRender()
        {
            System.Diagnostics.Trace.WriteLine(string.Format("~VideoRender handle：{0}", handle));
            if (handle > 0)
            {
                clearNative();
            }
        }

        public int nativeHandle()
        {
            return handle;
        }

        /// <summary>
        /// Returns null instead of throwing when the native call leaves renderID at 0 or below, so
        /// callers must check the result.
        /// </summary>
        public static VideoRender createRender(IntPtr window, bool isFullscreen = false, bool isgdi = false)
        {
            int renderID = 0;
            CApi.avd_render_create(out renderID, window, isFullscreen, isgdi);
            if (renderID > 0)
            {
                return new VideoRender(renderID);
            }
            else
                return null;
        }

        /// <summary>
        /// Destroys only while handle is nonzero and then zeroes it, so a second call only writes
        /// the trace line.
        /// </summary>
        public void clearNative()
        {
            System.Diagnostics.Trace.WriteLine(string.Format("VideoRender clearNative handle：{0}", handle));
            if (handle != 0)
            {
                CApi.avd_render_destory(handle);
            }
            handle = 0;
        }

        public int updateSize()
        {
            checkStatus();
            return CApi.avd_render_updateSize(handle);
        }

        public int setScalingType(AVDScalingType sctype)
        {
            checkStatus();
            return CApi.avd_render_setScalingType(handle, (int)sctype);
        }

        public int enableCapture(bool enable)
        {
            checkStatus();
            return CApi.avd_render_enableCapture(handle, enable);
        }

        public int captureImage(string fileName, int quality)
        {
            checkStatus();
            return CApi.avd_render_captureImage(handle, fileName, quality);
        }
    }
}
